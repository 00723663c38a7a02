#region Using namespaces...

using SydaRo.Utils;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

#endregion

namespace SydaRo.Views
{
    /// <summary>
    /// Interaction logic for Optin.xaml
    /// </summary>
    public partial class Optin : Window
    {
        /// <summary>
        /// True only when the user confirmed with the OK button. Any other close (Alt+F4, the
        /// system menu) leaves it false, which App treats as "User closed optIn window".
        /// </summary>
        public bool userClosing;

        /// <summary>
        /// App reads the choices after ShowDialog returns: optDontSendData, chkAlwaysUse and
        /// userClosing.
        /// </summary>
        public Optin()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            userClosing = true;
            Close();
        }

        private void questionAlwaysUse_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            alwaysUseInfoPopup.IsOpen = true;
        }

        private void questionDontSend_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dontSendInfoPopup.IsOpen = true;
        }

        private void txtPrivacy_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Common.AppInstance.LaunchPrivacy();
        }

        /// <summary>
        /// Opens the personal data rights notice; the link is shown in EMEA only.
        /// </summary>
        private void txtPDRN_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Process.Start(Common.AppInstance.GetDataRightsURL());
            }
            catch { ; }
        }
    }
}
