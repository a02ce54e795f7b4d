// Part of the stand-ins of the forensic search server and of the LPR ingestion endpoints (stubs/FssServer,
// stubs/LprIngestion, which compiles this file too): their command-line start runs until Ctrl+C or SIGTERM.
using System.Runtime.InteropServices;

namespace Stubs;

internal static class StopSignal
{
    /// <summary>Blocks until Ctrl+C or SIGTERM. ASP.NET Core's console lifetime takes SIGTERM for itself (it only
    /// stops the server), so it is taken here too.</summary>
    public static void Wait()
    {
        using var stop = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stop.Set();
        };
        using var terminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c =>
        {
            c.Cancel = true;
            stop.Set();
        });
        stop.Wait();
    }
}
