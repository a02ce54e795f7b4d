/*
 * Loads the first plug-in role's stored configuration into the role configuration page and its LPR
 * view model, and writes it back as JSON on Save. The page's view model is taken from the resolved
 * view's DataContext.
 */
using System.Globalization;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Genetec.Sdk;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;
using Ixdalin.Dralevo.ForensicSearch.GenetecPlugin.Common;
using Ixdalin.Dralevo.ForensicSearch.Ui.Views;
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.Dralevo.ForensicSearch.Client;

/// <summary>
/// The role's configuration page (RoleConfigPageView with its LprConfigView) where the stand-in host shows it: the
/// real host's configuration tool would load the page with the role's configuration and save it; here this window
/// does, reading and writing the role's SpecificConfiguration (PluginConfig as JSON).
/// </summary>
public sealed class RoleConfigWindow : Window
{
    public RoleConfigWindow(IServiceProvider services)
    {
        // First throws when the engine reports no plug-in role; only the first role is edited.
        var role = GenetecTools.GetServerPluginRoles(services.GetRequiredService<IEngine>()).First();
        // A null or unparsable stored configuration throws here, before any view is built.
        var config = JsonSerializer.Deserialize<PluginConfig>(role.SpecificConfiguration)!;
        var view = services.GetRequiredService<RoleConfigPageView>();
        var page = (RoleConfigPageViewModel)view.DataContext;
        page.OldSelectedCameras = config.CamerasToStore ?? [];
        var lpr = page.LprConfigViewModel;
        lpr.SetPluginGuid(role.Guid);
        if (config.LprConfiguration is { } stored)
        {
            lpr.OldLprConfig = stored;
            // The port is shown as invariant-culture text, so 8080 reads "8080" whatever the
            // user's culture.
            lpr.LprRestPort = stored.RestPort.ToString(CultureInfo.InvariantCulture);
            lpr.LprEffectiveV1Address = stored.LprEffectiveV1Address;
            lpr.LprEffectiveV2Address = stored.LprEffectiveV2Address;
            lpr.IsLPRIngestionEnabled = stored.Enabled;
        }

        var save = new Button { Content = Strings.SettingsWindow_Button_Save, HorizontalAlignment = HorizontalAlignment.Right };
        save.Click += (_, _) =>
        {
            // The with expression copies the stored record, so its other settings are kept; stored
            // LPR settings are replaced only when the LPR view model reports changes.
            role.SpecificConfiguration = JsonSerializer.Serialize(config with
            {
                CamerasToStore = page.SelectedCameras.ToList(),
                LprConfiguration = lpr.IsDirty ? lpr.CurrentConfig : config.LprConfiguration,
            });
            this.Close();
        };
        DockPanel.SetDock(save, Dock.Bottom);
        this.Title = Strings.RoleConfigPage_Title;
        this.Width = 900;
        this.Height = 700;
        this.Content = new DockPanel { Children = { save, view } };
    }
}
