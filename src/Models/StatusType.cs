namespace SydaRo.Models
{
    /// <summary>
    /// The state the status window shows. The order carries meaning: every wait or error state
    /// is below WarrantyInfoReceived, InWarranty is the only page state below 6, and the
    /// states above ReminderDialog01 are the later campaigns (second care pack, out of warranty)
    /// and extended warranty. The values are posted to metrics, never persisted.
    /// </summary>
    public enum StatusType
    {
        None = 0,
        WaitLoading = 1,
        WaitInternet = 2,
        /// <summary>The waiting-for-internet view; the same state as WaitInternet.</summary>
        NotDefined = WaitInternet,
        ErrorMessage = 3,
        WarrantyInfoReceived = 4,
        InWarranty = 5,
        InWarrantyStatusOnly = 6,
        PostWarranty = 7,
        PostWarrantyStatusOnly = 8,
        ReminderDialog01 = 9,
        SecondCP = 10,
        SecondCPStatusOnly = 11,
        OutOfWarranty = 12,
        OOWStatusOnly = 13,
        EWWarranty = 14,
        EWWarrantyStatusOnly = 15
    }
}
