/*
 * Opens the application's dialogs in WPF. Each method builds a window and shows it. The search
 * save, search load and full-screen player windows get a view model built from services taken from
 * the provider given to the constructor. Modal windows block until closed, and a nullable dialog
 * result is read as false when unset. View models created here are disposed once their window
 * closes. Confirmation and alert use a shared message window owned by the main window, and the
 * alert is shown without blocking.
 */
using Ixdalin.Dralevo.ForensicSearch.Common;
using Ixdalin.Dralevo.ForensicSearch.Common.Models;
using Ixdalin.Dralevo.ForensicSearch.Common.Services;
using Ixdalin.Dralevo.ForensicSearch.Common.Translation;
using Ixdalin.Dralevo.ForensicSearch.Common.ViewModels;
using Ixdalin.Dralevo.ForensicSearch.Ui.Views;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Windows;
using Window = System.Windows.Window;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Services
{
    public class WpfDialogService : IDialogService
    {
        private IServiceProvider _serviceProvider;

        public WpfDialogService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        protected IServiceProvider ServiceProvider => _serviceProvider;

        public bool ShowSearchSaveWindow(IntermediateQueryData intermediateQueryData)
        {
            // The view model is disposed when the using block ends, which is only after ShowDialog
            // returns, so it lives as long as the window is open.
            using (var vm = new SearchSaveWindowViewModel(
                ServiceProvider.GetRequiredService<IOptions<AppSettings>>(),
                ServiceProvider.GetRequiredService<IStorageService>(),
                ServiceProvider.GetRequiredService<IUserService>(), intermediateQueryData))
            {
                var window = new SearchSaveWindow() { DataContext = vm };
                // ShowDialog returns null when no dialog result was set, and that is reported as
                // false.
                return window.ShowDialog() ?? false;
            }
        }

        public SearchDetails? ShowSearchLoadWindow()
        {
            using (var vm = new SearchLoadWindowViewModel(
                ServiceProvider.GetRequiredService<IStorageService>(),
                ServiceProvider.GetRequiredService<IUserService>()))
            {
                var window = new SearchLoadWindow() { DataContext = vm };
                var result = window.ShowDialog() ?? false;
                // The selection is read before the view model is disposed; a cancelled or unset
                // result yields null even if an item was selected.
                return result ? vm.SelectedSearchDetails : null;
            }
        }

        public virtual bool ShowSettingsWindow()
        {
            var window = new SettingsWindow();
            return window.ShowDialog() ?? false;
        }

        public void ShowMediaPlayerFullScreenWindow(MediaPlayerViewModel mediaPlayerViewModel)
        {
            using (var vm = new MediaPlayerFullScreenWindowViewModel(
                            ServiceProvider.GetRequiredService<IMessenger>(), mediaPlayerViewModel))
            {
                var window = new MediaPlayerFullScreenWindow { DataContext = vm };
                window.ShowDialog();
            }
        }

        public bool ShowConfirmationDialog(string title, string text)
        {
            var window = new Ixdalin.Dralevo.Wpf.Controls.MessageWindow()
            {
                Owner = Application.Current.MainWindow,
                Title = title,
                Text = text,
                Positive = Strings.Dialog_Label_Yes,
                Negative = Strings.Dialog_Label_No
            };

            return window.ShowDialog() ?? false;
        }

        public void ShowAlert(string title, string text)
        {
            var window = new Ixdalin.Dralevo.Wpf.Controls.MessageWindow()
            {
                Owner = Application.Current.MainWindow,
                Title = title,
                Text = text,
            };

            // Show does not block, so this returns at once and the caller gets no result.
            window.Show();
        }

        public virtual void ShowDebugMediaPlayerWindow()
        {
        }
    }
}
