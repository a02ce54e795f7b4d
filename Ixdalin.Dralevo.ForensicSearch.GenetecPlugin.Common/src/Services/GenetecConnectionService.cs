using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Messaging;
using Genetec.Sdk;
using Genetec.Sdk.EventsArgs;
using Ixdalin.Dralevo.ForensicSearch.Common.Messages;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Extensions;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Services;

/// <summary>
/// The client's connection to the host (its engine). Connect sends the connection status and the login
/// (ConnectionStatusChangedMessage, LoginChangedMessage) of a logged-on engine, then the status and the logout when
/// the engine is logged off, and CamerasChangedMessage when a camera of the host changes or goes.
/// </summary>
public sealed class GenetecConnectionService : IConnectionService<IEngine>, IDisposable
{
    private readonly IMessenger messenger;
    private readonly ILogger<GenetecConnectionService> logger;
    private readonly Dictionary<Guid, string> names = [];

    public GenetecConnectionService(IEngine engine, IMessenger messenger, ILogger<GenetecConnectionService> logger)
    {
        this.messenger = messenger;
        this.logger = logger;
        this.Connections = new(new Dictionary<Guid, IEngine> { [Guid.NewGuid()] = engine });
    }

    /// <inheritdoc />
    public ReadOnlyDictionary<Guid, IEngine> Connections { get; }

    /// <inheritdoc />
    public void Connect()
    {
        foreach (var (id, engine) in this.Connections)
        {
            // Named after the role the client talks to on that system.
            this.names[id] = GenetecTools.GetServerPluginRoles(engine).FirstOrDefault()?.Name ?? Constants.RoleName;
            engine.LoggedOff += this.OnLoggedOff;
            engine.EntitiesInvalidated += this.OnEntitiesInvalidated;
            if (engine.IsConnected)
            {
                this.SendLogin(engine, State.Login);
            }
        }
    }

    /// <inheritdoc />
    public void Reconnect()
    {
        this.Dispose();
        this.Connect();
    }

    /// <summary>Stops listening to the engines.</summary>
    public void Dispose()
    {
        foreach (var engine in this.Connections.Values)
        {
            engine.LoggedOff -= this.OnLoggedOff;
            engine.EntitiesInvalidated -= this.OnEntitiesInvalidated;
        }
    }

    private void OnLoggedOff(object? sender, EventArgs e) => this.SendLogin((IEngine)sender!, State.Logout);

    private void SendLogin(IEngine engine, State state)
    {
        var status = new ConnectionData();
        status.AddConnections(this.Connections.Keys.Select(id => (id, this.names[id])).ToList());
        foreach (var (id, connection) in this.Connections)
        {
            status.UpdateConnectionStatus(id, connection.IsConnected);
        }

        var connectionId = this.Connections.First(c => c.Value == engine).Key;
        this.logger.LogInformation("{User} {State} on {Connection}", engine.UserName, state, this.names[connectionId]);
        this.messenger.Send(new ConnectionStatusChangedMessage(status));
        this.messenger.Send(new LoginChangedMessage(connectionId, state, engine.UserName));
    }

    private void OnEntitiesInvalidated(object? sender, EntitiesInvalidatedEventArgs e)
    {
        var engine = (IEngine)sender!;
        if (e.Entities.Any(x => engine.GetEntityOrNull(x.EntityGuid) is null or Genetec.Sdk.Entities.Camera))
        {
            this.messenger.Send(new CamerasChangedMessage());
        }
    }
}
