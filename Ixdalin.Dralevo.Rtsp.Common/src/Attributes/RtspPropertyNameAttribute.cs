/*
 * Defines an attribute that attaches a fixed text name to a field or property, such as an enum
 * member.
 */
using System;

namespace Ixdalin.Dralevo.Rtsp.Common.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    internal sealed class RtspPropertyNameAttribute : Attribute
    {
        internal RtspPropertyNameAttribute(string name)
        {
            Name = name;
        }

        internal string Name { get; }
    }
}
