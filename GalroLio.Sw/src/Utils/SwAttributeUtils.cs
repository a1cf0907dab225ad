/*
 * Stores one JSON string per named attribute in a SOLIDWORKS document, under a single string
 * parameter called Data, and reads it back as a typed object. AppendAttribute reuses the
 * document's attribute if it has one. Otherwise it defines and registers the attribute type once
 * per session, caches it, and creates an instance on the document. ReadAttribute and Exist locate
 * the attribute by scanning the top-level features.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace GalroLio.Sw.Utils
{
    /// <summary>文档属性(Attribute)中保存的平台数据（JSON）</summary>
    public static class SwAttributeUtils
    {
        private const string DefaultName = "电气柜智能研发设计平台";
        private const string ParameterName = "Data";
        /// <summary>
        /// Static, so the cache lasts for the session and is shared by all documents.
        /// </summary>
        private static readonly Dictionary<string, IAttributeDef> _definitions = new Dictionary<string, IAttributeDef>();   // 同名定义每次会话只能注册一次

        public static bool Exist(this IModelDoc2 doc, string name = DefaultName) => FindAttribute(doc, name) != null;

        public static T ReadAttribute<T>(this IModelDoc2 doc, string name = DefaultName)
        {
            var json = (FindAttribute(doc, name)?.GetParameter(ParameterName) as IParameter)?.GetStringValue();
            // A missing attribute, a missing parameter or empty text all give default(T); invalid
            // JSON throws.
            return string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json);
        }

        public static void AppendAttribute(this IModelDoc2 doc, ISldWorks app, string name, string json)
        {
            var attribute = FindAttribute(doc, name);
            if (attribute == null)
            {
                if (!_definitions.TryGetValue(name, out var def))
                {
                    def = (IAttributeDef)app.DefineAttribute(name);
                    def.AddParameter(ParameterName, (int)swParamType_e.swParamTypeString, 0, 0);
                    def.Register();
                    _definitions[name] = def;
                }
                // The new instance is named after the definition and applies to all
                // configurations.
                attribute = (IAttribute)def.CreateInstance5(doc, null, name, 0, (int)swInConfigurationOpts_e.swAllConfiguration);
            }
            ((IParameter)attribute.GetParameter(ParameterName)).SetStringValue2(json, (int)swInConfigurationOpts_e.swAllConfiguration, "");
        }

        /// <summary>
        /// Returns the first top-level Attribute feature whose name matches exactly, or null when
        /// there is none.
        /// </summary>
        private static IAttribute FindAttribute(IModelDoc2 doc, string name)
            => doc.GetTopFeatures().Where(f => f.GetTypeName2() == "Attribute").Select(f => f.GetSpecificFeature2() as IAttribute).FirstOrDefault(a => a?.GetName() == name);
    }
}
