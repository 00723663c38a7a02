/*
 * Shape of the JSON reply read by GetCrestProductLookupForProduct.
 */
namespace SydaRo.Models
{
    public class ProductLookup
    {        
        public string Status = "OK";
        public string ProductNumber;
        public int HwFamilyCode;
        public string ProductLineCode;
    }
}
