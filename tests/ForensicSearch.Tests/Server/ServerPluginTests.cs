/*
 * Tests the server plugin end to end through a loaded role: its startup state and stored
 * configuration, a TLS RTSP server that wants the generated credential, the answers to the
 * version, state and polling queries, the error answers, and RTSP replay of a camera's archive.
 * Each test builds its own LoadedRole and disposes it, except the dispose test, which disposes it
 * by hand so it can inspect the role afterwards. Queries go through role.Query and their single
 * row is read back with LoadedRole.Row. Process-wide state is read by reflection to check that
 * disposal removes the role's event hooks.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Loader;
using System.Text.Json;
using Genetec.Sdk;
using Genetec.Sdk.Entities;
using Ixdalin.Dralevo.Common.AssemblyTools;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;
using Ixdalin.Dralevo.Rtsp.Common.Base;
using Ixdalin.Dralevo.Rtsp.Common.Rtp;
using Microsoft.Extensions.DependencyInjection;
using Camera = Ixdalin.Dralevo.ForensicSearch.Common.Models.Camera;

namespace ForensicSearch.Tests.Server;

/// <summary>
/// The tests share an xUnit collection, so they do not run in parallel with its other tests; the
/// AssemblyResolve handler count read by AssemblyResolvers is process-wide and would shift if
/// another role were loaded at the same time.
/// </summary>
[Collection(ServerCollection.Name)]
public class ServerPluginTests
{
    /// <summary>
    /// The id is LoadedRole.Entrance, so this camera is the one the loaded role knows; the other
    /// fields are empty or null.
    /// </summary>
    private static readonly Camera EntranceCamera = new(LoadedRole.Entrance, "Entrance", string.Empty, null, null, null, null);

    [Fact]
    public void RoleStartsWithItsConfigurationAndATlsRtspServerThatWantsTheGeneratedCredential()
    {
        using var role = new LoadedRole();

        Assert.Equal("Plugin is up and running", role.Host.State!.Message);
        Assert.False(role.Host.State.IsError);
        // The role writes its PluginConfig as JSON into the role entity's SpecificConfiguration,
        // and its version must match the file version of the plugin assembly.
        var config = JsonSerializer.Deserialize<PluginConfig>(role.Client.GetEntity<Role>(role.Host.RoleGuid)!.SpecificConfiguration)!;
        Assert.Equal(FileVersion(), config.Version);
        Assert.Equal(Constants.ServerClientCommunicationVersion, config.ServerClientCommunicationVersion);

        using var rtsp = new RtspTestClient(role.RtspPort);
        var uri = new Uri($"rtsp://127.0.0.1:{role.RtspPort}/");
        // Without a credential even OPTIONS is refused; the same request passes once the generated
        // credential is set.
        Assert.Equal(StatusCode.Unauthorized, rtsp.Send(RtspMethod.OPTIONS, uri).StatusLine.StatusCode);
        rtsp.Credential = ServerPlugin.RtspCredential;
        Assert.Equal(StatusCode.OK, rtsp.Send(RtspMethod.OPTIONS, uri).StatusLine.StatusCode);
    }

    [Fact]
    public void VersionQueryAnswersThePluginConfigWithoutCamerasToStore()
    {
        using var role = new LoadedRole();
        // Version 9.9 differs from the assembly's, so a matching answer shows it comes from the
        // stored configuration and not from the running assembly.
        var stored = new PluginConfig(new Version(9, 9), Constants.ServerClientCommunicationVersion, [EntranceCamera]);
        role.Client.GetEntity<Role>(role.Host.RoleGuid)!.SpecificConfiguration = JsonSerializer.Serialize(stored);

        var answer = role.Query(Constants.VersionQuery);

        Assert.True(answer.Success);
        // The `with` copy drops only CamerasToStore, and record equality then compares every other
        // field.
        Assert.Equal(stored with { CamerasToStore = null }, LoadedRole.Row<PluginConfig>(answer));
    }

    [Fact]
    public void StateQueryAnswersOk()
    {
        using var role = new LoadedRole();

        var answer = role.Query(Constants.StateQuery);

        Assert.True(answer.Success);
        Assert.Equal(ServerState.Ok, LoadedRole.Row<ServerState>(answer));
    }

    [Fact]
    public void PollingQueryAnswersTheProgressAndTheEventsNotYetPolledOfThatQuery()
    {
        using var role = new LoadedRole();
        // What a running search with query id searchId has reported so far.
        var searchId = Guid.NewGuid();
        var search = new Source(1000, Guid.NewGuid(), role.Host.RoleGuid, searchId);
        var communicator = role.Services.GetRequiredService<IClientCommunicator>();
        var ivaEvent = new IvaEvent(EntranceCamera, DateTime.UnixEpoch, DateTime.UnixEpoch, new Rule("Zone", "Presence"),
            new DetectedObject(1, new BoundingBox(0, 0, 1, 1), null, []));
        // The role is expected to answer polls from this same communicator, so what is reported
        // here shows up in the polling answer.
        communicator.UpdateProgress(search, 0.5);
        communicator.AddIntermediateResult(search, ivaEvent);

        var first = LoadedRole.Row<PollingData>(role.Query(Constants.PollingQuery, JsonSerializer.Serialize(searchId)));
        // The second poll keeps the progress but gets no events, so each event is handed out once.
        var second = LoadedRole.Row<PollingData>(role.Query(Constants.PollingQuery, JsonSerializer.Serialize(searchId)));

        Assert.Equal(0.5, first.Progress);
        Assert.Equal([ivaEvent], first.IvaEvents);
        Assert.Equal(0.5, second.Progress);
        Assert.Empty(second.IvaEvents);
        // An unknown query id gives an answer with zero rows, not an error.
        Assert.Equal(0, role.Query(Constants.PollingQuery, JsonSerializer.Serialize(Guid.NewGuid())).Data.Rows.Count);
    }

    [Fact]
    public void UnknownReportAndMalformedPollingFilterEndInTheErrorAnswer()
    {
        using var role = new LoadedRole();

        // A random report id with no filter and the Entrance camera; the error details name that
        // camera.
        var unknown = role.Query(Guid.NewGuid(), null, LoadedRole.Entrance);
        // The polling filter must be a JSON-serialized Guid, and a bare string is not.
        var malformed = role.Query(Constants.PollingQuery, "not a guid");

        foreach (var answer in new[] { unknown, malformed })
        {
            Assert.False(answer.Success);
            Assert.Equal(ReportError.InternalError, answer.Error);
        }

        var error = JsonSerializer.Deserialize<ErrorData>(unknown.ErrorDetails!)!;
        Assert.Equal([LoadedRole.Entrance], error.AffectedCameras.Select(c => c.Id));
        // The malformed polling query names no camera, so its error lists none.
        Assert.Empty(JsonSerializer.Deserialize<ErrorData>(malformed.ErrorDetails!)!.AffectedCameras);
    }

    [Fact]
    public void RoleInErrorRefusesEveryQuery()
    {
        // The RTSP port is taken, so the role cannot start.
        var taken = new TcpListener(IPAddress.Loopback, 0);
        // Port 0 lets the OS pick a free port, and starting the listener keeps it taken for the
        // role.
        taken.Start();
        try
        {
            using var role = new LoadedRole(rtspPort: ((IPEndPoint)taken.LocalEndpoint).Port);

            Assert.True(role.Host.State!.IsError);
            // Every supported report gets the same refusal while the role is in error.
            foreach (var report in role.Plugin.SupportedCustomReports)
            {
                var answer = role.Query(report);
                Assert.False(answer.Success);
                Assert.Equal(ReportError.InternalPluginError, answer.Error);
                Assert.Equal("Role is not running", answer.ErrorDetails);
            }
        }
        finally
        {
            // Stopping in finally frees the port even when an assertion fails.
            taken.Stop();
        }
    }

    [Fact]
    public void DisposeUnhooksEntityChangesAndAssemblyResolve()
    {
        // No using here, because the test disposes the role itself and inspects it afterwards.
        var role = new LoadedRole();
        var resolversBefore = AssemblyResolvers();

        role.Dispose();

        // A field-like event keeps its delegate in a private field of the same name, so reflection
        // on the engine's runtime type reads the event's current handlers.
        var entityHandlers = (Delegate?)role.Plugin.Engine.GetType()
            .GetField(nameof(IEngine.EntitiesInvalidated), BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(role.Plugin.Engine);
        // A null delegate means no handlers, which counts as an empty list.
        Assert.DoesNotContain(entityHandlers?.GetInvocationList() ?? [], d => d.Target == role.Plugin);
        // Exactly one fewer: the role hooked one handler and disposal removed it.
        Assert.Equal(resolversBefore - 1, AssemblyResolvers());
    }

    [Fact]
    public void RtspConversationWithDigestAuthReplaysTheCamerasArchiveFromTheRangeStartWithTheTerminationFlagOnTheLastFrame()
    {
        using var role = new LoadedRole();
        var frames = LoadedRole.Frames(LoadedRole.Entrance);
        var url = role.Services.GetRequiredService<IArchiveCommunicator>().GetRtspUriFor(7, LoadedRole.Entrance);
        // Any user info in the archive URL is stripped and the scheme forced to rtsp, so the
        // requests pass only through the credential set on the client.
        var uri = new UriBuilder(url) { UserName = string.Empty, Password = string.Empty, Scheme = "rtsp" }.Uri;
        using var rtsp = new RtspTestClient(role.RtspPort);
        // The first OPTIONS is sent without a credential, as in the first test; the credential is
        // set only after it.
        rtsp.Send(RtspMethod.OPTIONS, uri);
        rtsp.Credential = ServerPlugin.RtspCredential;

        var describe = rtsp.Send(RtspMethod.DESCRIBE, uri, new Header(0, Accept: "application/sdp"));
        // ONVIF replay is required, with RTP interleaved over the RTSP TCP connection on channels
        // 0 and 1.
        var setup = rtsp.Send(RtspMethod.SETUP, uri, new Header(0, Require: "onvif-replay", Transport: new Transport("RTP/AVP/TCP", "unicast", 0, 1)));
        // The range starts at the third frame's time, so the replay should begin at frames[2].
        var play = rtsp.Send(RtspMethod.PLAY, uri, new Header(0, Range: new TimeRange(frames[2].Time), Scale: 1, Session: setup.Header.Session));
        // One packet per frame (each is smaller than an RTP payload): header (12), ONVIF extension (4 + 12), VCD data.
        var packets = frames.Skip(2).Select(_ => rtsp.ReadRtp()).ToList();
        var teardown = rtsp.Send(RtspMethod.TEARDOWN, uri, new Header(0, Session: setup.Header.Session));

        Assert.Contains("a=rtpmap:98 vnd.onvif.metadata/90000", describe.Body!.Content);
        Assert.Equal([StatusCode.OK, StatusCode.OK, StatusCode.OK], new[] { setup, play, teardown }.Select(r => r.StatusLine.StatusCode));
        // The payload starts at offset 28 (12 + 4 + 12) and must equal the frame data.
        Assert.Equal(frames.Skip(2).Select(f => f.Data), packets.Select(p => p[28..]));
        // Byte 24 is the first byte after the extension's 8-byte NTP timestamp (12 + 4 + 8). The
        // termination flag must be clear on every packet but the last.
        Assert.Equal([.. Enumerable.Repeat(0, packets.Count - 1), (int)OnvifMarker.terminationFlag],
            packets.Select(p => p[24] & (int)OnvifMarker.terminationFlag));
    }

    /// <summary>
    /// The plugin's FileVersion string, not its assembly version, is what the stored config must
    /// carry.
    /// </summary>
    private static Version FileVersion() =>
        new(FileVersionInfo.GetVersionInfo(typeof(ServerPlugin).Assembly.Location).FileVersion!);

    /// <summary>How often the AssemblyResolve handler is hooked into the process.</summary>
    private static int AssemblyResolvers() =>
        ((Delegate?)typeof(AssemblyLoadContext).GetField("AssemblyResolve", BindingFlags.Static | BindingFlags.NonPublic)!.GetValue(null))
            ?.GetInvocationList().Count(d => d.Method.Name == nameof(AssemblyResolve.OnCurrentDomainAssemblyResolve)) ?? 0;
}
