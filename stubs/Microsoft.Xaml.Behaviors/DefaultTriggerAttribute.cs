// Stand-in of the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf is not served here).
using System;
using System.Collections;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Names the trigger type (a TriggerBase) and its constructor arguments that an action or behavior
    /// uses by default on elements of TargetType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class DefaultTriggerAttribute : Attribute
    {
        public DefaultTriggerAttribute(Type targetType, Type triggerType, params object?[]? parameters)
        {
            TargetType = targetType;
            TriggerType = triggerType;
            Parameters = parameters ?? Array.Empty<object?>();
        }

        public Type TargetType { get; }

        public Type TriggerType { get; }

        public IEnumerable Parameters { get; }
    }
}
