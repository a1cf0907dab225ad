/*
 * Adds GetValue to ICustomPropertyManager.
 */
using SolidWorks.Interop.sldworks;
using Serilog;
using SolidWorks.Interop.swconst;
using System;
using Xarial.XCad.Documents;
using Xarial.XCad.Base;
using Xarial.XCad.SolidWorks;

namespace GalroLio.Sw.Utils
{
    public static class CustomPropertyManagerExtension
    {
        public static string GetValue(this ICustomPropertyManager customPropertyManager, string prpName)
        {
            // Returns Get4's resolved value when it reports success. Otherwise it returns an empty
            // string, never null.
            if (customPropertyManager.Get4(prpName, false, out var value, out var resolvedValue))
            {
                return resolvedValue;
            }

            return String.Empty;
        }
    }
}
