/*
 * View model for a nullable double chosen from a list of options, with a toolkit-generated
 * Editable flag.
 */
using GalroLio.Client.Attributes;
using GalroLio.Client.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;

namespace GalroLio.Controls.UIProperties;

[PropertyDefinition("单值-数值-下拉")]
public sealed partial class NumberSelectUIProperty : UIProperty
{
	public NumberSelectUIProperty(ModelProperty modelProperty, double? value, IReadOnlyList<double> options) : base(modelProperty)
	{
		Value = value;
		Options = options;
	}

	public NumberSelectUIProperty(string name, string description, double? value, IReadOnlyList<double> options, string? id = null) : base(name, description, id)
	{
		Value = value;
		Options = options;
	}

	public IReadOnlyList<double> Options { get; }

	private double? _value;

	public double? Value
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

	/// <summary>
	/// Linked updates accept a double or text that parses as one under the current culture, for
	/// example "2.5" sets 2.5; a boxed int is not a double and throws, with the name and id in the
	/// message.
	/// </summary>
	public override void UpdateValue(object result)
	{
		if (result is double value)
		{
			Value = value;
		}
		else if (result is string text && double.TryParse(text, out var d))
		{
			Value = d;
		}
		else
			throw new Exception($"{Name}:{Id}-更新联动时错误，应该为double类型，不匹配：" + result.GetType().Name);
	}
}
