/*
 * Builds the MAUI app and its services: LocalService and ServerService are singletons, so every
 * page shares one instance of each, while the pages are transient, so each resolution creates a
 * fresh page with those services injected.
 */
using ralmemex.Services;
using ralmemex.Views;

namespace ralmemex
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>();

            builder.Services.AddSingleton<LocalService>();
            builder.Services.AddSingleton<ServerService>();

            builder.Services.AddTransient<LoadingPage>();
            builder.Services.AddTransient<LoginPage>();
            builder.Services.AddTransient<DashboardPage>();
            builder.Services.AddTransient<BookingsPage>();
            builder.Services.AddTransient<AdminPage>();
            builder.Services.AddTransient<FaultsPage>();
            builder.Services.AddTransient<BookingsDetailPage>();
            builder.Services.AddTransient<AssetConfirmPage>();

            return builder.Build();
        }
    }
}
