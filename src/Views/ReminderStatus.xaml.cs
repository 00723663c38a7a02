#region Using namespaces...

using IXVEVO.SupportFramework.Common.Utilities;
using SydaRo.Models;
using SydaRo.Utils;
using SydaRo.ViewModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Localization = SydaRo.Utils.Localization;

#endregion

namespace SydaRo.Views
{
    /// <summary>
    /// Interaction logic for ReminderStatus.xaml
    /// </summary>
    public partial class ReminderStatus : Window
    {
        /// <summary>
        /// The choices offered for the current product, as WarrantyInfo.GetUserChoices returned
        /// them. Never null: App's remind-later and close handling read Count even on the error
        /// view, where the list stays empty.
        /// </summary>
        public List<WarrantyInfo.UserOptions> cboChoices = new List<WarrantyInfo.UserOptions>();

        /// <summary>
        /// Set before every close made through the window's own controls or App. A close without
        /// it (Alt+F4, the system menu) is handled in the Closing event.
        /// </summary>
        public bool UserClosingFromUI;

        /// <summary>
        /// Set by App, together with Topmost false, before it opens a browser.
        /// </summary>
        public bool NotTopMost;

        private ReminderStatusVM reminderStatusData;

        /// <summary>
        /// App refreshes the window through HideControls, RefreshUI and InitUserOptions. Every
        /// user action except the offer button hands over to App and ends with the window closed,
        /// which ends the process.
        /// </summary>
        public ReminderStatus()
        {
            InitializeComponent();
            reminderStatusData = new ReminderStatusVM();
            DataContext = reminderStatusData;
            WarrantyWindowInstance.XButtonClick += WarrantyWindowInstance_XButtonClick;
        }

        /// <summary>
        /// Resets the choices and the action links before App switches on the parts of the next
        /// state.
        /// </summary>
        public void HideControls()
        {
            reminderStatusData.HideControls();
            cboChoices = new List<WarrantyInfo.UserOptions>();

            // App swaps these two only for the retry view, so they are swapped back here.
            txtNoThanksClose.Visibility = Visibility.Visible;
            txtRetryTomorrow.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Called by Localization after the window texts were localized. The product info of the
        /// error view has its own names, so its captions are localized here.
        /// </summary>
        public void RefreshUI(GenericProductBase product)
        {
            reminderStatusData.Refresh(product);
            Localization.LocalizeUIElement(productInfo);
        }

        /// <summary>
        /// Offers the product's choices. A status-only product gets none, which leaves the list
        /// empty and the choice links hidden.
        /// </summary>
        public void InitUserOptions(GenericProductBase product)
        {
            List<WarrantyInfo.UserOptions> userChoices = product.Warranty.GetUserChoices();
            cboChoices = userChoices ?? new List<WarrantyInfo.UserOptions>();

            reminderStatusData.UserChoices = userChoices;
            // The call-to-action text depends on the choices just set.
            reminderStatusData.Refresh(product);
        }

        private void CloseFromUI()
        {
            UserClosingFromUI = true;
            Close();
        }

        /// <summary>
        /// While the X carries the "remind me later" tooltip it postpones like the remind-later
        /// link; in the final reminder period (no tooltip) and on the error view it closes.
        /// </summary>
        private void WarrantyWindowInstance_XButtonClick(object sender, RoutedEventArgs e)
        {
            if (WarrantyWindowInstance.XButtonToolTip != null)
            {
                Common.AppInstance.HandleRemindMeLater();
            }
            else
            {
                Common.AppInstance.HandleClose(false);
            }
            CloseFromUI();
        }

        /// <summary>
        /// App opens the offer page; the window stays open.
        /// </summary>
        private void btnUpgradeOrExtend_Click(object sender, RoutedEventArgs e)
        {
            Common.AppInstance.HandleUserOptions(WarrantyInfo.UserOptions.UpgradeOrExtend);
        }

        private void txtRemindMeLater_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Common.AppInstance.HandleRemindMeLater();
            CloseFromUI();
        }

        /// <summary>
        /// App terminates the product and closes the window.
        /// </summary>
        private void txtIDontUsePrinter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Common.AppInstance.HandleUserOptions(WarrantyInfo.UserOptions.INoLongerUseThisPrinter);
        }

        /// <summary>
        /// With choices on offer this is the "no thanks" choice, which App schedules and closes.
        /// Without choices (status-only, waiting and error views) it is the close control.
        /// </summary>
        private void txtNoThanksClose_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (cboChoices.Count > 0)
            {
                Common.AppInstance.HandleUserOptions(WarrantyInfo.UserOptions.NoThanksDontRemindMe);
            }
            else
            {
                Common.AppInstance.HandleClose();
                CloseFromUI();
            }
        }

        /// <summary>
        /// Shown instead of txtNoThanksClose when App already scheduled the recheck.
        /// </summary>
        private void txtRetryTomorrow_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Common.AppInstance.HandleClose();
            CloseFromUI();
        }

        private void txtAdditionalInfo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            additionalInfoPopup.IsOpen = true;
        }

        private void txtSendFeedback_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            feedbackPopup.IsOpen = true;
        }

        /// <summary>
        /// A close that did not come through the window's controls or App is taken as the user
        /// dismissing the window with Alt+F4. Nothing is scheduled while Windows is ending, in the
        /// sample UI, or for a window that was never shown (App shutting down after the opt-in).
        /// The close is never cancelled: App detects it through IsLoaded.
        /// </summary>
        private void reminderStatusWindow_Closing(object sender, CancelEventArgs e)
        {
            if (UserClosingFromUI || !IsLoaded || Common.AppInstance.WindowsEnding || Common.IsSimulatedForSampleUI)
            {
                return;
            }

            try
            {
                Common.AppInstance.SetFutureCampaignTask(Common.AppInstance.CurrentProduct, "User hit Alt+F4");
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ReminderStatus closing: " + ex.Message);
                }
            }
        }
    }
}
