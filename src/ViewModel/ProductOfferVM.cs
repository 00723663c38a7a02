/*
 * View model for one product offer card. OfferTitle swaps the printer discount disclaimer to its
 * refurbished wording. OfferTags drives the OfferDesc inline text. PhoneOfferPC_Ow resolves its
 * localized text lazily by printer type and country. Most text starts out from localized entries
 * at construction or on read.
 */
using SydaRo.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using SydaRo;
using System.Windows.Documents;
using SydaRo.Models;

namespace SydaRo.ViewModel
{
    public class ProductOfferVM : BindableBase
    {

        public ProductOfferVM()
        {
        }

        public bool IsPrinter { get; set; }
        private string _OfferTitle = String.Empty;
        private bool _ShowVideo;
        public bool ShowVideo
        {
            get { return _ShowVideo; }
            set
            {
                SetProperty(ref _ShowVideo, value);
            }
        }

        /// <summary>
        /// Starts as true, so the care pack plan shows until the view model is told otherwise.
        /// </summary>
        private bool _ShowCarePackPlan = true;
        public bool ShowCarePackPlan
        {
            get { return _ShowCarePackPlan; }
            set { SetProperty(ref _ShowCarePackPlan, value); }
        }

        public string OfferTitle
        {
            get { return _OfferTitle; }
            set { SetProperty(ref _OfferTitle, value);
                // The check only runs in this setter, so IsPrinter must be set first. A later
                // title without "refurbished" does not restore the default disclaimer. For
                // example, "Refurbished Offer" on a printer picks the refurbished key.
                if (OfferTitle.ToLowerInvariant().Contains("refurbished") && IsPrinter)
                {
                    //if user is refurb printer, then show refurb disclaimer
                    DiscountDisclaimerPrinterOw = Localization.GetLocalizedEntry("txtDiscountDisclaimerPrinter1_Ow_Refurbished");
                }
            }
        }

        public InlineCollection OfferDesc
        {
            get
            {
                // Rebuilt on every read from OfferTags; OfferTags raises its change notice.
                return Common.GetInlineCollection(OfferTags);
            }
        }

        private string _OfferTags;
        public string OfferTags
        {
            get { return _OfferTags; }
            set
            {
                // OfferDesc has no setter of its own, so it is announced only when SetProperty
                // reports that OfferTags changed.
                if (SetProperty(ref _OfferTags, value))
                {
                    OnPropertyChanged(nameof(OfferDesc));
                }
            }
        }

        private string _CarePackPlanTitle;
        public string CarePackPlanTitle
        {
            get { return _CarePackPlanTitle; }
            set { SetProperty(ref _CarePackPlanTitle, value); }
        }

        /// <summary>
        /// Starts as an empty list. Adding to it in place raises no change notice, only replacing
        /// the whole list does.
        /// </summary>
        private List<string> _CarePackItems = new List<string>();
        public List<string> CarePackItems
        {
            get { return _CarePackItems; }
            set { SetProperty(ref _CarePackItems, value); }
        }

        private string _CarepackInfo;
        public string CarepackInfo
        {
            get { return _CarepackInfo; }
            set { SetProperty(ref _CarepackInfo, value); }
        }

        public string WatchVideo { get { return Localization.GetLocalizedEntry("txtWatchVideo"); } }

        /// <summary>
        /// The default disclaimer is loaded once, when the view model is constructed. OfferTitle
        /// may later overwrite it.
        /// </summary>
        private string _DiscountDisclaimerPrinterOw = Localization.GetLocalizedEntry("txtDiscountDisclaimerPrinter1_Ow");
        public string DiscountDisclaimerPrinterOw
        {
            get { return _DiscountDisclaimerPrinterOw; }
            set { SetProperty(ref _DiscountDisclaimerPrinterOw, value); }
        }

        public string DiscountDisclaimerPrinterOw2
        {
            get
            {
                return Localization.GetLocalizedEntry("txtDiscountDisclaimerPrinter2_Ow");
            }
        }
        /// <summary>
        /// Computed once, at construction. A CountryCode of "de" gives "_DE", which becomes the
        /// suffix of the lookup keys below.
        /// </summary>
        string _countryCodeMark = "_" + SystemInfo.CountryCode.ToUpper(); 

        private string _PhoneOfferPC_Ow;
        public string PhoneOfferPC_Ow
        {
            get
            {
                // Cached after the first non-empty result. If every lookup returns empty, the
                // lookup repeats on each read.
                if (String.IsNullOrEmpty(_PhoneOfferPC_Ow))
                {
                    // US printers use a dedicated key. All other cases try the country key first,
                    // e.g. "txtPhoneOfferPC_Ow_DE", and fall back to the generic key when that is
                    // empty.
                    if (IsPrinter && _countryCodeMark == "_US")
                    {
                        _PhoneOfferPC_Ow = Localization.GetLocalizedEntry("txtPhoneOfferPC_Ow_Printer_US");
                    }
                    else
                    {
                        _PhoneOfferPC_Ow = Localization.GetLocalizedEntry("txtPhoneOfferPC_Ow" + _countryCodeMark);
                        if (String.IsNullOrEmpty(_PhoneOfferPC_Ow))
                        {
                            _PhoneOfferPC_Ow = Localization.GetLocalizedEntry("txtPhoneOfferPC_Ow");
                        }
                    }
                }

                return _PhoneOfferPC_Ow;
            }
            // Raises no change notice. Setting null or empty makes the next read resolve the text
            // again.
            set { _PhoneOfferPC_Ow = value; }
        }
    }
}
