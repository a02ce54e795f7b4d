/*
 * Sets the JSON-RPC method name JsonRpcClient sends for a request type; without it, the type's
 * simple name is used.
 */
using System;

namespace Ixdalin.Dralevo.JsonRpc;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Delegate, AllowMultiple = false)]
public sealed class JsonRpcNameAttribute : Attribute
{
    public JsonRpcNameAttribute(string name)
    {
        this.Name = name;
    }

    public string Name { get; }
}
