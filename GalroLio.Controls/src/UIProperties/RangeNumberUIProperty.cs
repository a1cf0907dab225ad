/*
 * View model for a numeric interval with two bounds and flags for whether each bound is included.
 */
using GalroLio.Client.Attributes;
using GalroLio.Client.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

namespace GalroLio.Controls.UIProperties;

/// <summary>
/// 范围值-数值-输入
/// </summary>
[PropertyDefinition("范围值-数值-输入")]
public sealed partial class RangeNumberUIProperty : UIProperty
{
	public RangeNumberUIProperty(ModelProperty modelProperty,double minValue,double maxValue,bool containsMinValue,bool containsMaxValue) : base(modelProperty)
	{
		_minValue = minValue;
		_maxValue = maxValue;
		_containsMinValue = containsMinValue;
		_containsMaxValue = containsMaxValue;
	}

	[ObservableProperty]
	private double _minValue;

	[ObservableProperty]
	private double _maxValue;

	[ObservableProperty]
	private bool _containsMinValue;

	[ObservableProperty]
	private bool _containsMaxValue;

	public override object GetValue()
	{
		// Formats interval notation: min 1, max 5, lower included and upper excluded gives "[1,
		// 5)"; the numbers use the current culture's formatting.
		return $"{(ContainsMinValue ? '[' : '(') }{MinValue}, {MaxValue}{(ContainsMaxValue ? ']' : ')')}";
	}
}
