/*
 * Event data carrying the connection state that JsonRpcClient reports when its lifecycle state
 * changes.
 */
using System;

namespace Ixdalin.Dralevo.JsonRpc;

public class ConnectionStateEventArgs : EventArgs
{
    public ClientConnectionState State { get; set; }

    public enum ClientConnectionState
    {
        Connecting,
        Open,
        Closing,
        Closed
    }
}
