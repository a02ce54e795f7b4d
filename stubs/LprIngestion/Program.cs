// Stand-in of the host's LPR ingestion endpoints: the command-line start. It listens on https://127.0.0.1 at the
// port of the setting LPR_INGESTION_PORT (default 8443) and accepts the credentials of the settings
// LPR_INGESTION_USERNAME and LPR_INGESTION_PASSWORD, until Ctrl+C or SIGTERM; it writes each request it answers.
using LprIngestion;
using Stubs;

var port = Environment.GetEnvironmentVariable(LprIngestionServer.PortVariable);
var username = Environment.GetEnvironmentVariable(LprIngestionServer.UsernameVariable);
var password = Environment.GetEnvironmentVariable(LprIngestionServer.PasswordVariable);
if (string.IsNullOrEmpty(username) || password is null)
{
    Console.Error.WriteLine($"Set {LprIngestionServer.UsernameVariable} and {LprIngestionServer.PasswordVariable} (and optionally {LprIngestionServer.PortVariable}).");
    return 1;
}

using (var server = new LprIngestionServer(string.IsNullOrWhiteSpace(port) ? LprIngestionServer.DefaultPort : int.Parse(port), username, password, Console.Out))
{
    server.Start();
    StopSignal.Wait();
}

return 0;
