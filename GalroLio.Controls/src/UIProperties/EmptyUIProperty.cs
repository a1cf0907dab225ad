/*
 * A UIProperty that holds no value of its own: GetValue returns the instance itself and ToString
 * returns Name, so it carries only name, description, id and category.
 */
using GalroLio.Client.Models;

namespace GalroLio.Controls.UIProperties
{
    internal class EmptyUIProperty: UIProperty
    {
        public EmptyUIProperty(ModelProperty modelProperty) : base(modelProperty)
        {
        }

        public EmptyUIProperty(string name, string description, string? id = null, string? category = null) : base(name, description, id, category)
        {
        }
        public override object GetValue()
        {
            return this;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
