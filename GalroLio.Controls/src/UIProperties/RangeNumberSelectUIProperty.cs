/*
 * View model for a range value picked as text from a list, returned as the same string by
 * GetValue.
 */
using GalroLio.Client.Attributes;
using GalroLio.Client.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GalroLio.Controls.UIProperties;

[PropertyDefinition("范围值-数值-下拉")]
public sealed partial class RangeNumberSelectUIProperty : UIProperty
{
	public RangeNumberSelectUIProperty(ModelProperty modelProperty, string defaultValue, IEnumerable<string> options) : base(modelProperty)
	{
		_value = defaultValue;
		// The options are copied once into a list, so later changes to the source do not show
		// here.
		Options = options.ToList();
	}

	[ObservableProperty]
	private string _value;

	public IReadOnlyList<string> Options { get; set; }

	public override object GetValue()
	{
		return Value;
	}
}
