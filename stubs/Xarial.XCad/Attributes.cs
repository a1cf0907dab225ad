// Stands in for Xarial xCAD: the Title and Icon attributes (Xarial.XCad.Base.Attributes).
using System;

namespace Xarial.XCad.Base.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    public class TitleAttribute : Attribute
    {
        public string Title { get; }

        public TitleAttribute(string title)
        {
            Title = title;
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class IconAttribute : Attribute
    {
        public Type ResourceType { get; }
        public string ResourceName { get; }

        public IconAttribute(Type resType, string resName)
        {
            ResourceType = resType;
            ResourceName = resName;
        }
    }
}
