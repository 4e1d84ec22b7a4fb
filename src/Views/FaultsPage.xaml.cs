/*
 * Lets a user record a vehicle fault. On each navigation the page fills the vehicle picker from
 * locally stored assets and shows the network status and the profile's user name. Saving checks
 * the picks and the notes, inserts a new Fault row into the local SQLite database, awaits the
 * server sync and then pops the page.
 */
using System.Collections.ObjectModel;
using ralmemex.Models;
using ralmemex.Services;
using SQLite;

namespace ralmemex.Views;
[QueryProperty(nameof(Fault), "Fault")]
public partial class FaultsPage : ContentPage
{
    /// <summary>
    /// Set through the Fault query property during navigation; saving builds a separate new Fault.
    /// </summary>
    private Fault fault;

    public Fault Fault
    {
        get { return fault; }
        set { fault = value; }
    }

    private readonly ServerService serverDataService;
    private readonly LocalService localDataService;
    private readonly SQLiteConnection _db;


    public FaultsPage(LocalService localService, ServerService serverService)
    {
        InitializeComponent();
        serverDataService = serverService;
        localDataService = localService;

        // The true flag makes sqlite-net store DateTime values such as FaultTime as ticks.
        _db = new SQLiteConnection(Constants.DatabasePath, true);

    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // The profile is loaded first because its UserName is shown below.
        Profile profile = await localDataService.GetProfile();

        var assets = new ObservableCollection<Asset>(await localDataService.GetAllAsset());
        Vehicle.ItemsSource = assets;

        // Connectivity is read once per navigation, so the label does not change while the page
        // stays open.
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            NetworkStatus.Text = "Online";
        }
        else
        {
            NetworkStatus.Text = "Offline";
        }
        UserName.Text = profile.UserName;
        CompanyName.Text = "Contoso Transport";
    }
    private async void OnSaveButtonClicked(object sender, EventArgs e)
    {


        Profile profile = await localDataService.GetProfile();

        string message = FaultNotes.Text;
        // SelectedIndex -1 means nothing was picked, which becomes null for the checks below.
        string? vehicle = Vehicle.SelectedIndex != -1 ? Vehicle.Items[Vehicle.SelectedIndex] : null;
        string? priority = Priority.SelectedIndex != -1 ? Priority.Items[Priority.SelectedIndex] : null;
        if (vehicle is null)
        {

            await DisplayAlert("Faults", "No Vehicle Selected", "Ok");
            return;
        }
        if (priority is null)
        {
            await DisplayAlert("Faults", "No Priority Selected", "Ok");
            return;
        }
        // The checks run in order (vehicle, priority, notes), and the first failure shows an alert
        // and returns without saving.
        if (string.IsNullOrEmpty(message))
        {
            await DisplayAlert("Faults", "No Fault Notes", "Ok");
            return;
        }

        var fault = new Fault();
        fault.FaultDetail = message;
        fault.Vehicle = vehicle;
        fault.FaultTime = DateTime.Now;
        fault.Priority = priority;
        fault.UserName = profile.UserName;

        // The row is stored before the sync runs, so if the sync throws, the fault stays saved
        // locally and the page is not popped.
        _db.Insert(fault);
        await serverDataService.syncFaultsAsync();
        await Navigation.PopAsync();
    }
    private async void OnCloseButtonClicked(object sender, EventArgs e)
    {
        // Leaves without saving anything.
        await Navigation.PopAsync();
    }




}
