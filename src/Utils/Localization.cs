/*
 * Fills WPF windows and their child controls with translated text from an XML document whose root
 * holds one element per language-country code, each containing entries named after the controls
 * they fill. UpdateLocalizationSource loads the document once through an XmlDataProvider and picks
 * the language node, falling back to en-US. LocalizeUI then matches that node's entries to named
 * elements and writes their text, builds styled multi-run text through GetPhoneText, and fills the
 * shared AdditionalInfoData view model with disclaimer and product details. The loaded document
 * and LangNode are static state shared by every method, so UpdateLocalizationSource must succeed
 * before LocalizeUIElement or LocalizeDisclaimer run.
 */
using IXVEVO.SupportFramework.Common.Utilities;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Xml;

using Documents = System.Windows.Documents;
using global::System.Windows.Controls.Primitives;
using SydaRo.Models;
using SydaRo.ViewModel;
using SydaRo.Views;

using static SydaRo.Utils.Common;
using SydaRo.Resources.UserControls;


namespace SydaRo.Utils
{
    /// <summary>
    /// Static helper with no instances in use. All of its state is in static fields, so a language
    /// change affects every window localized afterwards.
    /// </summary>
    public class Localization
    {
        /// <summary>
        /// Starts as an empty document with no root. Callers treat a null DocumentElement as "not
        /// loaded yet" and call Initialize.
        /// </summary>
        private static XmlDocument LocalizationXmlDoc = new XmlDocument();
        /// <summary>
        /// The language-country code whose node is in use. It is the default locale for
        /// GetLocalizedEntry and the name in the provider's XPath.
        /// </summary>
        public static string LangCountryForTranslationXml;
        /// <summary>
        /// The selected language element. Its children are the entries that LocalizeUIElement
        /// iterates and LocalizeDisclaimer queries. It stays null until SetLangNodeForTrans runs.
        /// </summary>
        private static XmlNode LangNode;
        /// <summary>
        /// Cached across calls, so the resource lookup or file load happens only until a provider
        /// is obtained.
        /// </summary>
        private static XmlDataProvider LocXMLDataProvider;

        /// <summary>
        /// Backing field for the lazily created AdditionalInfoData.
        /// </summary>
        private static AdditionalInfoVM _additionalInfo;
        /// <summary>
        /// Returns false when there is no running application or the provider yields no document.
        /// In either case callers return empty text or skip localization.
        /// </summary>
        private static bool Initialize()
        {
            if(DebugLog.IsDebug)
                DebugLog.LogDebugMessage("loading localizations from xml");

            if(App.Current == null)
                return false;

            // Set here so that GetLocalizedEntry has a locale even if SetLangNodeForTrans has not
            // yet applied its en-US fallback.
            LangCountryForTranslationXml = LangCountry.getLangCountryCodeForTranslationXML(SystemInfo.CountryCode, SystemInfo.LanguageCode);

            // Prefers a provider declared as an application resource, so XAML bindings and this
            // class share one document.
            if(LocXMLDataProvider == null) {
                LocXMLDataProvider = (XmlDataProvider)App.Current.TryFindResource("App_Trans");
            }

            if(LocXMLDataProvider == null) {
                // If no resource named App_Trans exists, the translation file is loaded from the
                // assembly's embedded resources using a pack URI.
                Uri uri = new Uri("pack://application:,,,/SydaRo;component/Resources/Strings/HPWarrantyCheck_Trans.xml", UriKind.Absolute);
                LocXMLDataProvider = new XmlDataProvider();
                // Requests synchronous loading, so Document can be read on the next lines instead
                // of arriving later on another thread.
                LocXMLDataProvider.IsAsynchronous = false;
                LocXMLDataProvider.Source = uri;
            }

            if(LocXMLDataProvider != null) {
                LocalizationXmlDoc = LocXMLDataProvider.Document;
            }

            // A null Document means loading failed. The provider's Error, if set, is logged only
            // in debug mode.
            if(LocalizationXmlDoc == null)
            {
                if(LocXMLDataProvider.Error != null)
                {
                    if(DebugLog.IsDebug)
                        DebugLog.LogDebugMessage("Error in translation xml: " + LocXMLDataProvider.Error.Message);
                }
                
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns true only when either the system's code or en-US has a node under the document
        /// root. Otherwise LangNode is null and later lookups through it fail.
        /// </summary>
        private static bool SetLangNodeForTrans()
        {
            LangCountryForTranslationXml = LangCountry.getLangCountryCodeForTranslationXML(SystemInfo.CountryCode, SystemInfo.LanguageCode);
            // The code is used directly as a relative XPath, so it has to match an element name
            // under the root exactly.
            LangNode = LocalizationXmlDoc.DocumentElement.SelectSingleNode(Localization.LangCountryForTranslationXml);
            if(LangNode == null)
            {
                LangCountryForTranslationXml = "en-US";
                LangNode = LocalizationXmlDoc.DocumentElement.SelectSingleNode(Localization.LangCountryForTranslationXml);
            }
            // Bindings use the code in use, so they follow the en-US fallback too.
            LocXMLDataProvider.XPath = "HPWarrantyCheck_Trans/" + LangCountryForTranslationXml;

            return LangNode != null;
        }

        /// <summary>
        /// Applies every entry of the current language node to the element with the same name
        /// inside uiElementObj. Buttons get Content, TextBlocks and Runs get Text, and listed keys
        /// are rebuilt as styled runs. Entries with no matching element are skipped. Any exception,
        /// including a null LangNode, is logged, and the remaining entries are not processed.
        /// </summary>
        public static void LocalizeUIElement(FrameworkElement uiElementObj, string countryCodeForPhone = null, GenericProductBase forProduct = null)
        {
            try
            {
                foreach(XmlNode entryNode in LangNode.ChildNodes)
                {
                    string elementName = entryNode.Name;
                    object uiElement = null;
                    // For entries whose name ends in "72", the two-character suffix is removed
                    // only for the lookup. elementName keeps the suffix, so these entries never
                    // match the font cases below.
                    if(elementName.EndsWith("72"))
                    {
                        uiElement = uiElementObj.FindName(elementName.Substring(0, entryNode.Name.Length - 2));
                    }
                    else if(countryCodeForPhone != null && elementName.EndsWith(countryCodeForPhone))
                    {
                        // The suffix is cut by a fixed three characters. This matches
                        // countryCodeForPhone only for two-letter country codes, e.g.
                        // "txtPhone_US" becomes "txtPhone". Because elementName is stripped here, a
                        // country-specific entry gets the same font handling as its base key.
                        elementName = entryNode.Name.Substring(0, entryNode.Name.Length - 3);
                        uiElement = uiElementObj.FindName(elementName);
                    }
                    else
                    {
                        // Entries for another country, e.g. "txtPhone_FR" when countryCodeForPhone
                        // is "_US", fall through to this branch and are found only if an element
                        // has that full name.
                        uiElement = uiElementObj.FindName(elementName);
                    }


                    if(uiElement != null)
                    {
                        if(uiElement is Button)
                            ((Button)uiElement).Content = entryNode.InnerText;
                        else
                        {
                            if(uiElement is TextBlock)
                                ((TextBlock)uiElement).Text = entryNode.InnerText;
                            else if(uiElement is Documents.Run)
                                ((Documents.Run)uiElement).Text = entryNode.InnerText;

                            // An empty result means plain text. A non-empty name means the control
                            // is a TextControl whose inlines are rebuilt from GetPhoneText with
                            // that run style.
                            string textFontRunResource = string.Empty;
                            switch(elementName)
                            {
                                case "txtPhoneOfferDiscountExpiryText":
                                case "txtDiscountDisclaimerPC":
                                    textFontRunResource = "CompactFontRun";
                                    break;
                                case "txtEOSHeader":
                                case "txtEOSHeaderPrinter":
                                case "txtExpireMsg":
                                case "txtExpiredMsg":
                                    textFontRunResource = "StatusFontRun";
                                    break;
                            }

                            if(textFontRunResource == string.Empty)
                            {
                                // Wraps these two labels in double quotes. The text was just reset
                                // from the entry, so repeated localization does not stack quotes.
                                if(uiElement is TextBlock && (uiElementObj is AlwaysUseHelp || uiElementObj is DontSendHelp))
                                {
                                    if(((TextBlock)uiElement).Name == "txtAlwaysUse" || ((TextBlock)uiElement).Name == "txtDontSendData")
                                    {
                                        ((TextBlock)uiElement).Text = "\"" + ((TextBlock)uiElement).Text + "\"";
                                    }
                                }

                                // Turns the assistant name inside the opt-out text into a
                                // clickable link. The text is split into a plain part, a link Run
                                // and a plain part.
                                if(uiElement is TextBlock && (uiElementObj is AdditionalInfoPopup || uiElementObj is DontSendHelp)
                                    && ((TextBlock)uiElement).Name == "txtHPSAOptout")
                                {
                                    // The name searched for depends on MyHP.IsMyHP. It must appear
                                    // in the translated text exactly as written.
                                    string hpsa = "IXVEVO Support Assistant";
                                    if(MyHP.IsMyHP)
                                    {
                                        hpsa = "myHP";
                                    }
                                    int indx = entryNode.InnerText.IndexOf(hpsa);
                                    // The link is built only when the name is found after the
                                    // first character. If the name is at position 0 or is missing,
                                    // the plain text set above stays.
                                    if(indx > 0)
                                    {
                                        TextBlock hpsaOpt = (TextBlock)uiElement;
                                        // Clearing first drops the runs from earlier calls, so
                                        // each localization pass attaches exactly one new click
                                        // handler to a fresh Run.
                                        hpsaOpt.Inlines.Clear();
                                        hpsaOpt.Inlines.Add(entryNode.InnerText.Substring(0, indx));
                                        Documents.Run hpsaHyperlink = new Documents.Run(hpsa) { Style = (Style)uiElementObj.FindResource("CompactFontLinkRun") };
                                        if(uiElementObj is AdditionalInfoPopup)
                                        {
                                            AdditionalInfoPopup hpsaPopup = (AdditionalInfoPopup)uiElementObj;
                                            hpsaHyperlink.MouseLeftButtonUp += hpsaPopup.On_HPSASettingsClick;
                                        }
                                        if(uiElementObj is DontSendHelp)
                                        {
                                            DontSendHelp hpsaPopup = (DontSendHelp)uiElementObj;
                                            hpsaHyperlink.MouseLeftButtonUp += hpsaPopup.On_HPSASettingsClick;
                                        }
                                        hpsaOpt.Inlines.Add(hpsaHyperlink);
                                        hpsaOpt.Inlines.Add(entryNode.InnerText.Substring(indx + hpsa.Length));
                                    }
                                }
                            }
                            else
                            {
                                // The cast assumes every element named in the switch above is a
                                // TextControl. Any other type throws, and the catch below ends
                                // this pass. The full entry name, including any country suffix, is
                                // passed so GetPhoneText reads the same entry.
                                TextControl textControl = (TextControl)uiElement;
                                textControl.Inlines.Clear();
                                textControl.InlineList = GetPhoneText(uiElementObj, entryNode.Name, textFontRunResource, countryCodeForPhone, forProduct);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in LocalizeUIElement: " + ex.Message);
            }
        }

        /// <summary>
        /// Builds a list of Runs from an entry whose text may embed placeholders between percent
        /// signs. Each placeholder starting with "txt" is replaced by a date or by another entry,
        /// and is styled bold and sometimes colored. Run styles come from the status window's
        /// resources rather than from container.
        /// </summary>
        public static InlineCollection GetPhoneText(FrameworkElement container, string phoneTextKey, string fontResource, string countryCodeForPhone, GenericProductBase forProduct)
        {
            // The collection belongs to a new TextBlock only because InlineCollection cannot be
            // created directly. Callers move its runs into their own controls.
            Documents.InlineCollection inlineCollection = new TextBlock().Inlines;

            // get Phonetext xml value, check if it doesn't exist with {checkForCountryCode} then call GetText again and assign its value
            String xmlVal = GetLocalizedEntry(phoneTextKey);
            // Falls back to the country-specific key, e.g. "txtPhone" plus "_US" gives
            // "txtPhone_US". countryCodeForPhone already carries its underscore.
            if(xmlVal == string.Empty && countryCodeForPhone != null)
            {
                xmlVal = GetLocalizedEntry(phoneTextKey + countryCodeForPhone);
            }

            // forProduct and statusWindow are dereferenced without null checks for date
            // placeholders and styles. Callers that can produce these keys pass a product.
            Window statusWindow = AppInstance.StatusWindow;
            // "Call %txtPhone% now" splits into "Call ", "txtPhone" and " now", and the middle
            // part is resolved. Text with a single percent sign splits into exactly two parts and
            // is kept whole, so a literal "%" such as "20% off" is not broken up.
            string[] inText = xmlVal.Split('%');
            if(inText.Length == 2)
            {
                inText = new string[] { xmlVal };
            }

            foreach(string runtxt in inText)
            {
                Run run = new Documents.Run(runtxt) { Style = (Style)statusWindow.TryFindResource(fontResource) };
                if(runtxt.StartsWith("txt"))
                {
                    if(runtxt == "txtEOSDate")
                    {
                        // EOS and warranty-end dates use the current culture's short date format.
                        // A missing Warranty leaves the warranty date run empty.
                        run.Text = forProduct.EOSDate.ToShortDateString();
                    }
                    else if(runtxt == "txtWEDDate")
                    {
                        run.Text = forProduct.Warranty?.overallWarrantyEndDate.ToShortDateString();
                    }
                    else
                    {
                        // Nested entries try the country-suffixed key first, then the bare key,
                        // mirroring the lookup order in GetLocalizedEntry.
                        run.Text = GetLocalizedEntry(runtxt + countryCodeForPhone);
                        if(run.Text == string.Empty)
                            run.Text = GetLocalizedEntry(runtxt);
                    }

                    switch(runtxt)
                    {
                        case "txtPhoneOfferDiscountExpiry":
                            // A year of 1 is DateTime's default value and means no expiry date is
                            // known. The run then keeps the translated text from above.
                            if(forProduct.DiscountExpiryDate.Year != 1)
                            {
                                if(DebugLog.IsDebug)
                                    DebugLog.LogDebugMessage("GetPhoneText: " + forProduct.DiscountExpiryDate.ToString("MMM dd, yyyy"));

                                run.Text = forProduct.DiscountExpiryDate.ToString("MMM dd, yyyy");
                            }
                            break;
                        case "txtRebate_PC_Iw":
                        case "txtRebate_PRN_PW_US":
                        case "txtPromotionPC_Iw":
                        case "txtUSPromotionPrinter_Ow":
                        case "txtRebate_PRN_US_Comm_Iw":
                        case "txtRebate_PRN_US_Comm_Pw":
                        case "txtEOSDate":
                            run.Foreground = GetPPSOrange();
                            run.FontWeight = FontWeights.Bold;
                            break;

                        case "txtWEDDate":
                            // The warranty end date is blue while the product is in warranty or
                            // extended warranty. For any other state, or when there is no
                            // Warranty, it is orange.
                            if(forProduct.Warranty != null &&
                                (forProduct.Warranty.CurrentUIType == StatusType.InWarranty || forProduct.Warranty.CurrentUIType == StatusType.EWWarranty))
                                run.Foreground = GetPPSBlue();
                            else
                                run.Foreground = GetPPSOrange();
                            run.FontWeight = FontWeights.Bold;
                            break;

                        case "txtUSPromotionPC":
                        case "txtEMEAPromotionPC":
                        case "txtSpecialLoyaltyDiscount":
                        case "txtSpecialLoyaltyDiscount_FR":
                        case "txtSpecialLoyaltyDiscount_DE":
                        case "txtSpecialLoyaltyDiscount_CH":
                            run.Foreground = GetPPSOrange();
                            run.FontWeight = FontWeights.Bold;
                            break;

                        // Any other placeholder is bold and keeps the style's color.
                        default:
                            run.FontWeight = FontWeights.Bold;
                            break;
                    }
                }
                inlineCollection.Add(run);
            }
            return inlineCollection;
        }

        /// <summary>
        /// Only ReminderStatus shows a country name. For any other window type, or null, nothing
        /// changes.
        /// </summary>
        public static void UpdateCountryNameInUI(Window currentWindow)
        {
            if(currentWindow == null)
                return;

            //update the country name in status UI
            if(currentWindow is ReminderStatus)
            {
                ((ReminderStatus)currentWindow).additionalInfoPopup.txtCountryCode.Text = LangCountry.GetLocalizedCountryName(SystemInfo.CountryCode, SystemInfo.LanguageCode);
            }
        }

        /// <summary>
        /// Loads the document on first use, then always reselects the language node, so a changed
        /// system language or country takes effect on the next call. Returns false if loading fails
        /// or no node exists, including the en-US node.
        /// </summary>
        public static bool UpdateLocalizationSource()
        {
            if(Localization.LocalizationXmlDoc.DocumentElement == null && !Localization.Initialize())
                return false;

            return SetLangNodeForTrans();
        }

        /// <summary>
        /// Entry point for localizing a whole window. The window itself is done first, then, per
        /// window type, the child controls that hold their own named elements, then titles and
        /// computed values. Failures are logged, and the remaining steps are skipped.
        /// </summary>
        public static void LocalizeUI(Window currentWindow)
        {
            if(currentWindow == null)
                return;

            try
            {
                if(UpdateLocalizationSource())
                {
                    // Built with a leading underscore and upper case, e.g. "us" becomes "_US", to
                    // match the entry-name suffixes used in LocalizeUIElement and GetPhoneText.
                    string countryCodeForPhone = "_" + SystemInfo.CountryCode.ToUpper();

                    LocalizeUIElement(currentWindow, countryCodeForPhone);

                    if(currentWindow is ReminderStatus)
                    {
                        ReminderStatus remStatus = (ReminderStatus)currentWindow;
                        // RefreshUI runs after the window's own text is set and before the child
                        // controls are localized, so the child controls' translated text is
                        // applied last.
                        remStatus.RefreshUI(AppInstance.CurrentProduct);
                        LocalizeUIElement(remStatus.WarrantyWindowInstance, countryCodeForPhone);
                        // These two controls get the product because their entries can contain
                        // date and discount placeholders resolved in GetPhoneText.
                        LocalizeUIElement(remStatus.productWarranty, countryCodeForPhone, AppInstance.CurrentProduct);
                        LocalizeUIElement(remStatus.productImageUC);
                        LocalizeUIElement(remStatus.additionalInfoPopup);
                        LocalizeUIElement(remStatus.feedbackPopup);
                        LocalizeUIElement(remStatus.productOffer, countryCodeForPhone, AppInstance.CurrentProduct);
                        LocalizeDisclaimer(AppInstance.CurrentProduct);

                        remStatus.Title = GetLocalizedEntry("txtEOLTitle");
                        remStatus.WarrantyWindowInstance.Text = remStatus.Title;
                        ProcessAdditionalInfo(remStatus.txtAdditionalInfo, remStatus.additionalInfoPopup);
                    }
                    else if(currentWindow is Optin)
                    {
                        Optin optin = (Optin)currentWindow;
                        LocalizeUIElement(optin.WarrantyWindowInstance);
                        LocalizeUIElement(optin.productInfo);
                        LocalizeUIElement(optin.alwaysUseInfoPopup);
                        LocalizeUIElement(optin.dontSendInfoPopup);

                        // The colon is appended after localization has written the label's
                        // translated text.
                        optin.productInfo.txtCurrentLocation.Text += ":";
                        // These read LangNode directly. A missing entry throws, and the exception
                        // is logged by the catch below.
                        optin.Title = LangNode.SelectSingleNode("txtEOLTitle").InnerText;
                        optin.txtHeaderPrompt.Text = LangNode.SelectSingleNode("txtOptinTitle").InnerText;
                        optin.WarrantyWindowInstance.Text = optin.Title;

                        // Region is matched by prefix here, so any region name beginning with EMEA
                        // shows this text.
                        if(SystemInfo.Region.StartsWith("EMEA"))
                            optin.txtPDRN.Visibility = Visibility.Visible;
                        else
                            optin.txtPDRN.Visibility = Visibility.Collapsed;
                    }

                    UpdateCountryNameInUI(currentWindow);
                }
            }
            catch(Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in localizeUI: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets popup content and visibility that depend on region and warranty type rather than on
        /// a single entry. It reads AppInstance.CurrentProduct directly instead of taking a
        /// parameter.
        /// </summary>
        private static void ProcessAdditionalInfo(TextBlock txtAdditionalInfo, AdditionalInfoPopup additionalInfoPopup)
        {
            additionalInfoPopup.txtHPSAOptout.Visibility = Visibility.Visible;

            // Unlike the prefix checks elsewhere, only a Region of exactly "EMEA" shows the EMEA
            // additional info and legal guarantee items.
            if(SystemInfo.Region == "EMEA")
            {
                txtAdditionalInfo.Text = GetLocalizedEntry("txtAdditionalInfo_EMEA");
                additionalInfoPopup.txtAdditionalInfo.Text = txtAdditionalInfo.Text;
                additionalInfoPopup.txtLegalGuarrantyMoreInfo.Visibility = Visibility.Visible;
                additionalInfoPopup.txtLegalGuarranty.Visibility = Visibility.Visible;
            }
            else
            {
                additionalInfoPopup.txtLegalGuarrantyMoreInfo.Visibility = Visibility.Collapsed;
                additionalInfoPopup.txtLegalGuarranty.Visibility = Visibility.Collapsed;
            }

            // The expiry disclaimer is shown only when a Warranty exists and IsJapanCommercialPC
            // returns true.
            if(AppInstance.CurrentProduct.Warranty != null && AppInstance.CurrentProduct.Warranty.IsJapanCommercialPC())
            {
                additionalInfoPopup.txtExpiryDisclaimerHeader.Visibility = Visibility.Visible;
                additionalInfoPopup.txtExpiryDisclaimerDetails.Visibility = Visibility.Visible;
            }
            else
            {
                additionalInfoPopup.txtExpiryDisclaimerDetails.Visibility = Visibility.Collapsed;
                additionalInfoPopup.txtExpiryDisclaimerHeader.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Writes disclaimer text and product identity into AdditionalInfoData, where bindings pick
        /// it up. EMEA regions use their own keys. Other regions join the numbered disclaimer
        /// entries.
        /// </summary>
        public static void LocalizeDisclaimer(GenericProductBase product)
        {
            XmlNode dictKeyElem;
            string locTextDisclaimer = string.Empty;
            // Numbering for the non-EMEA loop starts at 2, because txtDisclaimer1 is stored
            // separately as the bold part.
            int i = 2;

            if(SystemInfo.Region.StartsWith("EMEA"))
            {
                dictKeyElem = LangNode.SelectSingleNode("txtDisclaimer1_EMEA");
                if(dictKeyElem != null)
                {
                    locTextDisclaimer = dictKeyElem.InnerText;
                }
                AdditionalInfoData.TxtDisclaimerBold = locTextDisclaimer;

                // Consumer PCs and printers in warranty or extended warranty get the IW texts.
                // Only consumer PCs get PW texts after warranty. Missing entries produce null
                // through the null-conditional operator, while the last branch clears the texts to
                // empty.
                if(product.Warranty?.CurrentUIType == StatusType.InWarranty && (product.IsConsumerPC || product.IsConsumerPrinter)
                    || product.Warranty?.CurrentUIType == StatusType.EWWarranty && (product.IsConsumerPC || product.IsConsumerPrinter))
                {
                    AdditionalInfoData.TxtDisclaimerEMEAHeader = LangNode.SelectSingleNode("txtEMEAIWDisclaimerHeader")?.InnerText;
                    AdditionalInfoData.TxtDisclaimerEMEAContent = LangNode.SelectSingleNode("txtEMEAIWDisclaimerContent")?.InnerText;
                    AdditionalInfoData.EMEAConCarePackTerm = LangNode.SelectSingleNode("txtEMEAIWConCarePackTerm")?.InnerText;
                }
                else if(product.Warranty?.CurrentUIType == StatusType.PostWarranty && product.IsConsumerPC)
                {
                    AdditionalInfoData.TxtDisclaimerEMEAHeader = LangNode.SelectSingleNode("txtEMEAPWDisclaimerHeader")?.InnerText;
                    AdditionalInfoData.TxtDisclaimerEMEAContent = LangNode.SelectSingleNode("txtEMEAPWDisclaimerContent")?.InnerText;
                    AdditionalInfoData.EMEAConCarePackTerm = LangNode.SelectSingleNode("txtEMEAPWConCarePackTerm")?.InnerText;
                }
                else
                {
                    AdditionalInfoData.TxtDisclaimerEMEAHeader = string.Empty;
                    AdditionalInfoData.TxtDisclaimerEMEAContent = string.Empty;
                    AdditionalInfoData.EMEAConCarePackTerm = string.Empty;
                }
            }
            else
            {
                // Outside EMEA, txtDisclaimer1 is required, because a missing node throws here.
                AdditionalInfoData.TxtDisclaimerBold = LangNode.SelectSingleNode("txtDisclaimer1").InnerText;

                // Appends txtDisclaimer2, txtDisclaimer3 and so on, separated by spaces, and stops
                // at the first missing number. For example, with 2 and 3 present and 4 missing,
                // the result is "text2 text3", and a later txtDisclaimer5 is ignored.
                do
                {
                    String disclaimerKey = "txtDisclaimer" + i.ToString();
                    dictKeyElem = LangNode.SelectSingleNode(disclaimerKey);
                    if(dictKeyElem != null)
                    {
                        if(locTextDisclaimer != string.Empty)
                            locTextDisclaimer += " ";

                        locTextDisclaimer += dictKeyElem.InnerText;
                    }

                    i++;

                } while(dictKeyElem != null);

                AdditionalInfoData.TxtDisclaimer = locTextDisclaimer;
            }

            // Names of three characters or fewer leave the previous ProductName in place.
            if(product.ProductName.Length > 3)
                AdditionalInfoData.ProductName = product.ProductName;

            // With no product number, the caption switches to the product-name caption and the
            // name is shown in the number slot.
            if(product.ProductNumber == string.Empty)
            {
                AdditionalInfoData.ProductNumberCaption = GetLocalizedEntry("txtProductNameCaption");
                AdditionalInfoData.ProductNumber = product.ProductName;
            }
            else
            {
                AdditionalInfoData.ProductNumberCaption = GetLocalizedEntry("txtProductNumberCaption");
                AdditionalInfoData.ProductNumber = product.ProductNumber;
            }

            AdditionalInfoData.SerialNumber = product.SerialNumberForWarranty;

            return;
        }

        /// <summary>
        /// Reads one entry's text, loading the document on first use. It returns an empty string
        /// when nothing is found or anything throws, so callers test for string.Empty rather than
        /// null.
        /// </summary>
        public static string GetLocalizedEntry(string id, string localeCode = "", string countryCode = "")
        {
            try
            {
                if(Localization.LocalizationXmlDoc.DocumentElement == null && !Localization.Initialize())
                    return string.Empty;

                // Defaults to the code set by Initialize or SetLangNodeForTrans, which after the
                // fallback is "en-US".
                if(string.IsNullOrEmpty(localeCode))
                    localeCode = Localization.LangCountryForTranslationXml;

                // For example, id "txtTitle" with localeCode "fr-FR" and countryCode "CA" tries
                // "fr-FR/txtTitle_CA" relative to the root. Without a country code it tries
                // "fr-FR/txtTitle".
                XmlNode xn = LocalizationXmlDoc.DocumentElement.SelectSingleNode(localeCode + "/" + id + (countryCode == string.Empty ? string.Empty : ("_" + countryCode)));
                if(xn == null) // if there is no text available for current country, fall back to the entry without country suffix
                    xn = LocalizationXmlDoc.DocumentElement.SelectSingleNode(localeCode + "/" + id);

                if(xn == null)
                    return string.Empty;
                else
                    return xn.InnerText;
            }
            catch(Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in getLocalizedEntry for localeCode=" + localeCode + ", id=" + id + ": " + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Maps a reminder choice to the key of its translated label. Two options share
        /// txtRemindCloserToED, and any unlisted option returns an empty key.
        /// </summary>
        public static string GetTranslationKeyForUserChoice(WarrantyInfo.UserOptions userChoice)
        {
            string translKey = string.Empty;
            switch(userChoice)
            {
                case WarrantyInfo.UserOptions.RemindMeIn10:
                    translKey = "txtRemind10"; break;

                case WarrantyInfo.UserOptions.RemindMeCloserToED:
                    translKey = "txtRemindCloserToED"; break;

                case WarrantyInfo.UserOptions.RemindMe105BeforeED:
                    translKey = "txtRemindCloserToED"; break;

                case WarrantyInfo.UserOptions.RemindMeAfterED:
                    translKey = "txtRemindAtED"; break;

                case WarrantyInfo.UserOptions.NoThanksDontRemindMe:
                    translKey = "txtNoThanksNotInterested"; break;

                case WarrantyInfo.UserOptions.RemindMeIn30:
                    translKey = "txtRemind30";
                    break;

                case WarrantyInfo.UserOptions.INoLongerUseThisPrinter:
                    translKey = "txtIDontUsePrinter";
                    break;
            }

            return translKey;
        }

        /// <summary>
        /// Created on first read and reused afterwards, so every caller reads and writes the same
        /// view model, which keeps values across windows and calls.
        /// </summary>
        public static AdditionalInfoVM AdditionalInfoData
        {
            get
            {
                if(_additionalInfo == null)
                {
                    _additionalInfo = new AdditionalInfoVM();
                }

                return _additionalInfo;
            }
        }
    }
}
