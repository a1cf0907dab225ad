/*
 * Marks a class, though not its subclasses, with a property type name.
 */
using System;

namespace GalroLio.Client.Attributes {
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class PropertyDefinitionAttribute : Attribute {
        public string TypeName { get; }

        public PropertyDefinitionAttribute(string typeName) => TypeName = typeName;
    }
}
