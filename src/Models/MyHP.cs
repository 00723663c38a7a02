/*
 * Returns the source label "myHP" when the shared IsMyHP flag is set, otherwise "HPSA".
 */
namespace SydaRo.Models
{
    public static class MyHP
    {
        public static bool IsMyHP;

        public static string Source
        {
            get
            {
                return IsMyHP ? "myHP" : "HPSA";
            }
        }
    }
}
