/*
 * A WPF user control that shows a pre-test's progress and, on failure, a formatted error list.
 * Callers push progress through setProgress, and the control raises PreTestHandler when the bar's
 * value reaches its Maximum. GenerateErrorList builds the list on the dispatcher and switches to
 * the "ShowError" visual state. The restart button raises PreTestErrorHandler and returns to
 * "PreTestCheckBar".
 */
using System;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Documents;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Galrotro
{
    public partial class PreTestControl : UserControl
    {
        # region Event Handles
        public event EventHandler PreTestHandler;
        void PreTestCompleted(EventArgs e)
        {
            // Skips raising when nothing is subscribed.
            if (PreTestHandler != null)
            {
                PreTestHandler(this, e);
            }
        }

        public event EventHandler PreTestErrorHandler;
        void PreTestErrorCompleted(EventArgs e)
        {
            if (PreTestErrorHandler != null)
            {
                PreTestErrorHandler(this, e);
            }
        }
        #endregion

        #region Constructor
        public PreTestControl()
        {
            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Completion is detected in the ValueChanged handler, so setting the bar to Maximum a
        /// second time raises nothing.
        /// </summary>
        public void setProgress(double progress)
        {
            preTestProgressBar.Value = progress;
        }

        private void PreTestProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Exact double comparison: only a value equal to Maximum counts as done.
            if ((sender as ProgressBar).Maximum == e.NewValue)
            {
                PreTestCompleted(e);
            }
        }

        public void GenerateErrorList(string header, List<string> ListPoint)
        {
            // BeginInvoke queues the work at SystemIdle priority, so the method returns before the
            // document exists and may be called from a non-UI thread.
            this.Dispatcher.BeginInvoke(new Action(() => {
                // Sets the dispatcher thread's UI culture from App.Language before any UI is
                // built.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(App.Language);
                FlowDocument doc = new FlowDocument();

                Paragraph headertext = new Paragraph();
                Bold errHeader = new Bold(new Run(header));
                headertext.Inlines.Add(errHeader);

                doc.Blocks.Add(headertext);
                foreach (string point in ListPoint)
                {
                    Hyperlink link = null;
                    Paragraph p = new Paragraph();
                    Run tmp;
                    // A point containing the bracketed marker loses the marker from its text and
                    // gets a clickable hyperlink to that address appended.
                    if (point.Contains("[https://www.portal.example/login/]"))
                    {
                        tmp = new Run("•" + point.Replace("[https://www.portal.example/login/]", ""));
                        link = new Hyperlink();
                        link.NavigateUri = new System.Uri("https://www.portal.example/login/");
                        link.Inlines.Add("https://www.portal.example/login/");
                        link.RequestNavigate += new System.Windows.Navigation.RequestNavigateEventHandler(Hyperlink_RequestNavigate);
                    }
                    else
                    {
                        tmp = new Run("•" + point);
                    }
                    p.Inlines.Add(tmp);
                    if (link != null)
                    {
                        p.Inlines.Add(link);
                        // Hyperlinks inside a RichTextBox only respond to clicks when
                        // IsDocumentEnabled is set; IsReadOnly keeps the list uneditable.
                        this.rtbErrorList.IsDocumentEnabled = true;
                        this.rtbErrorList.IsReadOnly = true;
                    }
                    doc.Blocks.Add(p);
                }
                // Replaces any previously shown error list.
                this.rtbErrorList.Document = doc;
                VisualStateManager.GoToState(this, "ShowError", true);
            }), DispatcherPriority.SystemIdle);
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Hands the address to the shell, which opens its default handler.
            Process.Start(e.Uri.AbsoluteUri);
        }

        private void BtnRestartTest_Click(object sender, RoutedEventArgs e)
        {
            // Listeners are notified before the view returns to the progress-bar state.
            PreTestErrorCompleted(e);
            VisualStateManager.GoToState(this, "PreTestCheckBar", true);
        }
    }
}
