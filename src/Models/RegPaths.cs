using SydaRo.Utils;

namespace SydaRo.Models
{
    /// <summary>
    /// This class contains all of the registry paths.  Do not declare any registry paths in any other class!!
    /// </summary>
    internal static class RegPaths
    {
        /// <summary>
        /// Fixed paths that do not depend on the installed HPSA version.
        /// </summary>
        internal static readonly string Local_TCS = @"SOFTWARE\MellaDor\TCS";
        internal static readonly string Local_CPSS7 = @"Software\MellaDor\CPSS";

        /// <summary>
        /// Version 9 and later use the IXVEVO hive, and older versions use MellaDor.
        /// </summary>
        internal static string Local_TestKey { get { return (Common.IsHPSA9OrHigher ? @"Software\IXVEVO\HPSATest" : @"Software\MellaDor\HPSATest"); } }

        internal static string Local_HPActiveSupport
        {
            get
            {
                // The older path ends with a backslash, so Local_HPSF and Local_Warranty end up
                // with a doubled separator on that branch.
                return Common.IsHPSA9OrHigher ? @"Software\IXVEVO\HPActiveSupport" : @"Software\MellaDor\HPActiveSupport\";
            }
        }

        internal static string Local_WarrantyChecker
        {
            get
            {
                return Common.IsHPSA9OrHigher ? @"Software\IXVEVO\HPActiveSupport\Resources\SydaRo\" : @"Software\MellaDor\HPActiveSupport\Resources\SydaRo\";
            }
        }

        internal static string Local_HPSF
        {
            get
            {
                return Local_HPActiveSupport + @"\HPSF";
            }
        }

        internal static string Local_Warranty
        {
            get
            {
                return Local_HPActiveSupport + @"\HPSF\Warranty";
            }
        }
    }
}
