/*
 * Shows the driver's bookings from local storage and moves each one through an ordered workflow.
 * Navigating to the page syncs with the server, reloads the list from the local service, and then
 * either sends the user to login or fills the header from the stored profile. Selecting a booking
 * reads the device location and advances the booking one workflow step. It then writes the booking
 * and a position stamp through the page's own SQLite connection, syncs again, and either opens the
 * asset confirmation page or reloads the list. GetCurrentLocation and CancelRequest share
 * _cancelTokenSource and _isCheckingLocation so that a pending location lookup can be cancelled.
 */
using ralmemex.Models;
using ralmemex.Services;

using System.Collections.ObjectModel;

namespace ralmemex.Views;

public partial class BookingsPage : ContentPage
{

    /// <summary>
    /// The NetworkStatus label only changes when OnNavigatedTo copies this value into it.
    /// </summary>
    public string CurrentOnlineOffline { get; set; } = "Offline";

    private readonly SQLite.SQLiteConnection _db;
    private readonly ServerService serverDataService;
    private readonly LocalService localDataService;

    /// <summary>
    /// Replaced on each GetCurrentLocation call, so CancelRequest always targets the lookup that
    /// was started most recently.
    /// </summary>
    private CancellationTokenSource _cancelTokenSource;
    private bool _isCheckingLocation;


    private ObservableCollection<Booking> Bookings { get; set; }
    public BookingsPage(LocalService localService,ServerService serverService)
    {
        InitializeComponent();

        serverDataService = serverService;
        localDataService = localService;
        // Used only by ChangeStatusCommand for direct writes of bookings and workflow stamps.
        _db = new SQLite.SQLiteConnection(Constants.DatabasePath, true);
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // The sync is awaited before the local read, so the list is built only after the sync has
        // finished.
        await serverDataService.syncBookingDataAsync();
        await LoadDataAsync();

        var Profile = await localDataService.GetProfile();

        // if we have don't any data let's login the user/driver
        if (Profile == null)
        {
            await Shell.Current.GoToAsync(nameof(LoginPage));
        }
        else
        {
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                CurrentOnlineOffline = "Online";
            }
            else
            {
                CurrentOnlineOffline = "Offline";
            }

            NetworkStatus.Text = CurrentOnlineOffline;
            UserName.Text = Profile.UserName;
            CompanyName.Text = "Contoso Haulage";
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
    }

    private async void OnRefreshing(object sender, EventArgs e)
    {
        refreshview.IsRefreshing = true;
        try
        {
            await LoadDataAsync();
        }
        finally
        {
            refreshview.IsRefreshing = false;
        }

    }

    private async Task LoadDataAsync()
    {
        // Builds a new collection and reassigns ItemsSource each time, so every reload replaces
        // the list instead of editing the previous one.
        var outp = await localDataService.GetAllBookings();


        Bookings = new ObservableCollection<Booking>(outp);


        listView.ItemsSource = Bookings;





    }
    private async void ChangeStatusCommand(object sender, EventArgs e)
    {
        // Example: a booking at order 2 looks up workflow steps 2 and 3, takes its colours and
        // statuses from step 3, and records a stamp at order 2 with the current position. The
        // navigation choice below uses step 2, the step the driver has just finished.
        var current = await GetCurrentLocation();

        var dblLat = current.CurrentLat;
        var dblLng = current.CurrentLng;
        var dblAlt = current.CurrentAlt;



        // The selected list item is the booking acted on, so the sender must be the ListView.
        var booking = (Booking)((ListView)sender).SelectedItem;

        var statusorder = booking.BookingStatusOrder;

        var nextbookingstatusorder = statusorder + 1;

        var workflowaccept = await localDataService.GetWorkflow(statusorder);

        var workflow = await localDataService.GetWorkflow(nextbookingstatusorder);

        booking.BookingStatusOrder = nextbookingstatusorder;

        booking.BookingColour = workflow.workFlowcolour;
        booking.BookingTextColour = workflow.workFlowTextColour;
        booking.BookingStatus = workflow.workFlowAdminStatus;
        booking.BookingDriverStatus = workflow.workFlowDriverStatus;
        // Reaching the step whose admin status is Completed also closes the booking and releases
        // it from the driver.
        if (workflow.workFlowAdminStatus == "Completed")
        {
            booking.BookingOpenClosed = "closed";
            booking.WithDriver = "no";

        }

        _db.Update(booking);

        var stamp = new WorkFlowStamp();

        stamp.postime = DateTimeOffset.Now;
        stamp.poslat = dblLat;
        stamp.poslng = dblLng;
        stamp.PrimaryId = booking.Id;
        stamp.WorkFlowOrder = statusorder;

        _db.Insert(stamp);


        // The sync starts only after both local writes have been made.
        await serverDataService.syncBookingDataAsync();

        // Both branches open the asset confirmation page with the updated booking, and any other
        // step only reloads the list.
        if (workflowaccept.workFlowDriverStatus == "To Accept")
        {
            await Shell.Current.GoToAsync(nameof(AssetConfirmPage), true,
                       new Dictionary<string, object>
                       {
                                {"Booking", booking },
                       });
        }
        else if (workflowaccept.workFlowDriverStatus == "When Loaded")
        {
            await Shell.Current.GoToAsync(nameof(AssetConfirmPage), true,
                      new Dictionary<string, object>
                      {
                                {"Booking", booking },
                      });
        }
        else
        {
            await LoadDataAsync();
        }


    }


    private async void OpenBooking(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync(nameof(BookingsDetailPage), true,
            new Dictionary<string, object>
            {
                {"Booking", (sender as BindableObject).BindingContext as Booking },
            });
    }

    /// <summary>
    /// On any failure, including a timeout, cancellation or no permission, the location comes back
    /// as 0, 0, 0 instead of throwing. A stamp may therefore hold 0 as latitude and longitude. A fix
    /// without an altitude keeps its position, with altitude 0.
    /// </summary>
    public async Task<CurrentLocation> GetCurrentLocation()
    {
        var newcurrent = new CurrentLocation();
        try
        {
            _isCheckingLocation = true;

            GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));

            _cancelTokenSource = new CancellationTokenSource();

            Location location = await Geolocation.Default.GetLocationAsync(request, _cancelTokenSource.Token);

            if (location != null)
            {
                Console.WriteLine($"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}");
            }

            newcurrent.CurrentLat = location.Latitude;
            newcurrent.CurrentLng = location.Longitude;
            newcurrent.CurrentAlt = location.Altitude ?? 0;

        }
        catch (Exception)
        {
            newcurrent.CurrentLat = 0;
            newcurrent.CurrentLng = 0;
            newcurrent.CurrentAlt = 0;


        }
        finally
        {
            // Cleared in finally, so CancelRequest stops acting once the lookup ends, whether it
            // succeeded or failed.
            _isCheckingLocation = false;
        }
        return newcurrent;
    }


    public void CancelRequest()
    {
        // Cancels only while a lookup is running and not already cancelled; otherwise it does
        // nothing.
        if (_isCheckingLocation && _cancelTokenSource != null && !_cancelTokenSource.IsCancellationRequested)
            _cancelTokenSource.Cancel();
    }

    private async void uploadBookingsData(object sender, EventArgs e)
    {

        // Same sync-then-reload order as navigating to the page, but without the profile check.
        await serverDataService.syncBookingDataAsync();

        await LoadDataAsync();
    }
}
