/*
 * A multi-select string property: the constructor copies the default selections into an observable
 * collection and keeps the options list by reference, and GetValue returns a read-only copy of the
 * current selections.
 */
using GalroLio.Client.Attributes;
using GalroLio.Client.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace GalroLio.Controls.UIProperties;

[PropertyDefinition("多值-字符串-下拉")]
public sealed class MutiStringSelectUIProperty : UIProperty
{
    public MutiStringSelectUIProperty(ModelProperty modelProperty, IReadOnlyList<string> defaultSelections,
        IReadOnlyList<string> options) : base(modelProperty)
    {
        Selections = new ObservableCollection<string>(defaultSelections);
        Options = options;
    }

    public ObservableCollection<string> Selections { get; set; }
    public IReadOnlyList<string> Options { get; set; }

    public override object GetValue()
    {
        // Because this is a copy, later edits to Selections do not alter a value already returned.
        return Selections.ToList().AsReadOnly();
    }
}
