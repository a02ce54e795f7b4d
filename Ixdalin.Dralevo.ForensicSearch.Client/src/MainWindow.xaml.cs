/*
 * Shows the report page given by the container, and on the role configuration command opens the
 * configuration window as a modal dialog owned by this window.
 */
using System.Windows;
using Ixdalin.Dralevo.ForensicSearch.Ui.Views;
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.Dralevo.ForensicSearch.Client;

/// <summary>Hosts the report (ReportPageView with the wizard's Frame).</summary>
public partial class MainWindow : Window
{
    private readonly IServiceProvider services;

    public MainWindow(ReportPageView reportPageView, IServiceProvider services)
    {
        InitializeComponent();
        this.services = services;
        reportHost.Content = reportPageView;
    }

    private void RoleConfiguration_Click(object sender, RoutedEventArgs e)
    {
        // ShowDialog blocks until the window closes, so the scope and the scoped services resolved
        // from it are disposed only after the dialog is done.
        using var scope = this.services.CreateScope();
        new RoleConfigWindow(scope.ServiceProvider) { Owner = this }.ShowDialog();
    }
}
