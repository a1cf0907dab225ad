/*
 * Abstract base for property view models built from ModelProperty records, plus the factory that
 * picks the concrete subclass. Create joins the record's category label, Type and InputMethod into
 * a key. It then selects the matching subclass, parses Value and the '|'-separated ValueConstraint
 * as that subclass needs, and copies Unit. Failures inside that selection are rethrown as
 * PropertyFormatException carrying the record. Properties form a tree through Children, which
 * GetAllChildren walks depth-first.
 */
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Windows.Input;
using System;
using System.Linq;
using GalroLio.Client.Attributes;
using GalroLio.Client.Models;

namespace GalroLio.Controls.UIProperties
{
    public abstract partial class UIProperty : ObservableValidator
    {
        /// <summary>
        /// Excluded from JSON; GetAllChildren recurses through it.
        /// </summary>
        [JsonIgnore] public List<UIProperty> Children { get; set; } = new List<UIProperty>();

        protected UIProperty(string name, string description, string? id = null, string? category = null)
        {
            Name = name;
            Description = description;
            Id = id;
            Category = category;
        }

        /// <summary>
        /// Category is not read from the record here, so it stays null unless it is set afterwards.
        /// </summary>
        protected UIProperty(ModelProperty modelProperty)
        {
            Name = modelProperty.DisplayName;
            Description = modelProperty.Qtip;
            Id = modelProperty.InnerName;
        }

        /// <summary>
        /// Raised only from OnValueChanged, so listeners hear nothing unless that method is called.
        /// </summary>
        public event NotifyValueChanged NotifyValueChanged;

        public string Name { get; }
        public string? ParentName { get; set; }

        public string? Category { get; set; }

        public string Description { get; internal set; }

        public string? Unit { get; set; }

        public string? Id { get; set; }

        public string? VisibleExpression { get; internal set; }

        public string? RelationExpression { get; internal set; }

        public string? ReadonlyExpression { get; internal set; }

        /// <summary>
        /// Source-generated observable properties: Visibility defaults to true and Readonly
        /// defaults to false.
        /// </summary>
        [ObservableProperty] private bool _visibility = true;

        [ObservableProperty] private bool _readonly;

        public string? ImageName { get; internal set; }
        public SolidColorBrush? Background { get; internal set; }

        public virtual void OnValueChanged()
        {
            NotifyValueChanged?.Invoke(this);
        }

        public abstract object GetValue();

        /// <summary>
        /// Pre-order and lazy: each child comes before its own descendants, so children A (holding
        /// A1) and B yield A, A1, B. The property itself is not included.
        /// </summary>
        public IEnumerable<UIProperty> GetAllChildren()
        {
            foreach (var child in Children)
            {
                yield return child;
                foreach (var property in child.GetAllChildren())
                {
                    yield return property;
                }
            }
        }

        public static UIProperty Create(ModelProperty modelProperty)
        {
            // An unknown category throws NotSupportedException before the try block, so it is not
            // wrapped in PropertyFormatException.
            var category = modelProperty.Category switch
            {
                ModelPropertyCategory.SingleValue => "单值",
                ModelPropertyCategory.MultiSelect => "多值",
                ModelPropertyCategory.RangeValue => "范围值",
                _ =>
                    throw new NotSupportedException(
                        $"不支持的属性类别：{modelProperty.Category},请配置单值-多值-范围值的一种！")
            };
            // Example: MultiSelect with Type "字符串" and InputMethod "下拉" gives "多值-字符串-下拉". The
            // string forms must match a case label exactly.
            var typeName = category + "-" + modelProperty.Type + "-" + modelProperty.InputMethod;
            try
            {
                UIProperty property;
                switch (typeName)
                {
                    case "单值-数值-输入":
                        property = new NumberUIProperty(modelProperty, modelProperty.Value);
                        break;
                    case "单值-数值-下拉":
                        // A null Value means no preselection. A ValueConstraint such as "1|2.5|4"
                        // becomes 1, 2.5 and 4, and any token double.Parse rejects throws and is
                        // wrapped below.
                        property = new NumberSelectUIProperty(
                            modelProperty,
                            modelProperty.Value != null ? double.Parse(modelProperty.Value) : null,
                            modelProperty.ValueConstraint?.Split('|').Select(double.Parse).ToList() ?? new List<double>()
                            );
                        break;
                    case "单值-布尔-下拉":
                        // True only when Value is exactly "是"; null or any other text gives false.
                        property = new BoolUIProperty(
                            modelProperty,
                            modelProperty.Value == "是"
                        );
                        break;
                    case "单值-字符串-输入":
                        property = new StringUIProperty(modelProperty, modelProperty.Value);
                        break;
                    case "单值-字符串-下拉":
                        {
                            var options = modelProperty.ValueConstraint?.Split('|');
                            if (options != null)
                            {
                                property = new StringSelectUIProperty(modelProperty, modelProperty.Value, options);
                            }
                            else
                            {
                                property = new StringSelectUIProperty(modelProperty, modelProperty.Value, Array.Empty<string>());
                            }
                            break;
                        }

                    case "多值-数值-输入":
                        property = new MutiNumberUIProperty(modelProperty, modelProperty.Value);
                        break;
                    case "多值-数值-下拉":
                        // ToList forces the lazy parse here, so a bad number throws inside the
                        // try.
                        property = new MutiNumberSelectUIProperty(modelProperty,
                            ParseMutiNumber(modelProperty.Value)!.ToList(),
                            modelProperty.ValueConstraint?.Split('|').Select(double.Parse).ToList() ?? new List<double>()
                        );
                        break;
                        
                    case "多值-布尔-下拉":
                        // These are substring tests: a Value containing both "是" and "否"
                        // preselects both, and a null Value preselects neither.
                        property = new MutiBoolSelectUIProperty(modelProperty, modelProperty.Value?.Contains("是") ?? false,  modelProperty.Value?.Contains("否") == true);
                        break;
                            
                    case "多值-字符串-输入":
                        property = new MutiStringUIProperty(modelProperty, modelProperty.Value);
                        break;
                    case "多值-字符串-下拉":
                        property = new MutiStringSelectUIProperty(modelProperty,
                            ParseMutiString(modelProperty.Value)!.ToList(),
                            modelProperty.ValueConstraint?.Split('|').ToList() ?? new List<string>()
                            );
                        break;

                    case "范围值-数值-输入":
                        property = CreateRange(modelProperty);
                        break;
                    case "范围值-数值-下拉":
                        property = CreateRangeSelect(modelProperty);
                        break;
                    default:
                        throw new NotSupportedException("不支持的属性：" + typeName + ", " + modelProperty.DisplayName + "-" + modelProperty.Id);
                }

                // Unit is set after construction because no subclass constructor receives it.
                property.Unit = modelProperty.Unit;
                return property;
            }
            catch (Exception e)
            {
                // Keeps the original exception as InnerException and attaches the source record as
                // Property.
                throw new PropertyFormatException(e.Message, e)
                {
                    Property=modelProperty
                };
            }
        }

        /// <summary>
        /// Reads interval notation by its first and last characters: "[0,10)" gives min 0 and max
        /// 10, with the start included and the end excluded. Any character other than '[' or ']' in
        /// those positions counts as open. A null or empty Value gives 0 to 1 with both ends open.
        /// </summary>
        private static RangeNumberUIProperty CreateRange(ModelProperty modelProperty)
        {
            var value = modelProperty.Value;
            if (string.IsNullOrEmpty(value))
            {
                return new RangeNumberUIProperty(modelProperty, 0, 1, false, false);
            }

            var startContained = value[0] == '[';
            var endContained = value.Last() == ']';
            // The inner text must split on ',' into exactly two parts; more or fewer throws.
            // double.Parse accepts spaces around each bound, as in "[1, 2]".
            var arr = value.Substring(1, value.Length - 2).Split(',');
            if (arr.Length != 2)
            {
                throw new ArgumentOutOfRangeException("范围值错误：" + value + ", " + modelProperty.DisplayName + "-" +
                                                      modelProperty.Id);
            }

            var min = double.Parse(arr[0]);
            var max = double.Parse(arr[1]);
            return new RangeNumberUIProperty(modelProperty, min, max, startContained, endContained);
        }

        /// <summary>
        /// No parsing happens here: Value stays a raw string, and the options are the unparsed
        /// '|'-separated pieces.
        /// </summary>
        private static RangeNumberSelectUIProperty CreateRangeSelect(ModelProperty modelProperty)
        {
            return new RangeNumberSelectUIProperty(modelProperty,
                modelProperty.Value,
                modelProperty.ValueConstraint?.Split('|').ToList() ?? new List<string>());
        }

        /// <summary>
        /// Drops every '[' and ']', splits on ',' while skipping empty entries, and parses lazily:
        /// "[1,,2.5]" yields 1 and 2.5 once enumerated. Blank input gives an empty sequence.
        /// </summary>
        private static IEnumerable<double>? ParseMutiNumber(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Array.Empty<double>();
            }

            return value.Replace("[", "").Replace("]", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(double.Parse);
        }

        /// <summary>
        /// Also drops '"', keeps empty entries and does not trim, so the text ["a", "b"] gives a
        /// and a space-prefixed b.
        /// </summary>
        private static IEnumerable<string>? ParseMutiString(string? value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Array.Empty<string>();
            }

            return value.Replace("[", "").Replace("]", "").Replace("\"", "").Split(',')
                .ToList();
        }

        /// <summary>
        /// Empty by default; an override decides how result is applied.
        /// </summary>
        public virtual void UpdateValue(object result)
        {
        }

        
        
        
    }
}
