#region Using namespaces...

using SydaRo.Utils;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Localization = SydaRo.Utils.Localization;

#endregion

namespace SydaRo.Views
{
    /// <summary>
    /// Interaction logic for AdditionalInfoPopup.xaml
    /// </summary>
    public partial class AdditionalInfoPopup : Popup
    {
        /// <summary>
        /// The disclaimer and product texts come from the shared Localization.AdditionalInfoData,
        /// which LocalizeDisclaimer refills on every localization.
        /// </summary>
        public AdditionalInfoPopup()
        {
            InitializeComponent();
            DataContext = Localization.AdditionalInfoData;
        }

        /// <summary>
        /// Attached by Localization to the assistant name inside txtHPSAOptout.
        /// </summary>
        public void On_HPSASettingsClick(object sender, MouseButtonEventArgs e)
        {
            IsOpen = false;
            Common.AppInstance.LaunchHPSASettings();
        }

        private void txtUpdate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsOpen = false;
            Common.AppInstance.LaunchCountrySettings();
        }

        private void txtLegalGuarrantyMoreInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsOpen = false;
            Common.AppInstance.LaunchConsumerLegalGuarranty();
        }

        private void txtLaunchDispute_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsOpen = false;
            Common.AppInstance.LaunchGetAssist();
        }

        private void txtLaunchCPActivate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsOpen = false;
            Common.AppInstance.LaunchCPActivationURL();
        }
    }
}
