#region using
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using IXVEVO.SupportFramework.Common.Utilities;
#endregion

namespace SydaRo.Models
{
    /// <summary>
    /// Config file parser used to parse the requirement and get matched result
    /// </summary>
    internal class ConfigParser
    {
        /// <summary>
        /// These static fields are shared by every instance, so the embedded XML is parsed once per
        /// process.
        /// </summary>
        static XmlDocument xmlDoc = null;
        static bool xmlLoaded = false;

        /// <summary>
        /// Reading SystemInfo.CountryCode here runs the SystemInfo static constructor, which in
        /// turn sets CountryCode on this class.
        /// </summary>
        internal static string _countryCode = SystemInfo.CountryCode;

        /// <summary>
        /// Country code we are going to check
        /// </summary>
        internal static string CountryCode
        {
            get => _countryCode;
            set
            {
                // A change of country clears ProductConfig's cached answers so they are recomputed
                // for the new country.
                if (_countryCode != value)
                {
                    _countryCode = value;
                    ProductConfig.ClearCache();
                }
            }
        }

        internal static string _productLineCode;

        /// <summary>
        /// Productlinecode we are going to check
        /// </summary>
        internal static string ProductLineCode
        {
            get => _productLineCode;
            set
            {
                if (_productLineCode != value)
                    _productLineCode = value;
            }
        }

        static string allValidCountry = "";

        /// <summary>
        /// The list of valid countries we need to cache in memory, shared like the document it is
        /// read from
        /// </summary>
        internal string AllValidCountry { get => allValidCountry; set => allValidCountry = value; }

        /// <summary>
        /// Constructor
        /// Loads the embedded config file once
        /// </summary>
        public ConfigParser()
        {
            // The flag is set even when loading fails, so no later instance retries.
            if (!xmlLoaded)
            {
                LoadConfig();
                xmlLoaded = true;
            }
        }

        /// <summary>
        /// Perform the config file parsing
        /// Loop each item, if the item is required by current product line, then check if need to do the depend check
        /// if depend matched, then if requirement matched, return true
        /// </summary>
        /// <param name="name">Item name to be checked</param>
        /// <param name="pl">Product line indicated</param>
        /// <returns>Bool to indicate if needed</returns>
        internal bool IsItemValid(string name, string pl = "")
        {
            try
            {
                // The name is placed directly into XPath, so a name containing an apostrophe makes
                // the query throw, and the method returns false.
                XmlNode node = xmlDoc.DocumentElement.SelectSingleNode($"Item[Name='{name}']");
                XmlNode depAndNode = node.SelectSingleNode("DependsAnd");
                XmlNode depOrNode = node.SelectSingleNode("DependsOr");

                if (!string.IsNullOrEmpty(pl))
                {
                    // Passing a product line changes the shared static value, which then applies
                    // to every later check.
                    ProductLineCode = pl;
                }

                bool isValid = false;
                if (depAndNode != null)
                {
                    // In every branch the item node itself is walked; only the combining mode
                    // differs.
                    isValid = IsDependMatch(node, true);
                }
                else if (depOrNode != null)
                {
                    isValid = IsDependMatch(node, false);
                }
                else
                {
                    isValid = IsDependMatch(node, false); // if no depend node, or depend or
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"IsItemValid: {name} {isValid}", DebugLog.IndentType.None);
                }
                return isValid;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(ex.ToString(), DebugLog.IndentType.None);
                }
                return false;
            }
        }

        /// <summary>
        /// Load the config file into memory
        /// </summary>
        /// <returns>True or false</returns>
        public bool LoadConfig()
        {
            // Returns true on every path, including failure, so the result does not tell whether
            // loading worked.
            try
            {
                xmlDoc = new XmlDocument();
                Assembly asm = Assembly.GetExecutingAssembly();
                using (Stream configStream = asm.GetManifestResourceStream("SydaRo.Resources.ProductConfig.xml"))
                {
                    xmlDoc.Load(configStream);
                }

                XmlNodeList nodeList = xmlDoc.DocumentElement.SelectNodes("Item");
                if (nodeList == null)
                {
                    return true;
                }
                foreach (XmlNode node in nodeList)
                {
                    // Throws if an Item has no Name child; the catch then stops the scan.
                    if (node.SelectSingleNode("Name").InnerText == "ValidCountry")
                    {
                        AllValidCountry = node.SelectSingleNode("List").InnerText;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(ex.ToString(), DebugLog.IndentType.None);
                }
                return true;
            }
        }

        /// <summary>
        /// To check the depend item is match for the item which need to be checked
        /// Loop from the first child node and recursive to the end
        /// This function will call IsCheckMatch() function to do real candidate check
        /// </summary>
        /// <param name="node">the node to be check</param>
        /// <param name="isAnd">the depend relationship, only works for the first child node, 
        /// and then following below node is depend on (AndIsCheckMatch) logic</param>
        /// <returns>if matched or not</returns>
        private bool IsDependMatch(XmlNode node, bool isAnd)
        {
            if (node == null)
                return true;

            bool result = isAnd;
            foreach (XmlNode childNode in node.ChildNodes)
            {
                switch (childNode.Name)
                {
                    case "Check":
                        result = IsCheckMatch(childNode);
                        break;
                    case "DependsAnd":
                        result = IsDependMatch(childNode, true);
                        break;
                    case "DependsOr":
                        result = IsDependMatch(childNode, false);
                        break;
                    default:
                        break;
                }
                if (isAnd && !result)
                    return false;
                if (!isAnd && result)
                    return true;
            }
            return result;
        }

        /// <summary>
        /// Do the detail check for the value to be checked
        /// </summary>
        /// <param name="node">XmlNode contains the "check" info and will call this function to do the detail check</param>
        /// <returns>The match result</returns>
        private bool IsCheckMatch(XmlNode node)
        {
            if (node == null)
                return true;
            string source = string.Empty;

            // Throws a NullReferenceException if any of the four attributes is missing, and the
            // caller turns that into false.
            string checkType = node.Attributes.GetNamedItem("Type").Value.ToString();
            string checkSource = node.Attributes.GetNamedItem("Source").Value.ToString();
            string checkValue = node.Attributes.GetNamedItem("Value").Value.ToString();
            string checkOperator = node.Attributes.GetNamedItem("Operator").Value.ToString();

            switch (checkSource)
            {
                case "CountryCode":
                    source = CountryCode;
                    break;
                case "ProductLineCode":
                    source = ProductLineCode;
                    break;
                default:
                    break;
            }
            switch (checkType)
            {
                case "List":
                    // The value is a comma-separated list, and the source must be one of its entries.
                    if ("In" == checkOperator)
                        return Array.IndexOf(checkValue.Split(','), source) >= 0;
                    else
                        return false;
                default:
                    break;
            }

            return false;
        }
    }
}
