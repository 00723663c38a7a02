#region Using namespaces...

using IXVEVO.SupportFramework.Common.Security;
using IXVEVO.SupportFramework.Common.Utilities;
using SydaRo.Utils;
using SydaRo.ViewModel;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls.Primitives;

#endregion

namespace SydaRo.Views
{
    /// <summary>
    /// Interaction logic for FeedbackPopup.xaml
    /// </summary>
    public partial class FeedbackPopup : Popup
    {
        private FeedbackVM feedbackData;

        /// <summary>
        /// Feedback form of the status window, shown while ReminderStatusVM.ShowFeedback is true.
        /// </summary>
        public FeedbackPopup()
        {
            InitializeComponent();
            feedbackData = new FeedbackVM();
            DataContext = feedbackData;
        }

        /// <summary>
        /// Sends the answers by opening the redirector page with the feedback query appended.
        /// </summary>
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            IsOpen = false;
            try
            {
                string feedbackURL = Common.RedirectorURL + feedbackData.BuildQueryString();
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Launching url: " + feedbackURL);
                }
                if (FieldValidator.IsValidURLWithQuery(feedbackURL))
                {
                    Process.Start(feedbackURL);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Error sending feedback: " + ex.Message);
                }
            }
        }
    }
}
