/*
 * Carries one identified device from the device-list service. ProductQuery.GetProductIDLookup
 * fills it: it puts the same image link in both image fields, derives SoftwareLink from
 * SupportLink, converts the OID strings to ints and defaults ProductType to "1".
 */
using IXVEVO.SupportFramework.Common.Utilities;
namespace SydaRo.Models
{
    public class ProductIDServiceResult
    {
        public string LgImgUri;
        public string SmImgUri;
        public string FaqLink;
        public string ManualLink;
        public string SupportLink;
        public string SoftwareLink;
        public int SupportSubcategoryOid;
        public int ProductNumberOid;
        public string ProductLineCode;
        public string Audience;
        public int IdMethod;
        public string ProductNumber;
        public int ProductNameOid;
        public int ProductSeriesOid;
        public string ProductBigSeriesOid;
        public string ProductName;
        public string SerialNumber;
        public string Pid;
        public int DetectMethod;
        public string ProductAudience;
        public string ProductType;
    }
}
