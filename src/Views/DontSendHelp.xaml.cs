#region Using namespaces...

using SydaRo.Utils;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#endregion

namespace SydaRo.Views
{
    /// <summary>
    /// Interaction logic for DontSendHelp.xaml
    /// </summary>
    public partial class DontSendHelp : Popup
    {
        /// <summary>
        /// Explains the "don't send data" option of the opt-in dialog, which opens it from the
        /// question mark next to the option.
        /// </summary>
        public DontSendHelp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Attached by Localization to the assistant name inside txtHPSAOptout.
        /// </summary>
        public void On_HPSASettingsClick(object sender, MouseButtonEventArgs e)
        {
            IsOpen = false;
            Common.AppInstance.LaunchHPSASettings();
        }
    }
}
