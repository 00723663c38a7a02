namespace SydaRo.Models
{
    public static class StringDef
    {
        /// <summary>Stored as "LastDialog", in the same value space as CampaignType.</summary>
        public enum PopupCategory
        {
            OptIn = 8
        }

        /// <summary>
        /// Tracking codes posted to metrics. Codes 1 to 16 are the shown states
        /// (StatusType + 1) and 44 is the update-country click, so none of these uses them.
        /// StateIW_Day2AfterBOD is followed by one code for each of the 12 warranty sub-statuses,
        /// and ClickReminderDropdownUserOptions by one for each user option (1 to 9).
        /// </summary>
        public enum DiagnosticCode
        {
            ShowOptIn = 20,
            ClickClose = 21,
            ClickReminderXRemindLater = 22,
            ClickReminderclose = 23,
            ClickReminderXNoThanksDontRemindMe = 24,
            ClickWarrantyUpgradeExtendOrPcRNR = 25,
            VideoPlayBack = 26,
            StateOOW = 27,
            StateOOWSO = 28,
            StateIW_Day2AfterBOD = 30,
            ClickReminderDropdownUserOptions = 50
        }
    }
}
