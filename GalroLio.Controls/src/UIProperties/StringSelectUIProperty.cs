/*
 * View model for a nullable string chosen from a list of options, built from a ModelProperty or
 * from a name, description and optional id.
 */
using GalroLio.Client.Attributes;
using GalroLio.Client.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;

namespace GalroLio.Controls.UIProperties;

[PropertyDefinition("单值-字符串-下拉")]
public sealed class StringSelectUIProperty : UIProperty
{
	public StringSelectUIProperty(ModelProperty modelProperty, string value, IReadOnlyList<string> options) : base(modelProperty)
	{
		Value = value;
		Options = options;
	}

	public StringSelectUIProperty(string name, string description, string value, IReadOnlyList<string> options, string? id = null) : base(name, description, id)
	{
		Value = value;
		Options = options;
	}

	public IReadOnlyList<string> Options { get; }

	private string? _value;

	public string? Value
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

	/// <summary>
	/// Plain property without change notification, so a bound view only sees the value it had when
	/// it was bound.
	/// </summary>
	public bool Editable { get; internal set; }

	public override object GetValue()
	{
		return Value;
	}

	public override void UpdateValue(object result)
	{
		// Only a string is accepted from linked updates; any other type throws.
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
