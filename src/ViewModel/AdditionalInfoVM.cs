/*
 * Holds the nine strings of the additional-info popup. Each setter stores its value through
 * BindableBase.SetProperty, so bindings are told of a change only when the new text differs from
 * the stored one; setting the same text again raises nothing.
 */
namespace SydaRo.ViewModel
{
    /// <summary>
    /// Disclaimer and product texts of the additional-info popup, refilled by
    /// Localization.LocalizeDisclaimer on every localization.
    /// </summary>
    public class AdditionalInfoVM : BindableBase
    {
        /// <summary>
        /// The backing fields start null, so the first assignment of any text, even an empty
        /// string, differs from the stored value and notifies.
        /// </summary>
        private string _txtDisclaimerBold;
        private string _txtDisclaimer;
        private string _txtDisclaimerEMEAHeader;
        private string _txtDisclaimerEMEAContent;
        private string _emeaConCarePackTerm;
        private string _productName;
        private string _productNumberCaption;
        private string _productNumber;
        private string _serialNumber;

        /// <summary>
        /// CallerMemberName fills in each property's own name as the PropertyChanged name, so
        /// renaming a property also renames the notification that bindings to that property listen
        /// for.
        /// </summary>
        public string TxtDisclaimerBold { get { return _txtDisclaimerBold; } set { SetProperty(ref _txtDisclaimerBold, value); } }
        public string TxtDisclaimer { get { return _txtDisclaimer; } set { SetProperty(ref _txtDisclaimer, value); } }
        public string TxtDisclaimerEMEAHeader { get { return _txtDisclaimerEMEAHeader; } set { SetProperty(ref _txtDisclaimerEMEAHeader, value); } }
        public string TxtDisclaimerEMEAContent { get { return _txtDisclaimerEMEAContent; } set { SetProperty(ref _txtDisclaimerEMEAContent, value); } }
        public string EMEAConCarePackTerm { get { return _emeaConCarePackTerm; } set { SetProperty(ref _emeaConCarePackTerm, value); } }
        public string ProductName { get { return _productName; } set { SetProperty(ref _productName, value); } }
        public string ProductNumberCaption { get { return _productNumberCaption; } set { SetProperty(ref _productNumberCaption, value); } }
        public string ProductNumber { get { return _productNumber; } set { SetProperty(ref _productNumber, value); } }
        public string SerialNumber { get { return _serialNumber; } set { SetProperty(ref _serialNumber, value); } }
    }
}
