/*
 * Code-behind for a product offer control; its watch-video button asks the shared application
 * instance to show the video player.
 */
using SydaRo.Utils;
using System.Windows.Controls;

namespace SydaRo.Resources.UserControls
{
    public partial class ProductOffer : UserControl
    {
        public ProductOffer()
        {
            InitializeComponent();
        }

        private void btnWatchVideo_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Common.AppInstance.ShowVideoPlayer();
        }
    }
}
