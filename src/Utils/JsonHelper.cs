/*
 * Wraps JavaScriptSerializer for converting between objects and JSON text, and logs failures only
 * when debug logging is on. Null input and exceptions give an empty result (an empty string or
 * null) instead of throwing.
 */
using System;
using System.Web.Script.Serialization;
using IXVEVO.SupportFramework.Common.Utilities;

namespace SydaRo.Utils
{
    public static class JsonHelper
    {
        public static string Serialize<T>(T t)
        {
            try
            {
                // For a value-type T this test is never true, so structs always go to the
                // serializer.
                if (t == null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Input object is null in Serialize", DebugLog.IndentType.None);
                    }
                    return string.Empty;
                }
                // A new serializer is built on each call, so no state is kept between calls.
                return new JavaScriptSerializer().Serialize(t);
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Serialize: " + exp.Message, DebugLog.IndentType.None);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// The class constraint lets null be returned both for empty input and for failures.
        /// Callers cannot tell these two cases apart.
        /// </summary>
        public static T Deserialize<T>(string input) where T : class
        {
            if (string.IsNullOrEmpty(input))
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Input string is empty in Deserialize", DebugLog.IndentType.None);
                }

                return null;
            }
            try
            {
                // The target type needs a parameterless constructor for JavaScriptSerializer to
                // create it.
                return new JavaScriptSerializer().Deserialize<T>(input);
            }
            catch (Exception exp)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in Deserialize: " + exp.Message, DebugLog.IndentType.None);
                }

                return null;
            }
        }
    }
}
