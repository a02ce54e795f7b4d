// Stand-in of the forensic search server (FSS): the command-line start. It listens on 127.0.0.1 at the port of
// the setting FSS_BIND_PORT (the one the plug-in's AppSettings.JsonRpcPort is read from), default 5051, until
// Ctrl+C or SIGTERM; it logs to the console.
using FssServer;
using Stubs;
using Microsoft.Extensions.Logging;

var setting = Environment.GetEnvironmentVariable(ForensicSearchServer.PortVariable);
var port = string.IsNullOrWhiteSpace(setting) ? ForensicSearchServer.DefaultPort : int.Parse(setting, System.Globalization.CultureInfo.InvariantCulture);

using var loggerFactory = LoggerFactory.Create(b => b.AddSimpleConsole(o => o.SingleLine = true).SetMinimumLevel(LogLevel.Information));

using (var server = new ForensicSearchServer(port, loggerFactory.CreateLogger("FssServer")))
{
    server.Start();
    StopSignal.Wait();
}
