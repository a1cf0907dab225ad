/*
 * Tree node for a selectable list of drawings. Changing IsSelected pushes the value down to all
 * children and recomputes a folder parent as true, false or indeterminate (null), then raises
 * OnSelected. GetAllItemNode walks the subtree in order and resets Finished.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Linq;

namespace GalroLio.Sw.Views
{
    public sealed partial class DrawingItemNode : ObservableObject
    {
        [ObservableProperty]
        private bool _finished;

        [ObservableProperty]
        public string _errorMsg;

        [ObservableProperty]
        private bool? _isSelected;


        public DrawingItemNode(string name, string pathName, string mainReferenceDocument, bool isFolder = false, DrawingItemNode parent = null)
        {
            // Nodes with a path start selected and empty ones start unselected. Assigning the
            // field directly skips OnIsSelectedChanged, so construction does not propagate.
            _isSelected = !string.IsNullOrEmpty(pathName);
            IsExpanded = true;
            Name = name;
            PathName = pathName;
            MainReferenceDocument = mainReferenceDocument;
            IsFolder = isFolder;
            Children = [];
            Parent = parent;
        }

        public bool IsExpanded { get; set; }
        public string Name { get; set; }

        public string PathName { get; set; }

        public bool IsEmpty => string.IsNullOrEmpty(PathName);

        public string MainReferenceDocument { get; set; }

        public bool IsFolder { get; }

        public int Count { get; set; }

        public List<DrawingItemNode> Children { get; }

        public DrawingItemNode Parent { get; set; }

        public event System.Action OnSelected;

        /// <summary>
        /// Pre-order walk with an explicit stack. Children are pushed in reverse so they come out
        /// in list order. Finished is reset lazily, only on the nodes actually enumerated.
        /// </summary>
        public IEnumerable<DrawingItemNode> GetAllItemNode()
        {
            var stack = new Stack<DrawingItemNode>();
            stack.Push(this);
            while (stack.Count > 0)
            {
                var node = stack.Pop();
                node.Finished = false;
                yield return node;
                for (int i = node.Children.Count - 1; i >= 0; i--)
                {
                    stack.Push(node.Children[i]);
                }
            }
        }

        /// <summary>
        /// Null is ignored so an indeterminate parent does not push null down to its children. Each
        /// child change re-enters this handler and recomputes this node from all siblings, so its
        /// state is final after the last child.
        /// </summary>
        partial void OnIsSelectedChanged(bool? value)
        {
            if (!value.HasValue)
            {
                return;
            }

            foreach (var item in Children)
            {
                item.IsSelected = value;
            }
            if (Parent?.IsFolder == true)
            {
                if (Parent.Children.All(child => child.IsSelected == true))
                {
                    Parent.IsSelected = true;
                }
                else if (Parent.Children.All(child => child.IsSelected == false))
                {
                    Parent.IsSelected = false;
                }
                else
                {
                    Parent.IsSelected = null;
                }
            }

            OnSelected?.Invoke();
        }

    }
}
