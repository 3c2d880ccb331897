/*
 * Drives a speed-test gauge from shared state on the static Helper class: TestStarted,
 * SpeedTestStatus, Ping, the download and upload speeds and their progress values.
 * UpdateSpeedMeterUI queues work on the UI dispatcher. When that work runs, it reads the current
 * stage and applies brushes, images and progress-bar opacity for that stage. During the download
 * and upload stages it also rotates the needle image and two arc paths, using piecewise
 * speed-to-angle maps. On COMPLETED it resets the indicators, clears TestStarted and raises
 * SpeedGaugeHandler. The question-mark and exit buttons only show or hide the three tooltip grids.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Globalization;

namespace Galrotro
{
    public partial class SpeedGauge : UserControl
    {
        /// <summary>
        /// Raised when the test reaches the COMPLETED stage; the only caller passes null as the
        /// EventArgs.
        /// </summary>
        public event EventHandler SpeedGaugeHandler;

        private void InternetSpeedTestCompleted(EventArgs e)
        {
            // The tooltip grids are hidden only when there is a subscriber; with none, they keep
            // the visibility the question-mark buttons gave them.
            if(SpeedGaugeHandler != null)
            {
                grdtooltipDownload.Visibility = Visibility.Hidden;
                grdtooltipPing.Visibility = Visibility.Hidden;
                grdtooltipUpload.Visibility = Visibility.Hidden;
                this.SpeedGaugeHandler(this, e);
            }
        }

        public SpeedGauge()
        {
            this.InitializeComponent();
        }

        #region Position Pointer

        /// <summary>
        /// Maps a speed in Mbps to the left arc's rotation over eight segments with breakpoints 1,
        /// 5, 10, 15, 30, 50, 100 and 200, each interpolated linearly; e.g. 20 gives 135 + 40 * (5
        /// / 15) = 148.33. Zero, negative or NaN speeds match no branch and stay 0.
        /// </summary>
        private double SpeedToAngleLeftCircle(double speed)
        {
            double angle = 0;

            if (speed > 0 && speed <= 1)
            {
                angle = (38 * speed);
            }
            else if (speed > 1 && speed <= 5)
            {
                angle = 38 + (30 * ((speed - 1) / 4));
            }
            else if (speed > 5 && speed <= 10)
            {
                angle = 68 + (28 * ((speed - 5) / 5));
            }
            else if (speed > 10 && speed <= 15)
            {
                angle = 96 + (39 * ((speed - 10) / 5));
            }
            else if (speed > 15 && speed <= 30)
            {
                angle = 135 + (40 * ((speed - 15) / 15));
            }
            else if (speed > 30 && speed <= 50)
            {
                angle = 175 + (31 * ((speed - 30) / 20));
            }
            else if (speed > 50 && speed <= 100)
            {
                angle = 206 + (29 * ((speed - 50) / 50));
            }
            else if (speed > 100 && speed <= 200)
            {
                angle = 235 + (35 * ((speed - 100) / 100));
            }
            else if (speed > 200)
            {
                angle = 270;
            }

            // The left arc can only cover half a turn, so anything above 179.5 is held there; e.g.
            // 40 gives 175 + 31 * (10 / 20) = 190.5, which returns 179.5.
            return (angle > 179.5) ? 179.5 : angle;
        }

        /// <summary>
        /// Rotates the right arc in one step: 0 below 31 Mbps and 90 from 31 up. The result is
        /// therefore only ever 0 or 90.
        /// </summary>
        private double SpeedToAngleRightCircle(double speed)
        {
            if (speed >= 31)
            {
                return 90;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Uses the same breakpoints as SpeedToAngleLeftCircle plus a 90-degree offset, without the
        /// cap. So 20 Mbps gives 225 + 40 * (5 / 15) = 238.33, which is 148.33 + 90, and above 200
        /// gives 360.
        /// </summary>
        private double SpeedToAngle(double speed)
        {
            if (speed > 0 && speed <= 1)
            {
                return 90 + (38 * speed);
            }
            else if (speed > 1 && speed <= 5)
            {
                return 128 + (30 * ((speed - 1) / 4));
            }
            else if (speed > 5 && speed <= 10)
            {
                return 158 + (28 * ((speed - 5) / 5));
            }
            else if (speed > 10 && speed <= 15)
            {
                return 186 + (39 * ((speed - 10) / 5));
            }
            else if (speed > 15 && speed <= 30)
            {
                return 225 + (40 * ((speed - 15) / 15));
            }
            else if (speed > 30 && speed <= 50)
            {
                return 265 + (31 * ((speed - 30) / 20));
            }
            else if (speed > 50 && speed <= 100)
            {
                return 296 + (29 * ((speed - 50) / 50));
            }
            else if (speed > 100 && speed <= 200)
            {
                return 325 + (35 * ((speed - 100) / 100));
            }
            else if (speed > 200)
            {
                return 360;
            }
            // Zero, negative or NaN speed leaves the needle at its 90-degree rest angle, the same
            // angle ResetIndicators applies.
            return 90;
        }

        public void HideStripTest()
        {
            VisualStateManager.GoToState(this, "HideStrip", true);
        }
        #endregion

        #region Public Methods

        public void UpdateSpeedMeterUI()
        {
            // Queued at SystemIdle, so the stage is read when the queued action runs, not when
            // this method is called. Each stage is tested by its own if rather than else-if.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Helper.TestStarted)
                {
                    if (Helper.SpeedTestStatus == SpeedTestStage.PING)
                    {
                        // The PING stage shows the strip and the ping text, and greys the main
                        // speed label while no throughput is measured yet.
                        VisualStateManager.GoToState(this, "ShowStrip", true);
                        SetUpPingSettings();
                    }

                    if (Helper.SpeedTestStatus == SpeedTestStage.DOWNLOAD)
                    {
                        SetUpDownloadSettings();
                        DownladSpeedTest();
                    }
                    if (Helper.SpeedTestStatus == SpeedTestStage.DOWNLOAD_COMPLETED)
                    {
                        SetUpDownloadCompletedSettings();
                        ResetIndicators();
                    }


                    if (Helper.SpeedTestStatus == SpeedTestStage.UPLOAD)
                    {
                        SetUpUploadSettings();
                        UploadSpeedTest();
                    }

                    if (Helper.SpeedTestStatus == SpeedTestStage.COMPLETED)
                    {
                        SetUpCompletedSettings();
                        ResetIndicators();
                        // TestStarted is cleared before the event is raised, so any update still
                        // queued afterwards does nothing until TestStarted is set again.
                        Helper.TestStarted = false;
                        InternetSpeedTestCompleted(null);
                    }
                   
                }

            }), DispatcherPriority.SystemIdle);
        }

        private void SetUpPingSettings()
        {
            this.txtPingValue.Text = string.Format("{0} ms", Helper.Ping);
            this.lblGlobalSpeed.Foreground = this.Resources["InactiveBrush"] as GradientBrush;
            this.mbps.Foreground = this.Resources["InactiveBrush"] as GradientBrush;
        }

        /// <summary>
        /// Returns the gauge to zero: the label shows 0.00, the progress bar is 0, the needle is
        /// back at 90 and both arcs are at 0.
        /// </summary>
        private void ResetIndicators()
        {
            this.HideStripTest();
            this.lblGlobalSpeed.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.00}", 0);
            this.progressBar.Value = 0;
            imgDownloadCircle.RenderTransform = new RotateTransform() { Angle = 90 };
            pathLeft1.RenderTransform = new RotateTransform() { Angle = 0 };
            pathRight1.RenderTransform = new RotateTransform() { Angle = 0 };
            // The download and upload methods can hide pathRight1, so it is made visible again
            // here for the next stage.
            pathRight1.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clears the three result texts on the dispatcher at SystemIdle, so callers on other
        /// threads may use it.
        /// </summary>
        public void RestartValues()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                txtPingValue.Text = string.Empty;
                txtDownloadValue.Text = string.Empty;
                txtUploadValue.Text = string.Empty;
            }), DispatcherPriority.SystemIdle);
        }

        /// <summary>
        /// Touches controls directly, so it must run on the UI thread, as it does when
        /// UpdateSpeedMeterUI calls it.
        /// </summary>
        public void DownladSpeedTest()
        {
            VisualStateManager.GoToState(this, "ShowStrip", true);
            // The invariant culture keeps a dot as the decimal separator; 12.345 shows as 12.35.
            lblGlobalSpeed.Text = string.Format(CultureInfo.InvariantCulture,"{0:0.00}",Helper.DownloadSpeed);
            progressBar.Value = Helper.DownloadTestProgress; 
            if (SpeedToAngleRightCircle(Helper.DownloadSpeed) >= 180)
            {
                pathRight1.Visibility = Visibility.Hidden;
            }

            // All three rotations come from the same speed; at 20 Mbps the needle is at 238.33,
            // the left arc at 148.33 and the right arc at 0.
            imgDownloadCircle.RenderTransform = new RotateTransform() { Angle = SpeedToAngle(Helper.DownloadSpeed) };
            pathLeft1.RenderTransform = new RotateTransform() { Angle = SpeedToAngleLeftCircle(Helper.DownloadSpeed) };
            pathRight1.RenderTransform = new RotateTransform() { Angle = SpeedToAngleRightCircle(Helper.DownloadSpeed) };
        }

        /// <summary>
        /// Mirrors DownladSpeedTest, using the upload speed and upload progress; also touches
        /// controls and needs the UI thread.
        /// </summary>
        public void UploadSpeedTest()
        {
            VisualStateManager.GoToState(this, "ShowStrip", true);
            lblGlobalSpeed.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.00}", Helper.UploadSpeed);
            progressBar.Value = Helper.UploadTestProgress;
            if (SpeedToAngleRightCircle(Helper.UploadSpeed) >= 180)
            {
                pathRight1.Visibility = Visibility.Hidden;
            }

            imgDownloadCircle.RenderTransform = new RotateTransform() { Angle = SpeedToAngle(Helper.UploadSpeed) };
            pathLeft1.RenderTransform = new RotateTransform() { Angle = SpeedToAngleLeftCircle(Helper.UploadSpeed) };
            pathRight1.RenderTransform = new RotateTransform() { Angle = SpeedToAngleRightCircle(Helper.UploadSpeed) };
        }

        private void Rectangle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the user drag the window that hosts this control by pressing the left button on
            // the rectangle.
            Window.GetWindow(sender as Rectangle).DragMove();
        }

        private void SetUpUploadSettings()
        {
            // The download result is written into its box when the upload starts, so it stays
            // visible while the gauge shows upload values.
            txtDownloadValue.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.00} Mbps", Helper.DownloadSpeed);
            this.pbDownload.Opacity = 0;
            this.pbUpload.Opacity = 1;
            this.lblGlobalSpeed.Foreground = this.Resources["UploadBrush"] as GradientBrush;
            this.mbps.Foreground = this.Resources["UploadBrush"] as GradientBrush;
            // The needle image switches to the upload artwork to match the upload brush.
            imgDownloadCircle.Source = new BitmapImage(new Uri("/Galrotro;component/Images/UploadProgress.png", UriKind.Relative));

        }
        private void SetUpDownloadSettings()
        {
            this.lblGlobalSpeed.Foreground = this.Resources["DownloadBrush"] as GradientBrush;
            this.mbps.Foreground = this.Resources["DownloadBrush"] as GradientBrush;
            this.pbDownload.Opacity = 1;
            this.pbUpload.Opacity = 0;
            imgDownloadCircle.Source = new BitmapImage(new Uri("/Galrotro;component/Images/DownloadProgress.png", UriKind.Relative));
        }

        private void SetUpDownloadCompletedSettings()
        {
            this.lblGlobalSpeed.Foreground = this.Resources["InactiveBrush"] as GradientBrush;
            this.mbps.Foreground = this.Resources["InactiveBrush"] as GradientBrush;
            txtDownloadValue.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.00} Mbps", Helper.DownloadSpeed);
            this.pbDownload.Opacity = 0;
            this.pbUpload.Opacity = 0;
            // Loads the upload artwork between stages, so the needle already matches when the
            // upload stage begins.
            imgDownloadCircle.Source = new BitmapImage(new Uri("/Galrotro;component/Images/UploadProgress.png", UriKind.Relative));
            
        }
        private void SetUpCompletedSettings()
        {
            
            txtDownloadValue.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.00} Mbps", Helper.DownloadSpeed);
            txtUploadValue.Text = string.Format(CultureInfo.InvariantCulture, "{0:0.00} Mbps", Helper.UploadSpeed);
            this.pbDownload.Opacity = 0;
            this.pbUpload.Opacity = 0;
            // Puts the download artwork back, so the next run starts with the image the download
            // stage expects.
            imgDownloadCircle.Source = new BitmapImage(new Uri("/Galrotro;component/Images/DownloadProgress.png", UriKind.Relative));

        }

        /// <summary>
        /// The three exit handlers hide their tooltip grid, and the three question-mark handlers
        /// below show it; no other state changes.
        /// </summary>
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
        #endregion

    }
}
