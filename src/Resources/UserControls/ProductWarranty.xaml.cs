/*
 * Code-behind for a product warranty control that only loads its XAML-defined layout through
 * InitializeComponent and adds no other behavior.
 */
#region Using namespaces...

using IXVEVO.SupportFramework.Common.Utilities;
using SydaRo.Utils;
using System.Windows;
using System.Windows.Controls;

#endregion

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for ProductWarranty.xaml
    /// </summary>
    public partial class ProductWarranty : System.Windows.Controls.UserControl
    {
        public ProductWarranty()
        {
            InitializeComponent();
        }
    }
}
