// Stand-in for the AdvancedInspector attributes (AdvancedInspector): Inspect, Group, ReadOnly, Title; they only mark members for the editor.
using System;
using UnityEngine;

namespace AdvancedInspector
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class InspectAttribute : Attribute
    {
        public InspectAttribute() { }
        public InspectAttribute(string methodName) { MethodName = methodName; }
        public string MethodName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class GroupAttribute : Attribute
    {
        public GroupAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ReadOnlyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public class TitleAttribute : Attribute
    {
        public TitleAttribute(FontStyle style, string message) { Style = style; Message = message; }
        public FontStyle Style { get; private set; }
        public string Message { get; private set; }
    }
}
