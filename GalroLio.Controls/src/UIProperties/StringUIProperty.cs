/*
 * View model for free text input, with a toolkit-generated Editable flag and Value changes
 * forwarded to the inherited change handler.
 */
using GalroLio.Client.Attributes;
using GalroLio.Client.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace GalroLio.Controls.UIProperties;

/// <summary>
/// 单值-字符串-输入
/// </summary>
[PropertyDefinition("单值-字符串-输入")]
public sealed partial class StringUIProperty : UIProperty
{
	public StringUIProperty(ModelProperty modelProperty, string? value) : base(modelProperty)
	{
		Value = value;
	}

	public StringUIProperty(string name, string description, string? value, string? id = null) : base(name, description, id)
	{
		Value = value;
	}

	private string? _value;
	[ObservableProperty]
	private bool _editable;

	public string? Value
	{
		get => _value;
		set
		{
			// An unchanged value skips both notification and OnValueChanged.
			if (SetProperty(ref _value, value))
			{
				OnValueChanged();
			}
		}
	}

	public override object GetValue()
	{
		return Value;
	}

	public override void UpdateValue(object result)
	{
		// Linked updates must pass a string; numbers are not converted and throw.
		if (result is string value)
		{
			Value = value;
		}
		else
		{
			throw new Exception("更新联动时错误，应该为string类型，不匹配：" + result.GetType().Name);
		}
	}
}
