/*
 * Sets up the app's Shell and registers six pages as routes under their class names, so that code
 * can open them with Shell.Current.GoToAsync(nameof(SomePage)).
 */
using ralmemex.Views;

namespace ralmemex;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();

        Routing.RegisterRoute(nameof(LoadingPage), typeof(LoadingPage));
        Routing.RegisterRoute(nameof(LoginPage), typeof(LoginPage));
        Routing.RegisterRoute(nameof(DashboardPage), typeof(DashboardPage));
        Routing.RegisterRoute(nameof(FaultsPage), typeof(FaultsPage));
        Routing.RegisterRoute(nameof(BookingsDetailPage), typeof(BookingsDetailPage));
        Routing.RegisterRoute(nameof(AssetConfirmPage), typeof(AssetConfirmPage));
    }
}
