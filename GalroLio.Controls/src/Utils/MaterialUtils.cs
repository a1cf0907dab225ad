/*
 * Keeps a per-user XML material library under the roaming application data folder and ensures it
 * holds a material with a given name. ApplyMaterial seeds the file from the Assets folder beside
 * the assembly when it is absent. If no material element has that name, it clones the first one,
 * renames the copy and saves the file.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;
using System.Xml.XPath;

namespace GalroLio.Controls.Utils
{
    public static class MaterialUtils
    {
        /// <summary>
        /// Resolved from the current user's roaming ApplicationData folder on every read.
        /// </summary>
        public static string FileLocation
        {
            get => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "GalroLio",
            @"俊鹏六贵电气材质库.sldmat");
        }

        /// <summary>
        /// 应用材质
        /// 
        /// </summary>
        /// <param name="materialName">模板名称</param>
        /// <returns>材质写入AutoPV的名称,删除画框使用对应名称</returns>
        /// <exception cref="Exception"></exception>
        public static string ApplyMaterial(string materialName)
        {
            try
            {
                //判断文件是否存在  不存在则从资源中复制一份
                if (!File.Exists(FileLocation))
                {
                    // CodeBase is the assembly's location as a URI; LocalPath turns it into a file
                    // path whose folder holds Assets.
                    var location = Path.Combine(Path.GetDirectoryName(new Uri(typeof(MaterialUtils).Assembly.CodeBase).LocalPath)!,"Assets","俊鹏六贵电气材质库.sldmat");
                    if (!File.Exists(location))
                    {
                        throw new FileNotFoundException("缺少材料文件：" + location);
                    }

                    if (!Directory.Exists(Path.GetDirectoryName(FileLocation)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(FileLocation)!);
                    }

                    // Copying happens only when the library is missing, so materials this method
                    // added earlier are kept.
                    File.Copy(location, FileLocation, true);
                }

                XmlDocument document = new XmlDocument();
                document.Load(FileLocation);

                // An existing name returns without writing, so repeated calls add at most one copy
                // per name.
                if (FindNode(document, materialName) is not null)
                {
                    return materialName;
                }

                //获取第一个Node复制修改后并添加
                var oriMaterialNode = FirstMaterialNode(document.DocumentElement!);
                // XmlNode.Clone copies the whole subtree, so the new material gets every child
                // setting of the first one. It is appended as the last child of the same parent.
                var cloneNode = oriMaterialNode.Clone();
                cloneNode.Attributes!["name"]!.Value = materialName;
                oriMaterialNode.ParentNode!.AppendChild(cloneNode);

                document.Save(FileLocation);
                return materialName;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the original as the inner exception.
                throw new Exception("创建新材质错误！" + ex.Message, ex);
            }
        }

        public static XmlNode FindNode(XmlDocument document, string name)
        {
            return TraverseNodes(document.DocumentElement!, name)!;
        }

        /// <summary>
        /// Depth-first search in document order that never descends into material elements; each
        /// material it meets must have a name attribute. FindNode returns null when nothing
        /// matches.
        /// </summary>
        private static XmlNode? TraverseNodes(XmlNode node, string name)
        {
            foreach (XmlNode childNode in node.ChildNodes)
            {
                // 检查当前子节点是否为 "material"
                if (childNode.Name == "material" && childNode.Attributes!["name"]!.Value == name)
                {
                    return childNode;
                }
                else if (childNode.Name != "material")
                {
                    //遍历子节点
                    var findNode = TraverseNodes(childNode, name);
                    if (findNode != null)
                    {
                        return findNode;
                    }
                }
            }

            return null; // 如果没有找到匹配的节点，则返回null
        }

        private static XmlNode? FirstMaterialNode(XmlNode node)
        {
            foreach (XmlNode childNode in node.ChildNodes)
            {
                // 检查当前子节点是否为 "material"
                if (childNode.Name == "material")
                {
                    return childNode;
                }

                //遍历子节点
                var findNode = FirstMaterialNode(childNode);
                if (findNode != null)
                {
                    return findNode;
                }
            }

            return null; // 如果没有材质，则返回null
        }
    }
}
