/*
 * Observable wrapper for a library tree node that builds its children recursively, sorted by Idx.
 * Each child knows its parent and shares the same selection handler. When a node becomes selected
 * it raises NodeSelected with itself, so one handler hears selections from anywhere in the tree.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using GalroLio.Client.Models;
using System.Collections.ObjectModel;
using System.Linq;

namespace GalroLio.Controls.Models
{
    /// <summary>
    /// 模型库树节点
    /// </summary>
    public sealed partial class ModelLibraryNodeModel : ObservableObject
    {
        public ModelLibraryNodeModel(ModelLibraryNode node, NodeSelected? nodeSelected = null, ModelLibraryNodeModel? parent = null)
        {
            Node = node;
            Parent = parent;
            if (nodeSelected != null)
            {
                NodeSelected += nodeSelected;
            }
            // A node with null Children gets an empty collection.
            Children = new ObservableCollection<ModelLibraryNodeModel>((node.Children ?? []).OrderBy(p => p.Idx).Select(p => new ModelLibraryNodeModel(p, nodeSelected, this)));
        }

        public event NodeSelected? NodeSelected;

        public ModelLibraryNode Node { get; }

        public ModelLibraryNodeModel? Parent { get; }

        public string DisplayName => Node.DisplayName;

        public ObservableCollection<ModelLibraryNodeModel> Children { get; }

        [ObservableProperty]
        private bool _isExpanded;

        [ObservableProperty]
        private bool _isSelected;

        partial void OnIsSelectedChanged(bool value)
        {
            // Only selection raises the event; deselecting is silent.
            if (value)
            {
                NodeSelected?.Invoke(this);
            }
        }
    }
}
