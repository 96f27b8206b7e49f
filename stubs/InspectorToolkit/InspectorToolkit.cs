// Stand-in for InspectorToolkit: its inspector attributes (markers only) and string helpers.
using System;

namespace InspectorToolkit
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ShowInInspectorAttribute : Attribute { }

    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    }
}
