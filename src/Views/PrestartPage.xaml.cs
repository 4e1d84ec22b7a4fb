/*
 * On arrival, fills the vehicle picker from LocalService's stored vehicle assets and shows the
 * network state and the profile's user name. Starting a prestart writes a new Prestart row with a
 * fresh GUID id to the local database, saves that id on the profile through LocalService, and then
 * pushes ChecklistPage for it. The insert goes through the page's own SQLiteConnection on the
 * shared database path, not through LocalService.
 */
using System.Collections.ObjectModel;
using ralmemex.Models;
using ralmemex.Services;
using SQLite;

namespace ralmemex.Views;

public partial class PrestartPage : ContentPage
{
    private readonly LocalService localDataService;
    private readonly SQLiteConnection _db;

    public PrestartPage(LocalService localService)
    {
        InitializeComponent();
        localDataService = localService;
        // The second argument makes sqlite-net store DateTime values as ticks.
        _db = new SQLiteConnection(Constants.DatabasePath, true);
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        Profile profile = await localDataService.GetProfile();

        VehiclePicker.ItemsSource = new ObservableCollection<Asset>(await localDataService.GetAssetVehicles());

        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            NetworkStatus.Text = "Online";
        }
        else
        {
            NetworkStatus.Text = "Offline";
        }
        UserName.Text = profile.UserName;
        CompanyName.Text = "Northwind Haulage";
    }

    private async void OnStartPrestartClicked(object sender, EventArgs e)
    {
        // SelectedIndex is -1 when nothing is chosen, so the vehicle stays null and the method
        // stops with an alert; otherwise the chosen item's display text becomes the prestart's
        // Vehicle.
        string? vehicle = VehiclePicker.SelectedIndex != -1 ? VehiclePicker.Items[VehiclePicker.SelectedIndex] : null;
        if (vehicle is null)
        {
            await DisplayAlert("Prestart", "No Vehicle Selected", "Ok");
            return;
        }

        Profile profile = await localDataService.GetProfile();

        // The checklist answers carry this PrestartId, which ties them to the vehicle checked.
        var prestart = new Prestart();
        prestart.UserName = profile.UserName;
        prestart.UserId = profile.UserId;
        prestart.PretartCreated = DateTime.Now;
        prestart.PrestartId = Guid.NewGuid().ToString();
        prestart.Vehicle = vehicle;
        prestart.PrestartType = "start";
        // The insert is synchronous and runs before the push, so the row is already in the
        // database when ChecklistPage opens with its id.
        _db.Insert(prestart);

        profile.PrestartId = prestart.PrestartId;
        localDataService.UpdateProfile(profile);

        await Navigation.PushAsync(new ChecklistPage(localDataService, "start", prestart.PrestartId));
    }
}
