/*
 * Raises StartTestHandler, passing the button's click arguments, when the start button is clicked,
 * but only if there is a subscriber.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galrotro
{
    /// <summary>
    /// Interaction logic for StartTestControl.xaml
    /// </summary>
    public partial class StartTestControl : UserControl
    {
        public event EventHandler StartTestHandler;

        private void StartTestClicked(EventArgs e)
        {
            if(StartTestHandler!=null)
            {
                this.StartTestHandler(this, e);
            }
        }


        public StartTestControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The click's RoutedEventArgs is passed on unchanged as the event's arguments.
        /// </summary>
        private void BtnStatTest_Click(object sender, RoutedEventArgs e)
        {
            StartTestClicked(e);
        }
    }
}
