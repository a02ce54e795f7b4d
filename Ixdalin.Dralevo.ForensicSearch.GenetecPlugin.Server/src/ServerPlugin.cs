/*
 * Hosts the forensic search server role inside the Genetec plugin framework. OnPluginLoaded builds
 * a dependency-injection host (RTSP metadata server, Genetec services, database and metadata
 * handling) without starting it, then records the plugin version in the role's configuration.
 * OnPluginStart starts that host. Report queries from clients are then routed by custom report id
 * to IClientCommunicator or IQueryHandler. The shared state entry gates each later step: it starts
 * in error and is cleared only by a successful load, and while it is set, start and query handling
 * do nothing. Role configuration changes made elsewhere are pushed into the LPR ingestion
 * connection through the EntitiesInvalidated handler.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Text.Json;
using Ixdalin.Dralevo.Common;
using Ixdalin.Dralevo.Common.AssemblyTools;
using Ixdalin.Dralevo.Common.Exceptions;
using Ixdalin.Dralevo.CommonGenetec.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common;
using Ixdalin.Dralevo.ForensicSearch.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Extensions;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Models;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server.Services;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.Data;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Interfaces;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Models;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.RtspServer;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.ForensicSearch.Tools;
using Ixdalin.Dralevo.ForensicSearch.Infrastructure.Metadata;
using Ixdalin.Dralevo.RtspMetadataServer;
using Ixdalin.Dralevo.RtspMetadataServer.Random;
using Genetec.Sdk;
using Genetec.Sdk.Diagnostics.Logging.Core;
using Genetec.Sdk.Entities;
using Genetec.Sdk.Enums;
using Genetec.Sdk.EventsArgs;
using Genetec.Sdk.Plugin;
using Genetec.Sdk.Plugin.Interfaces;
using Genetec.Sdk.Plugin.Objects;
using Genetec.Sdk.Queries;
using Genetec.Sdk.Workflows;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Camera = Ixdalin.Dralevo.ForensicSearch.Common.Models.Camera;

namespace Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server;

/// <summary>
/// Server-side Genetec plugin role that also supplies a database manager through
/// IPluginDatabaseSupport.
/// </summary>
[PluginProperty(typeof(ServerPluginDescriptor))]
public class ServerPlugin : Plugin, IPluginDatabaseSupport
{
    /// <summary>
    /// Created eagerly, because DatabaseManager may be asked for it before OnPluginLoaded has built
    /// the host; its connections are supplied later by Init.
    /// </summary>
    private readonly DatabaseManagerCore databaseManagerCore = new();

    /// <summary>
    /// Gets the state of the role.
    /// </summary>
    /// <remarks>This state is used to notify the client about changes to the plugin's status, such as
    /// whether it has started.</remarks>
    private readonly PluginStateEntry state = new("RoleLoaded", "Starting up")
    {
        IsError = true,
    };

    /// <summary>
    /// Assigned in OnPluginLoaded; members that may run before or after a failed load use it with
    /// ?. for that reason.
    /// </summary>
    private ILogger<ServerPlugin>? logger;

    /// <summary>
    /// Built in OnPluginLoaded but started only in OnPluginStart, so hosted services stay idle
    /// until the role is started.
    /// </summary>
    private IHost? host;

    /// <summary>
    /// Gets the list of supported custom report ids for this plugin.
    /// </summary>
    public override List<Guid> SupportedCustomReports => new()
    {
        Constants.VersionQuery,
        Constants.StateQuery,
        Constants.PollingQuery,
        Constants.ConfigQuery,
        Constants.ForensicIvaQuery,
        Constants.DatabaseAvailableAttributeQuery,
        Constants.DatabaseAttributeQuery,
    };

    /// <summary>
    /// Gets the list of supported report types for this plugin.
    /// </summary>
    public override List<ReportQueryType> SupportedQueries => new()
    {
        ReportQueryType.CustomReport,
    };

    /// <summary>
    /// Gets the list of supported event types that can be subscribed to.
    /// </summary>
    public override List<EventType> SupportedEventSubscription => new()
    {
        EventType.ServerStarted,
    };

    /// <summary>
    /// Gets the database manager of the role.
    /// </summary>
    public DatabaseManager DatabaseManager
    {
        get
        {
            // Always returns the same instance, so connection strings set through it reach the
            // IDatabaseConnection instances given to Init.
            return this.databaseManagerCore;
        }
    }

    /// <summary>
    /// Releases the resources used by the current instance of the <see cref="ServerPlugin"/> class.
    /// </summary>
    /// <param name="disposing">
    /// <see langword="true"/> to release both managed and unmanaged resources; <see langword="false"/> to release
    /// only unmanaged resources.
    /// </param>
    protected override void Dispose(bool disposing)
    {
        // Stopping the host disposes the singletons it owns, such as the RTSP server and the
        // database connections.
        this.host?.Dispose();

        // Detaches the handlers attached in OnPluginLoaded so that a disposed plugin gets no more
        // engine or assembly-resolve callbacks.
        this.Engine.EntitiesInvalidated -= this.EngineOnEntitiesInvalidated;
        AppDomain.CurrentDomain.AssemblyResolve -= AssemblyResolve.OnCurrentDomainAssemblyResolve!;
    }

    /// <summary>
    /// The credentials accepted by the RTSP metadata server; the password is generated randomly.
    /// </summary>
    public static readonly NetworkCredential RtspCredential = new(
        userName: "fss",
        password: RandomHelper.GetString(16));

    /// <summary>
    /// Called when the plugin is loaded.
    /// </summary>
    protected override void OnPluginLoaded()
    {
        try
        {
            // The logger factory is set up first so that every later step, including
            // AssemblyResolve and the validation helpers, can log.
            StaticLogging.LoggerFactory = LoggerFactory.Create(builder =>
            {
                builder
                    .SetMinimumLevel(LogLevel.Debug)
                    .AddGenetec();
            });
            this.logger = StaticLogging.CreateLogger<ServerPlugin>();
            // Registered before the host is built, so any assembly that fails to load while
            // services are created goes through this resolver.
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolve.OnCurrentDomainAssemblyResolve!;
            this.logger.LogDebug("Registered AssemblyResolve {AssemblyResolve}", nameof(AssemblyResolve.OnCurrentDomainAssemblyResolve));
            AssemblyResolve.Logger = StaticLogging.CreateLogger(typeof(AssemblyResolve));

            var builder = Host.CreateDefaultBuilder()
                .ConfigureServices((hostingContext, services) =>
                {
                    services.AddLogging(static builder =>
                    {
                        builder
                            .SetMinimumLevel(LogLevel.Debug)
                            .AddGenetec();
                    });
                    // Settings come only from environment variables; AppSettings is bound from
                    // them and supplies, for example, the RTSP port used below.
                    var configuration = new ConfigurationBuilder()
                        .AddEnvironmentVariables()
                        .Build();
                    services
                        .AddAppSettings()
                        .Bind(configuration);
                    services.AddSingleton(this.Engine);
                    services.AddSingleton(new RoleInstanceData(this.PluginGuid));
                    // The RTSP server listens only on the loopback address on the configured port,
                    // uses TLS, and accepts only the static RtspCredential.
                    services.AddRtspMetadataServer<IOptions<AppSettings>>(
                            (o, s) =>
                            {
                                o.Endpoint = new IPEndPoint(IPAddress.Loopback, s.Value.RtspPort);
                                o.Credentials = [RtspCredential];
                                o.UseTls = true;
                            });
                    services.AddHostedService<RtspServerHostedService>();
                    services.AddGenetecServices();
                    services.AddForensicSearchHandling();
                    services.AddDatabase();
                    services.AddMetadataHandling();
                    services.AddHostedService<MetadataParserBackgroundService>();
                });

            // Building creates the service provider but starts no hosted service yet.
            this.host = builder.Build();

            // Hands every registered IDatabaseConnection to the database manager so
            // SetDatabaseInformation can connect them; this has to happen before the SDK supplies
            // the database configuration.
            this.databaseManagerCore.Init(this.host.Services.GetServices<IDatabaseConnection>());

            IxdalinFileSignatureCheck.Logger = StaticLogging.CreateLogger(typeof(IxdalinFileSignatureCheck));
            FssValidation.Logger = StaticLogging.CreateLogger(typeof(FssValidation));

            // ServicePointManager settings apply to the whole process and so affect every HTTP and
            // TLS connection it makes, not only those of this plugin.
            ServicePointManager.ServerCertificateValidationCallback = CertificateCallbackHelper.ValidateCertificateCallback;

            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Subscribed before ConfigureRole writes the role configuration; the handler skips
            // local updates, so that write does not echo back into it.
            this.Engine.EntitiesInvalidated += this.EngineOnEntitiesInvalidated;

            // Throws if the role entity cannot be found; that lands in the catch below and leaves
            // the role in error.
            this.ConfigureRole();

            this.host.Services.GetRequiredService<GenetecStorageHandler>().Setup();

            this.logger.LogInformation("Plugin loaded");
            // Clearing the error flag here is what allows OnPluginStart and OnQueryReceived to
            // proceed.
            this.state.Message = "Plugin loaded";
            this.state.IsError = false;
            this.ModifyPluginState(this.state);
        }
        catch (Exception ex)
        {
            using Logger classLogger = Logger.CreateClassLogger(typeof(ServerPlugin));
            // The Genetec class logger is used because a failure can happen before this.logger
            // exists.
            classLogger.TraceFatal(ex);
            this.state.Message = "Could not load the plugin, check the logs";
            this.state.IsError = true;
            this.ModifyPluginState(this.state);
        }
    }

    /// <summary>
    /// Called when the plugin is started.
    /// </summary>
    /// <exception cref="InvalidOperationException"><see cref="logger"/> and <see cref="host"/> must be set.</exception>
    protected override void OnPluginStart()
    {
        if (this.logger is null)
        {
            throw new InvalidOperationException(nameof(this.logger) + " must be set");
        }

        if (this.host is null)
        {
            throw new InvalidOperationException(nameof(this.host) + " must be set");
        }

        // The error flag is still set only if OnPluginLoaded failed; the role then stays in error.
        if (this.state.IsError)
        {
            this.logger.LogError("Plugin was not loaded, not starting");
            return;
        }

        try
        {
            // Starting the host runs the RTSP server and metadata parser hosted services.
            this.host.Start();

            this.logger.LogInformation("Plugin started");

            // Registered only after the host has started, which is why HandleLprConfigRequestAsync
            // can rely on host being set.
            this.Engine.RequestManager.AddAsyncRequestHandler<LprConfigData, LprConfigResult>(this.HandleLprConfigRequestAsync);

            this.state.Message = "Plugin is up and running";
            this.state.IsError = false;
            this.ModifyPluginState(this.state);
        }
        catch (Exception ex)
        {
            // Setting the error flag again makes later queries get a "Role is not running" reply
            // instead of reaching services that never started.
            this.logger.LogError(ex, "Error while starting RTSP server");
            this.state.Message = "Plugin failed to start";
            this.state.IsError = true;
            this.ModifyPluginState(this.state);
        }
    }

    /// <summary>
    /// Handles the received query asynchronously, processes it based on the query type, and sends the appropriate
    /// response.
    /// </summary>
    /// <param name="args">The event arguments containing information about the received query, including the query type and the source of
    /// the query.</param>
    /// <exception cref="InvalidOperationException">The <see cref="host"/> must be set.</exception>
    /// <exception cref="NotSupportedException">The query type is not supported.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="args"/> is <see langword="null"/>.</exception>
    protected override async void OnQueryReceived(ReportQueryReceivedEventArgs args)
    {
        ArgumentNullHelper.ThrowIfNull(args, nameof(args));
        if (this.host is null)
        {
            throw new InvalidOperationException(nameof(this.host) + " must be set");
        }

        if (this.state.IsError)
        {
            // Replies at once with a failed completion, so the client is not left waiting for a
            // response that will never come.
            this.Engine.ReportManager.SendQueryCompleted(
                args.MessageId,
                args.QuerySource,
                this.PluginGuid,
                false,
                ReportError.InternalPluginError,
                "Role is not running");

            return;
        }

        // Source carries the message id, requester, plugin id and query id, so responses sent
        // through the communicator or query handler reach the requesting client.
        var source = new Source(
            args.MessageId,
            args.QuerySource,
            this.PluginGuid,
            args.Query.QueryId);

        // Only ReportQueryType.CustomReport is declared in SupportedQueries, so incoming queries
        // are treated as CustomQuery.
        var query = (CustomQuery)args.Query;

        var clientCommunicator = this.host.Services.GetRequiredService<IClientCommunicator>();
        var queryHandler = this.host.Services.GetRequiredService<IQueryHandler>();

        // Handle the queries
        try
        {
            // Each branch matches one id listed in SupportedCustomReports; a new report id needs
            // both a list entry and a branch here.
            if (query.CustomReportId == Constants.VersionQuery)
            {
                clientCommunicator.SendVersionData(source);
            }
            else if (query.CustomReportId == Constants.StateQuery)
            {
                clientCommunicator.SendState(source);
            }
            else if (query.CustomReportId == Constants.PollingQuery)
            {
                // The filter data of a polling query is a JSON-serialized Guid, meaning a quoted
                // string, not a bare Guid text.
                Guid id = JsonSerializer.Deserialize<Guid>(query.FilterData!);
                clientCommunicator.SendPollingData(source, id);
            }
            else if (query.CustomReportId == Constants.ConfigQuery)
            {
                // The typed queries pass the raw filter JSON on; IQueryHandler deserializes it
                // into the given query data type.
                await queryHandler.QueryReceivedAsync<ForensicConfigQueryData>(source, query.FilterData)
                    .ConfigureAwait(false);
            }
            else if (query.CustomReportId == Constants.ForensicIvaQuery)
            {
                await queryHandler.QueryReceivedAsync<ForensicIvaQueryData>(source, query.FilterData)
                    .ConfigureAwait(false);
            }
            else if (query.CustomReportId == Constants.DatabaseAvailableAttributeQuery)
            {
                await queryHandler.QueryReceivedAsync<DatabaseAvailableAttributeQueryData>(source, query.FilterData)
                    .ConfigureAwait(false);
            }
            else if (query.CustomReportId == Constants.DatabaseAttributeQuery)
            {
                await queryHandler.QueryReceivedAsync<DatabaseAttributeQueryData>(source, query.FilterData)
                    .ConfigureAwait(false);
            }
            else
            {
                // Thrown inside the try, so an unknown report id is logged and answered through
                // SendError, not rethrown.
                throw new NotSupportedException("Query type not supported");
            }
        }
        catch (TaskCanceledException ex)
        {
            // A cancelled query is only logged; no error is sent, because the client asked for the
            // cancellation.
            this.logger?.LogDebug(ex, "Query was cancelled");
        }
        catch (Exception ex)
        {
            var extra = string.Empty;
            ErrorData error = new(Array.Empty<Camera>(), default);
            // The query's entity ids are reported as affected cameras, using each id as the camera
            // name. For example, two ids a and b give the log suffix " involving these Cameras a
            // b".
            if (args.Query is CustomQuery { QueryEntities: var ids })
            {
                extra = " involving these Cameras " + string.Join(" ", ids);
                var cameras = ids.Select(e => new Camera(e, e.ToString(), string.Empty, null, null, null, null));
                error = error with
                    {
                        AffectedCameras = cameras,
                    };
            }

            this.logger?.LogCritical(ex, "Unexpected exception thrown{Extra}", extra);

            clientCommunicator?.SendError(source, error);
        }
    }

    /// <summary>
    /// Handles the cancellation of a report query by sending a cancellation request to the query handler.
    /// </summary>
    /// <param name="args">The event arguments containing information about the cancelled query, including the message ID.</param>
    /// <exception cref="InvalidOperationException">The host must be set.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="args"/> is <see langword="null"/>.</exception>
    protected override async void OnQueryCancelled(ReportQueryCancelledEventArgs args)
    {
        try
        {
            // Everything runs inside the try because an exception escaping an async void method
            // cannot be caught by the caller.
            ArgumentNullHelper.ThrowIfNull(args, nameof(args));
            if (this.host is null)
            {
                throw new InvalidOperationException(nameof(this.host) + " must be set");
            }

            if (this.state.IsError)
            {
                // No query can be running while the role is in error, so there is nothing to
                // cancel.
                return;
            }

            // Only the message id is known for a cancellation; the query source and query id are
            // Guid.Empty.
            Source source = new Source(
                args.MessageId,
                Guid.Empty,
                this.PluginGuid,
                Guid.Empty);

            var queryHandler = this.host.Services.GetRequiredService<IQueryHandler>();

            await queryHandler.QueryCancelledAsync(source).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            this.logger?.LogCritical(ex, "Unexpected exception thrown");
        }
    }

    /// <summary>
    /// Configures the role by updating the "SpecificConfiguration" property with plugin information,
    /// including the current version and server-client communication version.
    /// </summary>
    private void ConfigureRole()
    {
        // The version comes from the file version of the executing assembly, not from its assembly
        // version.
        var version = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion!);
        var serverClientCommunicationVersion = Constants.ServerClientCommunicationVersion;

        var role = this.Engine.GetEntityOrNull<Role>(this.PluginGuid)
            ?? throw new InvalidOperationException($"Could not get role with id {this.PluginGuid}");

        PluginConfig config;
        // An existing configuration keeps all its other fields; only the two version fields are
        // overwritten, and a stored LPR configuration is handed to the ingestion connection before
        // the host starts.
        if (!string.IsNullOrEmpty(role.SpecificConfiguration))
        {
            config = JsonSerializer.Deserialize<PluginConfig>(role.SpecificConfiguration)!;
            if (config is not null)
            {
                config = config with
                {
                    Version = version,
                    ServerClientCommunicationVersion = serverClientCommunicationVersion,
                };

                if (this.host is not null && config.LprConfiguration is not null)
                {
                    var lprIngestionConnection = this.host.Services.GetRequiredService<ILprIngestionConnection>();
                    lprIngestionConnection.LprConfig = config.LprConfiguration;
                }
            }
        }
        else
        {
            // An empty configuration, as given by the descriptor's SpecificDefaultConfig, gets the
            // two versions and default values for the other fields.
            config = new PluginConfig(version, serverClientCommunicationVersion, default, default);
        }

        this.logger?.LogInformation("Adding plugin information to role's SpecificConfiguration: {}", config);

        // Writing SpecificConfiguration updates the role entity, so clients reading the role can
        // compare versions.
        role.SpecificConfiguration = JsonSerializer.Serialize<PluginConfig?>(config);
    }

    private async Task<LprConfigResult> HandleLprConfigRequestAsync(LprConfigData request, RequestManagerContext context)
    {
        // Resolves LprConfigHandler from the host for each request; it is a singleton, so the same
        // instance is returned each time.
        var handler = this.host!.Services.GetRequiredService<LprConfigHandler>();

        return await handler.ValidateConfigurationAsync(request).ConfigureAwait(false);
    }

    private void EngineOnEntitiesInvalidated(object? sender, EntitiesInvalidatedEventArgs e)
    {
        // Changes made by this process, such as the write in ConfigureRole, are skipped here.
        if (e.IsLocalUpdate)
        {
            return;
        }

        // Only invalidations that include this role's own entity are relevant; changes to other
        // entities are ignored.
        var entityUpdateInfo = e.Entities.FirstOrDefault(x => x.EntityGuid == this.PluginGuid);
        if (entityUpdateInfo is null)
        {
            return;
        }

        var role = this.Engine.GetEntityOrNull<Role>(this.PluginGuid)
            ?? throw new InvalidOperationException($"Could not get role with id {this.PluginGuid}");

        // Unlike ConfigureRole, this assigns LprConfiguration even when it is null, so removing it
        // from the role clears it on the ingestion connection.
        var config = JsonSerializer.Deserialize<PluginConfig?>(role.SpecificConfiguration);

        if (this.host is not null && config is not null)
        {
            var lprIngestionConnection = this.host.Services.GetRequiredService<ILprIngestionConnection>();
            lprIngestionConnection.LprConfig = config.LprConfiguration;
        }
    }
}
