/*
 * Registers the view models with the Microsoft dependency injection container. Transient
 * registrations create a new instance on every resolution, while scoped ones are shared within a
 * single service scope.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.Dralevo.ForensicSearch.Common.ViewModels
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddViewModels(this IServiceCollection services)
        {
            // Interface-mapped registrations are resolved by their interface; the class-only
            // registrations below must be requested by their concrete type.
            services.AddTransient<IDetailsViewModel, DetailsViewModel>();
            services.AddTransient<IMediaPlayerViewModel, MediaPlayerViewModel>();
            services.AddTransient<IResultsViewModel, ResultsViewModel>();
            services.AddTransient<SearchSaveWindowViewModel>();
            services.AddTransient<SearchLoadWindowViewModel>();
            services.AddTransient<ReportPageViewModel>();
            services.AddTransient<ISideMenuViewModel, SideMenuViewModel>();
            services.AddTransient<RoleConfigPageViewModel>();
            services.AddTransient<LprConfigViewModel>();
            // From here on, each page view model is created once per scope, so every resolution
            // within that scope shares one instance and its state.
            services.AddScoped<StartPageViewModel>();
            services.AddScoped<CameraSelectionPageViewModel>();
            services.AddScoped<DateTimeSelectionPageViewModel>();
            services.AddScoped<SearchTypeSelectionPageViewModel>();
            services.AddScoped<AttributePageViewModel>();
            services.AddScoped<ConfigPageViewModel>();
            services.AddScoped<ResultPageViewModel>();
            services.AddScoped<ErrorPageViewModel>();
            // Returning the same collection lets callers chain further registration calls.
            return services;
        }
    }
}
