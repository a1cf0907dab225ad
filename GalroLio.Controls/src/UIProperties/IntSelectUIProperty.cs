/*
 * View model for a nullable integer picked from a fixed list of options, with an Editable flag
 * whose notifying property is generated by the MVVM toolkit.
 */
using GalroLio.Client.Attributes;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;

namespace GalroLio.Controls.UIProperties;

[PropertyDefinition("单值-整数-下拉")]
public sealed partial class IntSelectUIProperty : UIProperty
{
	public IntSelectUIProperty(string name, string description, int? value, IReadOnlyList<int> options, string? id = null) : base(name, description, id)
	{
		Value = value;
		// Value is not checked against Options, so it may hold a number outside the list.
		Options = options;
	}

	public IReadOnlyList<int> Options { get; }

	private int? _value;

	public int? Value
	{
		get => _value;
		set
		{
			if (SetProperty(ref _value, value))
			{
				OnValueChanged();
			}
		}
	}

	[ObservableProperty]
	private bool _editable;

	public override object GetValue()
	{
		return Value;
	}

	public override void UpdateValue(object result)
	{
		// Only a boxed int is accepted; a long or double from a linked update throws.
		if (result is int value)
		{
			Value = value;
		}
		else
		{
			throw new Exception("更新联动时错误，应该为int类型，不匹配：" + result.GetType().Name);
		}
	}
}
