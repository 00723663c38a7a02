using System;

namespace SydaRo.Models
{
    /// <summary>
    /// One care-pack offer as the care-pack service returns it (an array, of which the first is
    /// used). DataContractJsonSerializer fills the fields and skips initializers.
    /// </summary>
    public class CarepackDetails
    {
        public string CarepackLink;
        public int CoverageYears;
        public string DiscountTags;
        public DateTime DiscountExpiry;
        public bool Enabled;
        public DateTime PostponeTill;
        public int CategoryIndex;
        public int Throttle;
        public int ThrottlePeriod;
        public string OfferTitle;
        public string CTAText;
        public bool Video;

        public override string ToString()
        {
            return "CarepackLink=" + CarepackLink + "; CoverageYears=" + CoverageYears + "; DiscountTags=" + DiscountTags +
                "; DiscountExpiry=" + DiscountExpiry + "; Enabled=" + Enabled + "; PostponeTill=" + PostponeTill +
                "; CategoryIndex=" + CategoryIndex + "; Throttle=" + Throttle + "; ThrottlePeriod=" + ThrottlePeriod +
                "; OfferTitle=" + OfferTitle + "; CTAText=" + CTAText + "; Video=" + Video;
        }
    }
}
