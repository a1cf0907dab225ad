/*
 * A multi-select numeric property: the constructor copies the default selections into an
 * observable collection and keeps the options list by reference, and GetValue returns a read-only
 * copy of the current selections.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalroLio.Client.Attributes;
using GalroLio.Client.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace GalroLio.Controls.UIProperties;

[PropertyDefinition("多值-数值-下拉")]
public sealed class MutiNumberSelectUIProperty : UIProperty
{
    public MutiNumberSelectUIProperty(ModelProperty modelProperty, IEnumerable<double> defaultSelections,
        IReadOnlyList<double> options) : base(
        modelProperty)
    {
        // The collection is filled from a copy, so later changes to defaultSelections do not reach
        // Selections.
        Selections = new ObservableCollection<double>(defaultSelections);
        Options = options;
    }

    public ObservableCollection<double> Selections { get; set; }
    public IReadOnlyList<double> Options { get; set; }

    public override object GetValue()
    {
        return Selections.ToList().AsReadOnly();
    }
}
