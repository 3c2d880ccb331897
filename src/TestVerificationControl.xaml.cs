/*
 * Tracks a verification step through a progress bar that callers set with setProgress.
 * TestVerificationHandler is raised when the bar reaches its Maximum. GenerateErrorList shows a
 * bold header and a bulleted list of problems and switches to the ShowError visual state. The
 * restart button raises TestVerificationErrorHandler and returns to the TestVerificationBar state.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Galrotro
{
    /// <summary>
    /// Interaction logic for TestVerificationControl.xaml
    /// </summary>
    public partial class TestVerificationControl : UserControl
    {
        public event EventHandler TestVerificationHandler;

        private void TestVerificationCompleted(EventArgs e)
        {
            if(TestVerificationHandler!= null)
            {
                this.TestVerificationHandler(this, e);
            }
        }

        public event EventHandler TestVerificationErrorHandler;

        private void TestVerificationErrorCompleted(EventArgs e)
        {
            if(TestVerificationErrorHandler != null)
            {
                this.TestVerificationErrorHandler(this, e);
            }
        }

        public TestVerificationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Sets the bar directly, so it must be called on the UI thread; WPF clamps values outside
        /// the bar's Minimum and Maximum.
        /// </summary>
        public void setProgress(double progress)
        {
            VerificationProgressBar.Value = progress;
        }

        private void VerificationProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Completion needs an exact match with Maximum. Setting a value above Maximum is
            // clamped to Maximum, and setting the same value again raises no ValueChanged, so each
            // climb to the top fires once.
            if ((sender as ProgressBar).Maximum == e.NewValue)
            {
                TestVerificationCompleted(e);
            }
        }

        public void GenerateErrorList(string header, List<string> ListPoint)
        {
            // Built inside a SystemIdle dispatcher call, so it may be called from other threads.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                FlowDocument flowdoc = new FlowDocument();
                Paragraph para = new Paragraph();
                Bold boldHeader = new Bold(new Run(header));
                para.Inlines.Add(boldHeader);
                flowdoc.Blocks.Add(para);

                // Each point becomes its own paragraph prefixed with a bullet. An empty list shows
                // only the header.
                foreach (string point in ListPoint)
                {
                    para = new Paragraph();
                    Run run = new Run("•" + point);
                    para.Inlines.Add(run);
                    flowdoc.Blocks.Add(para);
                }
                rtbErrorList.Document = flowdoc;
                VisualStateManager.GoToState(this, "ShowError", true);
            }), DispatcherPriority.SystemIdle);
           
        }
        private void BtnRestartTest_Click(object sender, RoutedEventArgs e)
        {
            // The error event is raised before the state change, so subscribers run while the
            // error view is still showing.
            TestVerificationErrorCompleted(e);
            VisualStateManager.GoToState(this, "TestVerificationBar", true);
        }
    }
}
