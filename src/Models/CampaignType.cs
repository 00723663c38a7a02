namespace SydaRo.Models
{
    /// <summary>
    /// Stored in the registry: the first five as a product's "LastCampaign", compared with the
    /// popup kind of the current state (1 in and extended warranty, 2 post warranty, 3 second
    /// care pack, 4 out of warranty); the last three as "LastDialog", where 0 means none.
    /// </summary>
    public enum CampaignType
    {
        BASE = 1,
        EXTEND = 1,
        AFTERBASE = 2,
        AFTERCARE = 3,
        AFTERWARR = 4,
        POPUP = 5,
        STATUSONLY = 6,
        POSTMAYDAY = 7
    }
}
