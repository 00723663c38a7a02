#region Using namespaces...

using System.Windows;

#endregion

namespace SydaRo.Views
{
    /// <summary>
    /// Interaction logic for dummy.xaml
    /// </summary>
    public partial class dummy : Window
    {
        /// <summary>
        /// Never shown. While it exists the application still has an open window, so closing the
        /// status window during the wait and query does not end the process before App is done.
        /// </summary>
        public dummy()
        {
            InitializeComponent();
        }
    }
}
