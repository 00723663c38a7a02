#region Using namespaces...

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for WarrantyWindow.xaml
    /// </summary>
    public partial class WarrantyWindow : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Title bar of the borderless opt-in, status and video windows: the window title, the X
        /// button and the silver box behind them. The hosting window decides what the X does.
        /// </summary>
        public WarrantyWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised when the X button is clicked.
        /// </summary>
        public event RoutedEventHandler XButtonClick;

        public bool ShowXButton
        {
            get
            {
                return btnX.Visibility == Visibility.Visible;
            }
            set
            {
                btnX.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Null while the X closes the window for good; any text means the X stands for "remind
        /// me later".
        /// </summary>
        public string XButtonToolTip
        {
            get
            {
                return (string)btnX.ToolTip;
            }
            set
            {
                btnX.ToolTip = value;
            }
        }

        public Visibility ShowSilverBox
        {
            get
            {
                return brdSilverBox.Visibility;
            }
            set
            {
                brdSilverBox.Visibility = value;
            }
        }

        public string Text
        {
            get
            {
                return txtWindowTitle.Text;
            }
            set
            {
                txtWindowTitle.Text = value;
            }
        }

        private void btnX_Click(object sender, RoutedEventArgs e)
        {
            if (XButtonClick != null)
            {
                XButtonClick(this, e);
            }
        }

        /// <summary>
        /// The windows have no system title bar, so they are moved by dragging this header.
        /// </summary>
        private void grdHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Window hostWindow = Window.GetWindow(this);
            if (hostWindow != null)
            {
                hostWindow.DragMove();
            }
        }
    }
}
