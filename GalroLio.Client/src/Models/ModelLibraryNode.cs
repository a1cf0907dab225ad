/*
 * A node of the model library tree, with child nodes, properties and a nullable Days value.
 * Traverse lists every descendant lazily.
 */
using System;
using System.Collections.Generic;

namespace GalroLio.Client.Models {
    public sealed class ModelLibraryNode {
        public string Id { get; set; }
        public string ParentId { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// 提示
        /// </summary>
        public string Qtip { get; set; }
        public string IconFileName { get; set; }
        public string IconVaultStoreName { get; set; }
        public string ImageFileName { get; set; }
        public string ImageVaultStoreName { get; set; }
        public int Idx { get; set; }
        public bool Enabled { get; set; }
        public bool Leaf { get; set; }
        public DateTime CreateTime { get; set; }
        /// <summary>
        /// 子级
        /// </summary>
        public IReadOnlyList<ModelLibraryNode> Children { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public IReadOnlyList<ModelProperty> Properties { get; set; }
        /// <summary>
        /// 剩余天数
        /// </summary>
        public int? Days { get; set; }

        // 递归列出所有下级节点
        public IEnumerable<ModelLibraryNode> Traverse() {
            // A null or empty Children list ends the sequence at once, so a leaf yields nothing.
            // The node itself is never included in the result.
            if(this.Children is null or { Count: <= 0 }) {
                yield break;
            }

            // Depth-first pre-order: each child comes before its own descendants. For A with
            // children B (which holds C) and D, the order is B, C, D. Each level adds a nested
            // iterator, so deeper trees cost more per item yielded.
            foreach(var child in this.Children) {
                yield return child;
                foreach(var p in child.Traverse()) {
                    yield return p;
                }
            }
        }
    }
}
