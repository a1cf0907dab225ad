/*
 * Collects project property values from a SolidWorks document and the application settings into
 * one dictionary. Only assembly documents contribute custom properties, read from the
 * document-level set for each name in ProductCustomerManager.Properties; other document types
 * contribute none. Person entries from the settings are written afterwards through the indexer, so
 * they overwrite any property with the same key.
 */
using GalroLio.CADUtils;
using GalroLio.Controls;
using GalroLio.Controls.Models;
using GalroLio.Controls.ViewModels;
using GalroLio.Sw.Utils;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Collections.Generic;
using Xarial.XCad.Documents;
using Xarial.XCad.SolidWorks;

namespace GalroLio.Sw.Utils
{
    /// <summary>
    /// SolidWorks文件数据读取
    /// </summary>
    static class AssemblyCusPropertiesReadUtils
    {
        /// <summary>
        /// 读取机种信息
        /// </summary>
        /// <param name="doc">SolidWorks全局变量中的模型文档</param>
        /// <remarks>
        ///     （1）装配体文件读取特殊属性
        ///     （2）补充读取软件中设置的人员信息；
        ///     （3）如有重复取后者
        /// </remarks>
        public static Dictionary<string, string> GetProjectCustomProperties(this IModelDoc2 doc)
        {
            var type = doc.GetTypeEx();
            var settings= GalroLioIoc.Default.GetService<SettingsViewModel>();
            var ret = new Dictionary<string, string>();

            if (type == swDocumentTypes_e.swDocASSEMBLY)//读取特殊属性
            {
                // The empty configuration name selects the document-level custom properties, not a
                // configuration-specific set.
                CustomPropertyManager mgr = doc.Extension.CustomPropertyManager[""];
                foreach (var kv in ProductCustomerManager.Properties)
                {
                    var val = mgr.Get(kv.Item1);
                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        // A delivery date that parses is rewritten in the current culture's short
                        // date format ("d"); a value that does not parse is kept as read.
                        if (kv.Item1 == "交货日期" && DateTime.TryParse(val, out var dt)) val = dt.ToString("d");

                        ret[kv.Item1] = val;
                    }
                }
            }
            if (settings?.PersonInfos != null)//补充人员信息
            {
                foreach (var person in settings.PersonInfos)
                {
                    // Entries with a blank type or an empty value are skipped, so they never
                    // replace an assembly property.
                    if (!string.IsNullOrWhiteSpace(person.Type) && !string.IsNullOrEmpty(person.Value))
                        ret[person.Type] = person.Value;
                }
            }
            return ret;
        }
    }
}
