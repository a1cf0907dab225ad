/*
 * A multi-value string property entered as free text: the raw string is kept unsplit in the
 * observable Value, and GetValue returns it as is.
 */
using GalroLio.Client.Attributes;
using GalroLio.Client.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

namespace GalroLio.Controls.UIProperties;

[PropertyDefinition("多值-字符串-输入")]
public sealed partial class MutiStringUIProperty : UIProperty
{
    public MutiStringUIProperty(ModelProperty modelProperty, string defaultValue) : base(modelProperty)
    {
        _value = defaultValue;
    }

    [ObservableProperty] private string? _value;

    public override object GetValue()
    {
        return Value;
    }
}
