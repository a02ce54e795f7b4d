// Stand-in of the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf is not served here).
using System;

namespace Microsoft.Xaml.Behaviors
{
    /// <summary>
    /// Names the trigger type (a TriggerBase) and its constructor arguments that an action uses by
    /// default on elements of the target type. The project only constructs it; nothing reads it back.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class DefaultTriggerAttribute : Attribute
    {
        public DefaultTriggerAttribute(Type targetType, Type triggerType, params object?[]? parameters)
        {
        }
    }
}
