#region Using namespaces...

using System.Windows.Controls.Primitives;

#endregion

namespace SydaRo.Views
{
    /// <summary>
    /// Interaction logic for AlwaysUseHelp.xaml
    /// </summary>
    public partial class AlwaysUseHelp : Popup
    {
        /// <summary>
        /// Explains the "always use" option of the opt-in dialog, which opens it from the question
        /// mark next to the option.
        /// </summary>
        public AlwaysUseHelp()
        {
            InitializeComponent();
        }
    }
}
