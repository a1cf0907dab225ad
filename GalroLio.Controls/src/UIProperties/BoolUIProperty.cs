/*
 * View model for a single nullable boolean chosen from a drop-down, built either from a
 * ModelProperty or from a name, description and optional id.
 */
using GalroLio.Client.Attributes;
using GalroLio.Client.Models;
using System;

namespace GalroLio.Controls.UIProperties;

[PropertyDefinition("单值-布尔-下拉")]
public sealed class BoolUIProperty : UIProperty
{
	public BoolUIProperty(ModelProperty modelProperty, bool? value) : base(modelProperty)
	{
		Value = value;
	}

	public BoolUIProperty(string name, string description, bool? value, string? id = null) : base(name, description, id)
	{
		Value = value;
	}

	private bool? _value;

	public bool? Value
	{
		get => _value;
		set
		{
			// Change handling runs only when SetProperty reports a new value, so assigning the
			// same value again notifies nothing.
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
		if (result is bool value)
		{
			Value = value;
		}
		else
		{
			throw new Exception("更新联动时错误，应该为bool类型，不匹配：" + result.GetType().Name);
		}
	}
}
