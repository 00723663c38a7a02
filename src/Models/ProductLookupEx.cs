/*
 * Shape of the JSON reply read by GetCrestProductLookupExForProduct: the ProductLookup fields plus
 * three dates and a base warranty period in years.
 */
using System;

namespace SydaRo.Models
{
    public class ProductLookupEx
    {
        public string Status = "OK";
        public string ProductNumber;
        public int HwFamilyCode;
        public string ProductLineCode;
        public DateTime LiveDate;
        public DateTime ObsoleteDate;
        public DateTime EOSDate;
        public int BaseWarrantyPeriod = 1; // Base Warranty Period (in year)        
    }
}
