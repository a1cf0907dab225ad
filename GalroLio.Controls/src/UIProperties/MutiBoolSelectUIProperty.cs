/*
 * A multi-select property over the fixed options "是" and "否": the constructor preselects either,
 * both or neither from its two flags, and GetValue returns a read-only copy of the current
 * Selections.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalroLio.Client.Attributes;
using GalroLio.Client.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace GalroLio.Controls.UIProperties;

[PropertyDefinition("多值-布尔-下拉")]
public sealed class MutiBoolSelectUIProperty : UIProperty
{
    public MutiBoolSelectUIProperty(ModelProperty modelProperty, bool containsTrue,bool containsFalse) : base(modelProperty)
    {
        Selections = new ObservableCollection<string>();
        if (containsTrue)
        {
            Selections.Add("是");
        }
        if (containsFalse)
        {
            Selections.Add("否");
        }
    }

    public IReadOnlyList<string> Options { get; set; } = ["是", "否"];
    public ObservableCollection<string> Selections { get; set; }

    public override object GetValue()
    {
        // ToList copies the selections, so later edits to the collection do not change a value
        // already returned.
        return Selections.ToList().AsReadOnly();
    }
}
