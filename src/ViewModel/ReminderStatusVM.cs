/*
 * View model for the reminder status panel. Assigning UserChoices drives which option controls are
 * visible and fills the remind-me text. Refresh reloads the close text and takes the product's
 * call-to-action text only while choices are set. HideControls clears choices, flags and text
 * together.
 */
using System;
using SydaRo.Models;
using System.Collections.Generic;
using SydaRo.Utils;
using System.Linq;
using System.Windows;
using Localization = SydaRo.Utils.Localization;

namespace SydaRo.ViewModel
{
    public class ReminderStatusVM : BindableBase
    {
        #region constructors
        public ReminderStatusVM()
        {
            // Refresh loads this same entry again, so the text can be reloaded after construction.
            _txtNoThanksClose = Localization.GetLocalizedEntry("txtNoThanksNotInterested");
        }

        #endregion

        #region backing store variables
        List<WarrantyInfo.UserOptions> _userChoices;
        string _txtNoThanksClose;
        string _txtRemindMeLater;
        string _UpgradeOrExtend;
        bool _showIDontUsePrinter;
        bool _showUserOptions;
        bool _showRemindMeLater;
        #endregion


        #region properties
        /// <summary>
        /// The list is stored without a change notice for UserChoices itself. Only the derived
        /// flags and text raise notices.
        /// </summary>
        public List<WarrantyInfo.UserOptions> UserChoices
        {
            get { return _userChoices; }
            set
            {
                _userChoices = value;
                if (_userChoices != null)
                {
                    ShowUserOptions = true;
                    ShowIDontUsePrinter = _userChoices.Contains(WarrantyInfo.UserOptions.INoLongerUseThisPrinter);
                    // Hidden unless this list holds a remind-me choice with a text.
                    ShowRemindMeLater = false;
                    // ToString returns the enum member name, so members are matched by the
                    // "RemindMe" name prefix. Only the first match is used.
                    for (var i = 0; i <= _userChoices.Count - 1; i++)
                    {
                        if (_userChoices[i].ToString().StartsWith("RemindMe"))
                        {
                            //found RemindMe Choice and get text
                            TxtRemindMeLater = Localization.GetLocalizedEntry(Localization.GetTranslationKeyForUserChoice(_userChoices[i]));
                            // A match whose localized text is empty stays hidden.
                            ShowRemindMeLater = !String.IsNullOrEmpty(TxtRemindMeLater);
                            break;
                        }
                    }

                }
                else
                {
                    // ShowRemindMeLater is left as it was in this branch. HideControls clears it
                    // itself after setting UserChoices to null.
                    ShowUserOptions = false;
                    ShowIDontUsePrinter = false;
                }
            }
        }

        public string TxtNoThanksClose
        {
            get { return _txtNoThanksClose; }
            set { SetProperty(ref _txtNoThanksClose, value); }
        }

        public string TxtRemindMeLater
        {
            get { return _txtRemindMeLater; }
            set { SetProperty(ref _txtRemindMeLater, value); }
        }

        public string UpgradeOrExtend
        {
            get { return _UpgradeOrExtend; }
            set
            {
                SetProperty(ref _UpgradeOrExtend, value);
            }
        }

        /// <summary>
        /// Read live each time, with no change notice raised.
        /// </summary>
        public bool ShowFeedback
        {
            get
            {
                return Common.IsNewHPCFAvailable;
            }
        }

        public bool ShowIDontUsePrinter
        {
            get { return _showIDontUsePrinter; }
            set { SetProperty(ref _showIDontUsePrinter, value); }
        }

        public bool ShowUserOptions
        {
            get { return _showUserOptions; }
            set { SetProperty(ref _showUserOptions, value); }
        }

        public bool ShowRemindMeLater
        {
            get { return _showRemindMeLater; }
            set { SetProperty(ref _showRemindMeLater, value); }
        }

        #endregion
        #region methods

        public void Refresh(GenericProductBase product)
        {
            TxtNoThanksClose = Localization.GetLocalizedEntry("txtNoThanksNotInterested");

            // Call this after UserChoices is assigned. While it is null, the call-to-action text
            // is cleared rather than taken from product.
            if (UserChoices != null)
            {
                UpgradeOrExtend = product.CTAText;
            }
            else
                UpgradeOrExtend = string.Empty;
        }

        public void HideControls()
        {
            // The UserChoices setter already clears ShowUserOptions and ShowIDontUsePrinter in its
            // null branch. The lines after it reset the values that branch leaves unchanged.
            UserChoices = null;
            ShowIDontUsePrinter = false;
            UpgradeOrExtend = string.Empty;
            ShowRemindMeLater = false;
        }
        #endregion
    }
}
