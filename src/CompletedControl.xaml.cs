/*
 * Displays ping, download and upload results and lets the user restart. RefreshData copies these
 * values from the static Helper into text blocks, so it must be called after Helper holds the new
 * figures. The question-mark buttons show a tooltip grid for one metric, and the matching exit
 * buttons hide it. The restart button hides all three tooltips, then raises RestartTestHandler.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Galrotro
{
    public partial class CompletedControl : UserControl
    {
        /// <summary>
        /// Raised with this control as sender and the click's routed event args.
        /// </summary>
        public event EventHandler RestartTestHandler;

        private void RestartTestClicked(EventArgs e)
        {
            // With no subscriber the click does nothing, so open tooltips also stay visible.
            if (RestartTestHandler != null)
            {
                grdtooltipDownload.Visibility = Visibility.Hidden;
                grdtooltipPing.Visibility = Visibility.Hidden;
                grdtooltipUpload.Visibility = Visibility.Hidden;
                RestartTestHandler(this, e);
            }
        }

        public CompletedControl()
        {
            InitializeComponent();
        }

        public void RefreshData()
        {
            txtPingValue.Text = string.Format("{0} ms", Helper.Ping);
            // Invariant culture always gives a dot separator, so 12.3456 becomes "12.35 Mbps"; the
            // ping line uses the current culture.
            txtDownloadValue.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.00} Mbps", Helper.DownloadSpeed);
            txtUploadValue.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.00} Mbps", Helper.UploadSpeed);
        }

        private void BtnRestartTest_Click(object sender, RoutedEventArgs e)
        {
            RestartTestClicked(e);
        }

        private void BtnExitUploadTooltip_Click(object sender, RoutedEventArgs e)
        {
            grdtooltipUpload.Visibility = Visibility.Hidden;
        }

        private void BtnExitDownloadTooltip_Click(object sender, RoutedEventArgs e)
        {
            grdtooltipDownload.Visibility = Visibility.Hidden;
        }

        private void BtnExutPingTooltip_Click(object sender, RoutedEventArgs e)
        {
            grdtooltipPing.Visibility = Visibility.Hidden;
        }

        private void BtnUploadQuestionMark_Click(object sender, RoutedEventArgs e)
        {
            grdtooltipUpload.Visibility = Visibility.Visible;
        }

        private void BtnDownloadQuestionMark_Click(object sender, RoutedEventArgs e)
        {
            grdtooltipDownload.Visibility = Visibility.Visible;
        }

        private void BtnPingQuestionMark_Click(object sender, RoutedEventArgs e)
        {
            grdtooltipPing.Visibility = Visibility.Visible;
        }
    }
}
