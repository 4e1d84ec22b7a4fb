/*
 * Shows one booking for a driver to review and edit, filled from the Booking query parameter that
 * Shell navigation assigns. Once the page is shown, it loads vehicle, trailer and dolly assets
 * from LocalService into three pickers, preselects the ones whose FleetNo matches the booking, and
 * shows the profile's user name and the network state. Save copies the edited fields back onto the
 * same Booking object, writes it to the SQLite database through the page's own connection, then
 * navigates back; Delete removes the row instead. Other handlers dial the pickup or dropoff phone
 * or pass the booking on to the signature page.
 */
using ralmemex.Models;
using ralmemex.Services;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.ApplicationModel.Communication;
using System.Collections.ObjectModel;
using System.Linq;

namespace ralmemex.Views;

[QueryProperty(nameof(Booking), nameof(Booking))]
public partial class BookingsDetailPage : ContentPage
{
    Booking booking;

    public string SelectedVehicleStr { get; set; }

    private readonly LocalService localDataService;
    /// <summary>
    /// A separate connection opened on the same database path; save and delete go through it rather
    /// than through LocalService.
    /// </summary>
    private readonly SQLite.SQLiteConnection _db;

    public Booking Booking
    {
        get => booking;
        // Assigning through this setter also pushes the status, detail, notes and delay reasons
        // into the controls, so they show the booking as soon as the query parameter arrives.
        set
        {
            booking = value;
            DisplayedTitle.Text = booking.BookingDriverStatus;
            DisplayedDescription.Text = booking.MAUIBookingDetail;
            CompletionNotes.Text = booking.CompletionNotes;
            DelayToReason.Text = booking.DelayToReason;
            DelayFromReason.Text = booking.DelayFromReason;

        }
    }

    

    public BookingsDetailPage(LocalService LocalService)
	{
		InitializeComponent();
        localDataService = LocalService;
        this.BindingContext = this; // This is crucial for bindings to work.
        _db = new SQLite.SQLiteConnection(Constants.DatabasePath);
   
    }

    /// <summary>
    /// Depends on booking already being set from the navigation query, since the preselection below
    /// reads its Vehicle, Trailer, Dolly and delay fields.
    /// </summary>
    protected async override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        var AllVehicles = await localDataService.GetAssetVehicles();
        var Vehiclelist = new ObservableCollection<Asset>(AllVehicles);

        var AllTrailers = await localDataService.GetAssetTrailers();
        var Trailerlist = new ObservableCollection<Asset>(AllTrailers);

        var AllDollys = await localDataService.GetAssetDollys();
        var Dollylist = new ObservableCollection<Asset>(AllDollys);




        VehiclePicker.ItemsSource = Vehiclelist;
        TrailerPicker.ItemsSource = Trailerlist;
        DollyPicker.ItemsSource = Dollylist;




        var profile = await localDataService.GetProfile();




        // Only full Internet access counts as online; any other access level, such as local or
        // constrained, is shown as Offline.
        if (Microsoft.Maui.Networking.Connectivity.Current.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
        {
            NetworkStatus.Text = "Online";

        }
        else
        {
            NetworkStatus.Text = "Offline";

        }

        UserName.Text = profile.UserName;
        CompanyName.Text = "Northwind Heavy Haulage";

        // Selection is by position in the same list given to the picker, so the index found here
        // lines up with the picker's entries; with no FleetNo match the picker keeps whatever
        // selection it already had.
        var vehicleToSelect = Vehiclelist.FirstOrDefault(x => x.FleetNo == booking.Vehicle);
        if (vehicleToSelect != null)
        {
            int index = Vehiclelist.IndexOf(vehicleToSelect);
            VehiclePicker.SelectedIndex = index;
        }

        var trailerToSelect = Trailerlist.FirstOrDefault(x => x.FleetNo == booking.Trailer);
        if (trailerToSelect != null)
        {
            int index = Trailerlist.IndexOf(trailerToSelect);
            TrailerPicker.SelectedIndex = index;
        }

        var dollyToSelect = Dollylist.FirstOrDefault(x => x.FleetNo == booking.Dolly);
        if (dollyToSelect != null)
        {
            int index = Dollylist.IndexOf(dollyToSelect);
            DollyPicker.SelectedIndex = index;
        }
        // Matches on item text; IndexOf gives -1 when the stored value is not one of the items,
        // which leaves the picker with no selection.
        DelayTo.SelectedIndex = DelayTo.Items.IndexOf(booking.DelayTo);
        DelayFrom.SelectedIndex = DelayFrom.Items.IndexOf(booking.DelayFrom);

        // Hide the Signature button
        OpenSignature.IsVisible = false;
    }

    async void OnSaveButtonClicked(object sender, EventArgs e)
    {
        var CompletionNotesTxt = CompletionNotes.Text;

        // Each picker yields its displayed text for the chosen entry, or null when SelectedIndex
        // is -1, so a picker with nothing selected clears that field on save.
        string SelectedVehicle = (VehiclePicker.SelectedIndex == -1) ? null : VehiclePicker.Items[VehiclePicker.SelectedIndex];
        string SelectedTrailer = (TrailerPicker.SelectedIndex == -1) ? null : TrailerPicker.Items[TrailerPicker.SelectedIndex];
        string SelectedDolly = (DollyPicker.SelectedIndex == -1) ? null : DollyPicker.Items[DollyPicker.SelectedIndex];
        string SelectedDelayTo = (DelayTo.SelectedIndex == -1) ? null : DelayTo.Items[DelayTo.SelectedIndex];
        string SelectedDelayToReasonTxt = DelayToReason.Text;
        string SelectedDelayFrom = (DelayFrom.SelectedIndex == -1) ? null : DelayFrom.Items[DelayFrom.SelectedIndex];
        string SelectedDelayFromReasonTxt = DelayFromReason.Text;



        booking.CompletionNotes = CompletionNotesTxt;
        booking.Vehicle= SelectedVehicle;
        booking.Trailer= SelectedTrailer;
        booking.Dolly=SelectedDolly;
        booking.DelayTo=SelectedDelayTo;
        booking.DelayToReason= SelectedDelayToReasonTxt;
        booking.DelayFrom=SelectedDelayFrom;
        booking.DelayFromReason = SelectedDelayFromReasonTxt;
      

        // sqlite-net locates the row to update by the booking's primary key, so the edited object
        // must still carry the key it was loaded with.
        _db.Update(booking);
        await Navigation.PopAsync();
    }
    async void OnDeleteButtonClicked(object sender, EventArgs e)
    {
        _db.Delete(booking);
        await Navigation.PopAsync();
    }

    async void OnCloseButtonClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }
    public async Task<string>GetCachedLocation()
    {
        try
        {
            Location location = await Geolocation.Default.GetLastKnownLocationAsync();

            if (location != null)
                return $"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}";
        }
        catch (Exception ex)
        {
            // Unable to get location
        }

        return "None";
    }

    async void OpenSignatureButtonClicked(object sender, EventArgs e)
    {

        // The key "Booking" names the parameter handed to the signature route together with the
        // current booking object.
        var navigationParameter = new Dictionary<string, object>
            {
            { "Booking",  booking}
            };
        await Shell.Current.GoToAsync("SignaturePage", true, navigationParameter);
    }

    void OpenPhotoButtonClicked(object sender, EventArgs e)
    {

    }

    void OnCallDropoffClicked(object sender, EventArgs e)
    {
        string textToShare = booking.BookingDropoffPhone;
        // On platforms without dialer support the tap does nothing.
        if (PhoneDialer.Default.IsSupported)
            PhoneDialer.Default.Open(textToShare);
    }
    void OnCallPickupClicked(object sender, EventArgs e)
    {
        string textToShare = booking.BookingPickupPhone;
        if (PhoneDialer.Default.IsSupported)
            PhoneDialer.Default.Open(textToShare);
    }
}
