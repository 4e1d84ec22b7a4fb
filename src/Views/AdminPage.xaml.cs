/*
 * Admin screen code-behind that shows the stored user's name, network state and fixed company and
 * version labels each time the page is navigated to. Its button handlers upload admin or booking
 * data through the injected server service, or wipe local tables, and then show a confirmation
 * alert.
 */
namespace ralmemex.Views;
using ralmemex.Services;

public partial class AdminPage : ContentPage
{
    private readonly ServerService serverDataService;
    private readonly LocalService localDataService;

    public AdminPage(ServerService serverService, LocalService localService)
    {
        InitializeComponent();
        serverDataService = serverService;
        localDataService = localService;
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        Models.Profile profile = await localDataService.GetProfile();

        // Only full Internet access counts as online; constrained, local-only or no access all
        // show "Offline".
        if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
        {
            NetworkStatus.Text = "Online";
        }
        else
        {
            NetworkStatus.Text = "Offline";
        }

        UserName.Text = profile.UserName;
        CompanyName.Text = "Northwind Haulage";
        SystemVersion.Text = "Version No: 4";
    }

    private async void uploadAdminData(object sender, EventArgs args)
    {
        // The alert appears only once the sync task finishes without throwing.
        await serverDataService.syncAdminAsync();
        await DisplayAlert("Admin Data", "Admin Data Uploaded", "Ok");
    }

    private async void clearData(object sender, EventArgs args)
    {
        // This call is not awaited, so the alert follows as soon as it returns.
        localDataService.ClearTableData();
        await DisplayAlert("Clear Data", "All Data Cleared", "Ok");
    }

    private async void uploadBookingsData(object sender, EventArgs e)
    {
        await serverDataService.syncBookingDataAsync();
        await DisplayAlert("Bookings Data", "Bookings Data Uploaded", "Ok");
    }
}
