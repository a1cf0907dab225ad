/*
 * A property of a model, with its category, type, input method, constraint, unit, and both a
 * single Value and a Values array.
 */
namespace GalroLio.Client.Models {
    using System;

    /// <summary>
    /// A model to represent a model's property.
    /// </summary>
    public sealed class ModelProperty {
        public string Id { get; set; }
        public string ClassifyId { get; set; }
        public string DisplayName { get; set; }
        public string InnerName { get; set; }
        public int Category { get; set; }
        public string Type { get; set; }
        public string InputMethod { get; set; }
        public string ValueConstraint { get; set; }
        public string Unit { get; set; }
        public bool Show { get; set; }
        public bool Enable { get; set; }
        public string Qtip { get; set; }
        public int Idx { get; set; }
        public object[] Values { get; set; }
        public string Value { get; set; }
        /// <summary>
        /// Yields Category-Type-InputMethod, then Value and ValueConstraint, e.g. "2-text-select,
        /// Value:5, ValueConstraint:" when the constraint is null, since null interpolates as empty
        /// text.
        /// </summary>
        public override string ToString() => $"{this.Category}-{this.Type}-{this.InputMethod}, Value:{this.Value}, ValueConstraint:{this.ValueConstraint}";
    }
}
