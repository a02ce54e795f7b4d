using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using CommunityToolkit.Mvvm.Messaging;
using Genetec.Sdk;
using Genetec.Sdk.Plugin;
using Ixdalin.Dralevo.CommonGenetec.Extensions;
using Ixdalin.Dralevo.ForensicSearch.Common;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Server;
using Ixdalin.Dralevo.ForensicSearch.Ui.Services;
using Ixdalin.Dralevo.ForensicSearch.Ui.Views;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Ixdalin.Dralevo.ForensicSearch.Client;

/// <summary>
/// Connects to the host, builds the container of the wizard and its services, shows the main window and starts the
/// wizard at its start page.
/// </summary>
public partial class App : Application
{
    private PluginHost? host;
    private ServiceProvider? services;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);

        // Stand-in: the real host hands a client plug-in its logged-on engine. Here the stand-in host
        // (stubs/Genetec.Sdk) loads the server role from its data file (first argument, by default
        // examples/data/archive.json) into this process and gives out a client engine on it.
        this.host = new PluginHost(e.Args.FirstOrDefault() ?? Path.Combine("examples", "data", "archive.json"));
        this.host.Load(new ServerPlugin());
        IEngine engine = this.host.CreateClientEngine();

        var services = new ServiceCollection();
        services.AddLogging(builder => builder.AddGenetec());
        services.AddOptions<AppSettings>().Bind(new ConfigurationBuilder().AddEnvironmentVariables().Build());
        services.AddSingleton<IMessenger>(WeakReferenceMessenger.Default);
        services.AddSingleton(new Frame { NavigationUIVisibility = NavigationUIVisibility.Hidden });
        services.AddSingleton<INavigationService, WpfNavigationService>();
        services.AddSingleton<IDialogService, WpfDialogService>();
        services.AddSingleton<IQueryDataBuilder, DefaultQueryDataBuilder>();
        services.AddSingleton<IDispatcherService, WpfDispatcherService>();
        services.AddSingleton<IExternalUserControlService, ExternalUserControlService>();
        services.AddGenetecClientServices(engine);
        services.AddViewModels();
        services.AddViews();
        services.AddSingleton<MainWindow>();
        this.services = services.BuildServiceProvider();

        this.MainWindow = this.services.GetRequiredService<MainWindow>();
        this.MainWindow.Show();
        await this.services.GetRequiredService<INavigationService>().NavigateAsync<StartPageViewModel>();
        // The login it sends unlocks the report.
        this.services.GetRequiredService<IConnectionService<IEngine>>().Connect();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        this.services?.Dispose();
        this.host?.Dispose();
        base.OnExit(e);
    }
}
