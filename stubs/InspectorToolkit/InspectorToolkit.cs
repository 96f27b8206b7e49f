// Stand-in for InspectorToolkit: its inspector attributes (markers only) and string helpers.
using System;

namespace InspectorToolkit
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ShowInInspectorAttribute : Attribute { }

    /// <summary>Shows the field only while another field has (or, inverse, has not) one of the values.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ConditionalFieldAttribute : Attribute
    {
        public ConditionalFieldAttribute(string fieldToCheck, bool inverse = false, params object[] compareValues) { }
    }

    /// <summary>Shows the field in the inspector without letting it be edited.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonMethodAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class LayerAttribute : Attribute { }

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
