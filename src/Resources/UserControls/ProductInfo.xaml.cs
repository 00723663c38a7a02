/*
 * Shows product details and the current country and keeps the control's own MinWidth and MaxWidth
 * fitted to that content. AdjustMaxWid recomputes the widths when SuggestedMaxWidth changes, when
 * the container grid resizes and after every layout update. Clicking the update-country text opens
 * the Windows Region control panel.
 */
#region Using namespaces...

using SydaRo.Utils;
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace SydaRo.Resources.UserControls
{
    /// <summary>
    /// Interaction logic for ProductInfo.xaml
    /// </summary>
    public partial class ProductInfo : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Registered without metadata, so its default is Visibility.Visible.
        /// </summary>
        public static readonly DependencyProperty ShowCountryProperty =
            DependencyProperty.Register("ShowCountry", typeof(Visibility), typeof(ProductInfo));

        /// <summary>
        /// Defaults to 0.0; the change callback passes the new value to AdjustMaxWid.
        /// </summary>
        public static readonly DependencyProperty SuggestedMaxWidthProperty =
            DependencyProperty.Register("SuggestedMaxWidth", typeof(double), typeof(ProductInfo), new PropertyMetadata(SuggestedMaxWidthChanged));

        public ProductInfo()
        {
            InitializeComponent();
        }

        public System.Windows.Visibility ShowCountry
        {
            get
            {
                return (System.Windows.Visibility)GetValue(ShowCountryProperty);
            }
            set
            {
                SetValue(ShowCountryProperty, value);
            }
        }

        private static void SuggestedMaxWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ProductInfo thisInstance = (ProductInfo)d;
            // Any exception from the width adjustment is discarded, so a property change never
            // throws back into the property system.
            try
            {
                AdjustMaxWid(thisInstance, (double)e.NewValue);
            }
            catch
            {
            }
        }

        public IEnumerable MoveableElements
        {
            get
            {
                // A new array is built on each enumeration, so callers get the six elements in
                // this fixed order every time.
                FrameworkElement[] elements = { productImage, txtProductName, stpProductNumber, stpSerialNumber, 
                                              txtCurrentLocation,txtCountryCode};

                foreach (var item in elements)
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Example: image 100 wide with 5+5 margins gives 110, a visible country panel 50 wide
        /// gives 50, and details margins of 10+10 give minW 190; a product number of 150 leaves it
        /// at 190, a serial number of 220 raises it to 220. A suggested width of 300 then sets
        /// MaxWidth 300, while 0 sets MaxWidth 220. If minW stays at 20 or less, as before layout
        /// when widths are 0, nothing changes.
        /// </summary>
        private static void AdjustMaxWid(ProductInfo thisInstance, double maxWidSuggested)
        {
            //Calculate the width of the textboxes
            double imgW = (thisInstance.productImage.Visibility == Visibility.Visible) ?
                thisInstance.productImage.ActualWidth + thisInstance.productImage.Margin.Left + thisInstance.productImage.Margin.Right : 0;

            double countryW = (thisInstance.stpCountryCode.Visibility == Visibility.Visible) ?
                thisInstance.stpCountryCode.ActualWidth + thisInstance.stpCountryCode.Margin.Left + thisInstance.stpCountryCode.Margin.Right : 0;

            double productNumberW = thisInstance.stpProductNumber.ActualWidth +
                thisInstance.stpProductNumber.Margin.Left + thisInstance.stpProductNumber.Margin.Right;

            double serialNumberW = thisInstance.stpSerialNumber.ActualWidth +
                thisInstance.stpSerialNumber.Margin.Left + thisInstance.stpSerialNumber.Margin.Right;

            double minW = imgW + countryW + thisInstance.stpProductDetails.Margin.Left + thisInstance.stpProductDetails.Margin.Right;

            if (productNumberW > minW)
                minW = productNumberW;

            if (serialNumberW > minW)
                minW = serialNumberW;

            // Below this threshold the measured widths are taken as not ready, and the current
            // limits are kept.
            if (minW > 20)
            {
                thisInstance.MinWidth = minW;

                if (maxWidSuggested > minW)
                    thisInstance.MaxWidth = maxWidSuggested;
                else
                    thisInstance.MaxWidth = minW;
            }
        }

        public double SuggestedMaxWidth
        {
            get
            {
                return (double)GetValue(SuggestedMaxWidthProperty);
            }
            set
            {
                SetValue(SuggestedMaxWidthProperty, value);
            }
        }

        /// <summary>
        /// Opens the regional settings so the user can change the country.
        /// </summary>
        private void txtUpdateCountryCode_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Usage tracking is skipped while the sample UI is being simulated.
            if (!Common.IsSimulatedForSampleUI)
            {
                Common.AppInstance.MetricsObj.AddTracking(44);
            }
            // Launch the RegionalSettings Control Panel Applet
            try
            {
                ProcessStartInfo information = new ProcessStartInfo("control.exe");
                // Opens the Region applet on its tab with index 1.
                information.Arguments = "intl.cpl,,1";
                // Process.Start can return null, hence the null check; the launched process is not
                // waited on, only its handle is released.
                Process.Start(information)?.Dispose();
            }
            catch { } // Nothing we can do here, no error message
        }

        private void grdProductInfoContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Size and layout changes reuse the current SuggestedMaxWidth, so the limits are
            // recomputed as the measured widths change.
            AdjustMaxWid(this, SuggestedMaxWidth);
        }

        private void grdProductInfoContainer_LayoutUpdated(object sender, EventArgs e)
        {
            AdjustMaxWid(this, SuggestedMaxWidth);
        }
    }
}
