using SolidWorks.Interop.sldworks;
using Serilog;
using SolidWorks.Interop.swconst;
using System;
using Xarial.XCad.Documents;
using Xarial.XCad.Documents.Enums;
using Xarial.XCad.Base;
using Xarial.XCad.Enums;
using Xarial.XCad.SolidWorks;
using Xarial.XCad.Utils.Reflection;
using Xarial.XCad.SolidWorks.Utils;

namespace GalroLio.Sw.Utils
{
    public static class CustomPropertyManagerExtension
    {
        public static string GetValue(this ICustomPropertyManager customPropertyManager, string prpName)
        {
            if (customPropertyManager.Get4(prpName, false, out var resolvedValue, out var value))
            {
                return value;
            }

            return String.Empty;
        }
    }
}
