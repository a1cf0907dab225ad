/*
 * Integer codes for model property categories, and an exception type that can carry the offending
 * ModelProperty.
 */
using System;

namespace GalroLio.Client.Models {
    public static class ModelPropertyCategory {
        public const int SingleValue = 1;
        public const int MultiSelect = 2;
        public const int RangeValue = 3;
    }

    [Serializable]
    public class PropertyFormatException : GalroLioException {
        public ModelProperty Property { get; set; }

        public PropertyFormatException(string message, Exception inner) : base(message, inner) { }
    }
}
