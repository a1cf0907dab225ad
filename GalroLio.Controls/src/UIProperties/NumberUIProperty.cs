/*
 * View model for a numeric input kept as text, so the field can hold entries that are not yet a
 * number while validation decides whether they are usable. Parseable text is rounded to two
 * decimals on assignment, and validation checks the range and convertibility through
 * ExpressionUtils.
 */
using GalroLio.Client.Attributes;
using GalroLio.Client.Models;
using GalroLio.Controls.Models;
using GalroLio.Controls.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace GalroLio.Controls.UIProperties;

/// <summary>
/// 单值-数值-输入
/// </summary>
[PropertyDefinition("单值-数值-输入")]
public sealed class NumberUIProperty : UIProperty
{
	public NumberUIProperty(ModelProperty modelProperty, string value) : base(modelProperty)
	{
		Value = value;
	}

	public NumberUIProperty(string name, string description, string value, string? id = null) : base(name, description, id)
	{
		Value = value;
	}

	public NumberRange? NumberRange { get; internal set; }

	private string? _value;

	[CustomValidation(typeof(NumberUIProperty), nameof(ValidateValue))]
	public string? Value
	{
		get => _value;
		set
		{
			// For example "3.14159" is stored as "3.14"; text that does not parse is stored
			// unchanged.
			if (!string.IsNullOrEmpty(value) && double.TryParse(value,out double d))
			{
				value = Math.Round(d,2).ToString();
			}
			if(SetProperty(ref _value, value,true))
			{
				OnValueChanged();
			}
		}
	}

	public static ValidationResult? ValidateValue(string name, ValidationContext context)
	{
		var property = (NumberUIProperty)context.ObjectInstance;
		if (property is null) return ValidationResult.Success;
		if(property.Value is null)
		{
			return new ValidationResult("当前没有值！");
		}
		if (property.NumberRange is {})
		{
			// The range is only checked when the text parses as a number.
			if(double.TryParse(property.Value,out var d))
			{
				if (!property.NumberRange.InRange(d))
				{
					return new ValidationResult($"值{property.Value}不在范围内{property.NumberRange}");
				}
			}
		}
		// Evaluated with no variables; any result that is not a double fails, and on success the
		// value is rewritten to the result's string form, which passes through the setter and
		// validates again.
		var result = ExpressionUtils.GetResult(property.Value, new Dictionary<string, object>());
		double value;
		if (result is double number)
		{
			value = number;
		}
		else
			return new ValidationResult("未能转换值：" + property.Value);
		property.Value = value.ToString();

		return ValidationResult.Success;
	}

	public override object GetValue()
	{
		return Convert.ToDouble(Value);
	}

	public override void UpdateValue(object result)
	{

		if (result is double value)
			Value = value.ToString();
		else if (result is string text && double.TryParse(text, out var d))
			Value = d.ToString();
		else
			throw new Exception($"{Name}:{Id}-更新联动时错误，应该为double类型，不匹配：" + result.GetType().Name);
	}
}
