/*
 * View model for a yes/no feedback form with free-text comments. Choosing either option turns on
 * IsSubmitEnabled. BuildQueryString then turns the choice, the comments and details of the current
 * product into URL query parameters.
 */
using SydaRo.Utils;
using SydaRo.Models;
using System.Web;
using Microsoft.Win32;
using SydaRo;
using System.Net;

namespace SydaRo.ViewModel
{
    public class FeedbackVM : BindableBase
    {
        #region Properties

        private bool _SelectYes;
        public bool SelectYes
        {
            get { return _SelectYes; }
            set
            {
                // This runs on any assignment, including false, so clearing a choice still leaves
                // submit enabled.
                IsSubmitEnabled = true;
                SetProperty(ref _SelectYes, value);
            }
        }

        private bool _SelectNo;
        public bool SelectNo
        {
            get { return _SelectNo; }
            set
            {
                IsSubmitEnabled = true;
                SetProperty(ref _SelectNo, value);
            }
        }

        private bool _IsSubmitEnabled;
        public bool IsSubmitEnabled
        {
            get { return _IsSubmitEnabled; }
            set
            {
                SetProperty(ref _IsSubmitEnabled, value);
            }
        }

        private string _UserComments;
        public string UserComments
        {
            get { return _UserComments; }
            set
            {
                SetProperty(ref _UserComments, value);
            }
        }

        public string SendFeedback
        {
            get
            {
                return Utils.Localization.GetLocalizedEntry("txtSendFeedback");
            }
        }

        #endregion

        public string BuildQueryString()
        {
            // Any state other than SelectYes gives "2", including when neither option was chosen.
            var main = SelectYes ? "1" : "2";
            var sub = string.Empty;

            var warrantyCheckType = 0;
            // GetContextInfo fills warrantyCheckType through its out parameter, and that value
            // becomes the subcontext parameter.
            Common.AppInstance.GetContextInfo(Common.AppInstance.CurrentProduct, out warrantyCheckType);

            // The string begins with "&" and has no "?", so it must be appended to a URL that
            // already has a query. Only Comments is URL-encoded: "a b" becomes "a+b". Product
            // values go in as they are. LP and SubR are always empty.
            string feedbackQueryString = "&LP=" +
                                         "&Hpsa=" + Common.HPSAVersion +
                                         "&Pn=" + Common.AppInstance.CurrentProduct.ProductNumber +
                                         "&Pl=" + Common.AppInstance.CurrentProduct.ProductLineCode +
                                         "&MainR=" + main +
                                         "&SubR=" + sub +
                                         "&Context=HPWC" +
                                         "&subcontext=" + warrantyCheckType +
                                         "&Comments=" + WebUtility.UrlEncode(UserComments);

            return feedbackQueryString;
        }
    }
}
