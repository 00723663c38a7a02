#region Using namespaces...

using System.Windows.Controls;

#endregion

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for ProductImage.xaml
    /// </summary>
    public partial class ProductImage : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Has no code-behind logic; Common.SetProductImage fills the image and the name.
        /// </summary>
        public ProductImage()
        {
            InitializeComponent();
        }
    }
}
