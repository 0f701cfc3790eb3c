/*
 * A media player control around the VideoWindow MediaElement. The constructor wires the media
 * events, a 50 ms progress timer and the full-screen event, then sets the three URI properties,
 * whose setters call per-property change handlers. The source reaches VideoWindow only on the
 * first press of the play button. MediaOpened then sets gotMedia, shows the duration and starts
 * playback. While playing, each timer tick pushes the position into ProgressSlider as a fraction,
 * fades the logo and sizes the download bar. The slider's ValueChanged handler tells user drags
 * from these updates and seeks. lastVolume is shared by the mute button and the volume slider.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Browser;
using System.Windows.Threading;
using System.Windows.Resources;

namespace SilverlightMediaPlayer2
{
    public partial class Page : UserControl
    {

        /// <summary>
        /// Runs only between a play press and a pause press or the end of the media.
        /// </summary>
        private DispatcherTimer progressTimer;
        /// <summary>
        /// Holds the size from before full screen, so that leaving full screen can restore it.
        /// </summary>
        private double normalWidth;
        private double normalHeight;
        /// <summary>
        /// The volume that unmuting restores. It holds 0.5 until the slider or the mute button
        /// changes it.
        /// </summary>
        private double lastVolume = 0.5;
        /// <summary>
        /// Set true by MediaOpened and never set false again here. Later play presses therefore
        /// reuse the loaded source, and timer ticks do nothing before it is set.
        /// </summary>
        private bool gotMedia = false;
        private Uri mediaSourceUri;
        private Uri mediaPictureUri;
        private Uri logoImageUri;

        public Uri MediaSourceUri
        {
            get { return mediaSourceUri; }
            // The setter only stores the URI and calls MediaSourceChanged; VideoWindow reads it on
            // the first play press.
            set
            {
                mediaSourceUri = value;
                MediaSourceChanged();
            }
        }

        public Uri MediaPictureUri
        {
            get { return mediaPictureUri; }
            // Setting this immediately replaces the poster shown in VideoImage.
            set
            {
                mediaPictureUri = value;
                MediaPictureChanged();
            }
        }

        public Uri LogoImageUri
        {
            get { return logoImageUri; }
            set
            {
                logoImageUri = value;
                LogoImageChanged();
            }
        }

        /// <summary>
        /// Set this to true, to have the browser download a media file that SilverLight does not support.
        /// </summary>
        public bool AutoDownloadNonMediaFiles
        {
            // When false, a media failure shows an error text over the poster instead of
            // navigating.
            get; set;
        }

        public Page(string mediaFileUrl, string mediaImageUrl, string logoImageUrl)
        {
            InitializeComponent();

            // With AutoPlay off, nothing plays until MediaOpened calls Play itself.
            this.VideoWindow.AutoPlay = false;
            this.VideoWindow.MediaOpened += VideoWindow_MediaOpened;
            this.VideoWindow.MediaEnded += VideoWindow_MediaEnded;
            this.VideoWindow.MediaFailed += VideoWindow_MediaFailed;

            this.progressTimer = new DispatcherTimer();
            // At 50 ms per tick there are 20 updates a second, so the 0.05 logo fade per tick
            // takes the logo from opacity 1 to 0 in about one second.
            this.progressTimer.Interval = TimeSpan.FromMilliseconds(50);
            this.progressTimer.Tick += this.UpdateProgress;

            this.ProgressSlider.ValueChanged += this.ProgressSlider_ValueChanged;

            Application.Current.Host.Content.FullScreenChanged += this.Content_FullScreenChanged;

            // new Uri(string) expects an absolute URI and throws UriFormatException for a relative
            // or malformed one. Empty values are skipped.
            if (!string.IsNullOrEmpty(mediaFileUrl))
                this.MediaSourceUri = new Uri(mediaFileUrl);

            if (!string.IsNullOrEmpty(mediaImageUrl))
                this.MediaPictureUri = new Uri(mediaImageUrl);

            if (!string.IsNullOrEmpty(logoImageUrl))
                this.LogoImageUri = new Uri(logoImageUrl);
        }

        private void VideoWindow_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            if (AutoDownloadNonMediaFiles)
            {
                // The browser is sent to the media URL and handles the file itself.
                HtmlPage.Window.Navigate(MediaSourceUri);
            }
            else
            {
                // Dims the poster to 35 percent and shows the failing URL below the message.
                this.VideoImage.Opacity = 0.35;
                this.ErrorText.Text = "Could not load the media source.\n" + MediaSourceUri.OriginalString;
            }
        }

        private void VideoWindow_MediaOpened(Object sender, RoutedEventArgs e)
        {

            // Set the total duration
            TimeSpan t = this.VideoWindow.NaturalDuration.TimeSpan;
            this.CurrentDuration.Text = string.Empty;
            // The hours part appears only for media of an hour or more: 1 h 5 min 7 s gives
            // "01:05:07", and 4 min 9 s gives "04:09".
            if (t.Hours != 0) this.CurrentDuration.Text = t.Hours.ToString("00") + ":";
            this.CurrentDuration.Text += t.Minutes.ToString("00") + ":" + t.Seconds.ToString("00");

            gotMedia = true;
            this.VideoImage.Opacity = 0;
            this.VideoWindow.Play();
        }

        private void VideoWindow_MediaEnded(Object sender, RoutedEventArgs e)
        {
            // Stop rewinds to the start. The slider is reset to 0 afterwards, which matches the
            // new position, so its ValueChanged handler does not seek.
            VideoWindow.Stop();
            progressTimer.Stop();
            this.PauseSymbol.Visibility = System.Windows.Visibility.Collapsed;
            this.PlayPath.Visibility = System.Windows.Visibility.Visible;
            this.ProgressSlider.Value = 0;
            // The logo returns to full opacity and fades again on the next playback.
            this.LogoImage.Opacity = 1;
        }

        private void PlayPauseButton_Click(object sender, RoutedEventArgs e)
        {
            // Any state other than Playing, such as Paused, Stopped or Closed, goes to the play
            // branch.
            if (VideoWindow.CurrentState == MediaElementState.Playing)
            {
                VideoWindow.Pause();
                this.PauseSymbol.Visibility = System.Windows.Visibility.Collapsed;
                this.PlayPath.Visibility = System.Windows.Visibility.Visible;
                progressTimer.Stop();
            }
            else
            {
                if (!gotMedia)
                {
                    // The source is assigned once, on the first play press. With no source URI
                    // this returns before Play, the icons and the timer change.
                    VideoWindow.Source = MediaSourceUri;
                    if (MediaSourceUri == null) return;
                }


                VideoWindow.Play();
                this.PauseSymbol.Visibility = System.Windows.Visibility.Visible;
                this.PlayPath.Visibility = System.Windows.Visibility.Collapsed;
                // The timer may start before the media opens. UpdateProgress then returns early
                // until gotMedia is set.
                progressTimer.Start();
            }
        }

        private void UpdateProgress(object sender, EventArgs e)
        {
            if (!gotMedia) return;
            // The position as a fraction of the duration: 30 s into 120 s gives 0.25. Setting
            // Value raises ProgressSlider_ValueChanged, which refreshes the position label.
            this.ProgressSlider.Value = VideoWindow.Position.TotalMilliseconds / VideoWindow.NaturalDuration.TimeSpan.TotalMilliseconds;

            if (this.LogoImage.Opacity > 0)
            {
                this.LogoImage.Opacity -= 0.05;
            }

            // Display the download progress bar by resizing it over time.
            double barWidth = this.CenterColumn.ActualWidth * this.VideoWindow.DownloadProgress;
            this.DownloadProgress.Width = barWidth;
        }

        private void ProgressSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            // Check to see if user dragged the track
            double position = VideoWindow.Position.TotalMilliseconds / VideoWindow.NaturalDuration.TimeSpan.TotalMilliseconds;
            TimeSpan dur = VideoWindow.NaturalDuration.TimeSpan;
            TimeSpan pos = VideoWindow.Position;
            // A timer update matches the current position, so it falls inside the 0.005 band and
            // causes no seek. A drag outside it seeks: in 120 s of media, moving from 0.25 to 0.40
            // sets the position to 0.40 × 120000 = 48000 ms. The band is 0.6 s wide on either
            // side.
            if ((e.NewValue > position + 0.005) || (e.NewValue < position - 0.005))
            {
                double newValue = this.ProgressSlider.Value * dur.TotalMilliseconds;
                VideoWindow.Position = TimeSpan.FromMilliseconds(newValue);
                // The label shows the new position, also when paused and no timer tick follows.
                pos = VideoWindow.Position;
            }

            // Display the new time
            this.CurrentPosition.Text = string.Empty;
            // Whether hours appear depends on the duration, not the position, so both labels share
            // one format: 5 min 3 s into hour-long media shows "00:05:03".
            if (dur.Hours != 0) this.CurrentPosition.Text = pos.Hours.ToString("00") + ":";
            this.CurrentPosition.Text += pos.Minutes.ToString("00") + ":" + pos.Seconds.ToString("00");
        }

        private void MuteButton_Click(object sender, RoutedEventArgs e)
        {
            // A volume of 0 counts as muted, whether the mute button or the slider set it.
            if (VideoWindow.Volume == 0)
            {
                VideoWindow.Volume = lastVolume;
                this.SoundWaves.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                lastVolume = VideoWindow.Volume;
                VideoWindow.Volume = 0;
                this.SoundWaves.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void VolumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Returns when VideoWindow has not been assigned yet, so a value change that comes
            // that early does not fail.
            if (VideoWindow == null) return;
            lastVolume = e.NewValue;
            VideoWindow.Volume = lastVolume;
        }

        private void FullscreenButton_Click(object sender, RoutedEventArgs e)
        {
            // Only sets the flag. Content_FullScreenChanged then does the resizing.
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }

        /// <summary>
        /// Resizes the player to the screen in fullscreen mode and restores its size afterwards.
        /// </summary>
        private void Content_FullScreenChanged(object sender, EventArgs e)
        {
            // Check to see if the fullscreen mode has been expanded or is in Fullscreen mode.
            if (Application.Current.Host.Content.IsFullScreen)
            {
                var screenWidth = Application.Current.Host.Content.ActualWidth;
                var screenHeight = Application.Current.Host.Content.ActualHeight;
                // The current size is saved before it is overwritten. An unset Width or Height is
                // NaN and is restored as NaN, which lets the control size automatically again.
                this.normalHeight = this.Height;
                this.normalWidth = this.Width;
                this.Width = screenWidth;
                this.Height = screenHeight;
            }
            else
            {
                this.Width = this.normalWidth;
                this.Height = this.normalHeight;
            }
        }

        private void MediaSourceChanged()
        {

        }

        private void MediaPictureChanged()
        {
            // Each change of the poster URI creates a new BitmapImage for VideoImage.
            this.VideoImage.Source = new BitmapImage(MediaPictureUri);
        }

        private void LogoImageChanged()
        {
            // Each change of the logo URI creates a new BitmapImage for LogoImage, whose opacity
            // the timer and MediaEnded control.
            this.LogoImage.Source = new BitmapImage(LogoImageUri);
        }

    }
}
