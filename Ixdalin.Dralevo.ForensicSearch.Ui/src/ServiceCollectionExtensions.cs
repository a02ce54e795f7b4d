/*
 * Registers the page and view types with scoped lifetime so the container can build them, together
 * with their constructor-injected view models, when WpfNavigationService resolves a page; the same
 * collection is returned for chaining.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Ixdalin.Dralevo.ForensicSearch.Ui.Views
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddViews(this IServiceCollection services)
        {
            services.AddScoped<ReportPageView>()
                 .AddScoped<StartPage>()
                 .AddScoped<CameraSelectionPage>()
                 .AddScoped<DateTimeSelectionPage>()
                 .AddScoped<SearchTypeSelectionPage>()
                 .AddScoped<AttributePage>()
                 .AddScoped<ConfigPage>()
                 .AddScoped<ResultPage>()
                 .AddScoped<ErrorPage>()
                 .AddScoped<RoleConfigPageView>();

            return services;
        }
    }
}
