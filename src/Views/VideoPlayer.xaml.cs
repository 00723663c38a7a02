#region Using namespaces...

using SydaRo.Utils;
using System.Windows;

#endregion

namespace SydaRo.Views
{
    /// <summary>
    /// Interaction logic for VideoPlayer.xaml
    /// </summary>
    public partial class VideoPlayer : Window
    {
        private string videoURL;

        /// <summary>
        /// Shows the video page at videoURL (App.GetVideoURL) once the window is loaded.
        /// </summary>
        public VideoPlayer(string videoURL)
        {
            InitializeComponent();
            this.videoURL = videoURL;
            WarrantyWindowInstance.XButtonClick += WarrantyWindowInstance_XButtonClick;
        }

        private void videoPlayerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            videoBrowser.Navigate(videoURL);
        }

        /// <summary>
        /// App closes the player and forgets it, so the next request opens a new one.
        /// </summary>
        private void WarrantyWindowInstance_XButtonClick(object sender, RoutedEventArgs e)
        {
            Common.AppInstance.CloseUI(2);
        }
    }
}
