/*
 * View model for a nullable integer typed by the user, validated on every change against an
 * optional NumberRange.
 */
using GalroLio.Client.Attributes;
using GalroLio.Client.Models;
using GalroLio.Controls.Models;
using System;
using System.ComponentModel.DataAnnotations;

namespace GalroLio.Controls.UIProperties;

/// <summary>
/// 单值-整数-输入
/// </summary>
[PropertyDefinition("单值-整数-输入")]
public sealed class IntUIProperty : UIProperty
{
	public IntUIProperty(ModelProperty modelProperty, int? value) : base(modelProperty)
	{
		Value = value;
	}

	public IntUIProperty(string name, string description, int? value, string? id = null) : base(name, description, id)
	{
		Value = value;
	}

	public NumberRange? NumberRange { get; internal set; }

	private int? _value;
	[CustomValidation(typeof(IntUIProperty), nameof(ValidateValue))]
	public int? Value
	{
		get => _value;
		set
		{
			// The true argument asks for validation, so ValidateValue runs after each real change
			// and before the change handler.
			if(SetProperty(ref _value, value,true))
			{
				OnValueChanged();
			}
		}
	}

	/// <summary>
	/// Reads the value from the validated object rather than from the first parameter; an empty
	/// value fails, and with NumberRange set a value outside it fails, for example 12 against a
	/// range of 0 to 10.
	/// </summary>
	public static ValidationResult? ValidateValue(string name, ValidationContext context)
	{
		var property = (IntUIProperty)context.ObjectInstance;
		if (property is null) return ValidationResult.Success;
		if(!property.Value.HasValue)
		{
			return new ValidationResult("当前没有值！");
		}
		if (property.NumberRange is {})
		{
			if (!property.NumberRange.InRange(property.Value!.Value))
			{
				return new ValidationResult($"值{property.Value}不在范围内{property.NumberRange}");
			}
		}
		return ValidationResult.Success;
	}

	public override object GetValue()
	{
		return Value;
	}

	public override void UpdateValue(object result)
	{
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
