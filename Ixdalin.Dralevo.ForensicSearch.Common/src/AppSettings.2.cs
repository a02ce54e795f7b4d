/*
 * Holds the JSON-RPC and RTSP port numbers, bound from the FSS_BIND_PORT and FSS_RTSP_PORT
 * configuration keys, with 5051 and 8554 as initial values.
 */
using Microsoft.Extensions.Configuration;

namespace Ixdalin.Dralevo.ForensicSearch.Common
{
    public class AppSettings
    {
        public AppSettings()
        {
        }

        [ConfigurationKeyName("FSS_BIND_PORT")]
        public int JsonRpcPort { get; set; } = 5051;

        [ConfigurationKeyName("FSS_RTSP_PORT")]
        public int RtspPort { get; set; } = 8554;
    }
}
