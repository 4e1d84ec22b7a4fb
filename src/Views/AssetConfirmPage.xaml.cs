/*
 * Shows one booking and, based on its BookingStatus, lets the user either assign a vehicle,
 * trailer and dolly or confirm that it is loaded. OnNavigatedTo hides every control, then for
 * "Accepted" fills the three pickers from LocalService and preselects the booking's current fleet
 * numbers, and for "Loaded" shows only the load-confirmation label and button. The save and delete
 * handlers write to SQLite through the page's own connection and then pop the page. OnNavigatedTo
 * reads booking without a null check, so the query must supply it first.
 */
using ralmemex.Models;
using ralmemex.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SQLite;



namespace ralmemex.Views;

[QueryProperty(nameof(Booking), nameof(Booking))]
public partial class AssetConfirmPage : ContentPage
{
    Booking booking;
    private readonly LocalService localDataService;
    /// <summary>
    /// Opened in the constructor and used for every write and delete. LocalService is used here
    /// only to read the asset lists.
    /// </summary>
    readonly SQLiteConnection _db;

    public Booking Booking
	{
		get => booking;
        set
        {
            booking = value;
        }
	}

    public AssetConfirmPage(LocalService localservice)
    {
        this.InitializeComponent();
        localDataService = localservice;
        // Binding to the page itself lets the XAML bind to the page's own properties, such as
        // Booking.
        this.BindingContext = this;
        // In sqlite-net, the second argument true stores DateTime values as ticks.
        _db = new SQLiteConnection(Constants.DatabasePath, true);
    }
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Any status other than "Accepted" or "Loaded", including null, leaves all the controls
        // hidden.
        string SetStatus = booking.BookingStatus;

        vehiclelabel.IsVisible = false;
        VehiclePicker.IsVisible = false;
        trailerlabel.IsVisible = false ;
        TrailerPicker.IsVisible = false;
        dollylabel.IsVisible = false;
        DollyPicker.IsVisible = false;
        ConfirmLoadLabel.IsVisible = false; // Initially hidden
        SaveAssetConfirmButton.IsVisible = false;
        SaveLoadedConfirmButton.IsVisible = false;

        if(SetStatus == "Accepted")
        {
            IEnumerable<Asset> vehicles = await localDataService.GetAssetVehicles();
            ObservableCollection<Asset> Vehiclelist = new ObservableCollection<Asset>(vehicles);

            IEnumerable<Asset> trailers = await localDataService.GetAssetTrailers();
            ObservableCollection<Asset> Trailerlist = new ObservableCollection<Asset>(trailers);

            IEnumerable<Asset> dollys = await localDataService.GetAssetDollys();
            ObservableCollection<Asset> Dollylist = new ObservableCollection<Asset>(dollys);

            VehiclePicker.ItemsSource = Vehiclelist;
            TrailerPicker.ItemsSource = Trailerlist;
            DollyPicker.ItemsSource = Dollylist;
             
            vehiclelabel.IsVisible = true;
            VehiclePicker.IsVisible = true;
            trailerlabel.IsVisible = true;
            TrailerPicker.IsVisible = true;
            dollylabel.IsVisible = true;
            DollyPicker.IsVisible = true;
            ConfirmLoadLabel.IsVisible = false;
            SaveAssetConfirmButton.IsVisible = true;
            SaveLoadedConfirmButton.IsVisible = false;

            // Preselection matches on FleetNo. If the booking's vehicle is not in the list,
            // SelectedIndex stays -1, and saving will then ask for a vehicle.
            var VehiclefoundItem = Vehiclelist.FirstOrDefault(x => x.FleetNo == booking.Vehicle);
            if (VehiclefoundItem != null)
            {
                int index = Vehiclelist.IndexOf(VehiclefoundItem);
                VehiclePicker.SelectedIndex = index;
            }

            var TrailerfoundItem = Trailerlist.FirstOrDefault(x => x.FleetNo == booking.Trailer);
            if (TrailerfoundItem != null)
            {
                int index = Trailerlist.IndexOf(TrailerfoundItem);
                TrailerPicker.SelectedIndex = index;
            }

            var DollyfoundItem = Dollylist.FirstOrDefault(x => x.FleetNo == booking.Dolly);
            if (DollyfoundItem != null)
            {
                int index = Dollylist.IndexOf(DollyfoundItem);
                DollyPicker.SelectedIndex = index;
            }
        }
        if (SetStatus == "Loaded")
        {
            vehiclelabel.IsVisible = false;
            VehiclePicker.IsVisible = false;
            trailerlabel.IsVisible = false;
            TrailerPicker.IsVisible = false;
            dollylabel.IsVisible = false;
            DollyPicker.IsVisible = false;
            ConfirmLoadLabel.IsVisible = true; 
            SaveAssetConfirmButton.IsVisible = false;
            SaveLoadedConfirmButton.IsVisible = true;
        }
    }
    async void OnSaveButtonConfirmClicked(object sender, EventArgs e)
    {
        // This sets only LoadConfirmation; BookingStatus is left unchanged.
        booking.LoadConfirmation = "confirmed";
        _db.Update(booking);
        await Navigation.PopAsync();
    }
    async void OnSaveButtoAssetConfirmClicked(object sender, EventArgs e)
    {
        // Picker.Items holds the pickers' display strings. Those strings, not the Asset objects,
        // are what get written to the booking.
        string Vehiclevalue = VehiclePicker.SelectedIndex == -1 ? null : VehiclePicker.Items[VehiclePicker.SelectedIndex];
        string Trailervalue = TrailerPicker.SelectedIndex == -1 ? null : TrailerPicker.Items[TrailerPicker.SelectedIndex];
        string dollyvalue = DollyPicker.SelectedIndex == -1 ? null : DollyPicker.Items[DollyPicker.SelectedIndex];
        // The checks run in order: vehicle, then trailer, then dolly. The first missing choice
        // shows an alert and returns before anything is saved.
        if (Vehiclevalue == null)
        {
            await DisplayAlert("Asset Confirmation", "No Vehicle Selected", "Ok");
            return;
        }
        if (Trailervalue == null)
        {
            await DisplayAlert("Asset Confirmation", "No Trailer Selected", "Ok");
            return;
        }
        if (dollyvalue == null)
        {
            await DisplayAlert("Asset Confirmation", "No Dolly Selected", "Ok");
            return;
        }
        booking.Vehicle = Vehiclevalue;
        booking.Trailer = Trailervalue;
        booking.Dolly = dollyvalue;
        // sqlite-net Update finds the row by primary key and overwrites all of its columns with
        // the current object's values.
        _db.Update(booking);
        
        await Navigation.PopAsync();
    }
    async void OnDeleteButtonClicked(object sender, EventArgs e)
    {
        // This removes the row by primary key. The in-memory booking object is not cleared.
        _db.Delete(booking);

        await Navigation.PopAsync();
    }
    async void OnCloseButtonClicked(object sender, EventArgs e)
    {
        await Navigation.PopAsync();

    }
    /// <summary>
    /// Formats the device's last known position as text. It returns "None" when there is no cached
    /// fix or when the lookup throws.
    /// </summary>
    public async Task<string> GetCachedLocation()
    {
        try
        {
            var location = await Geolocation.Default.GetLastKnownLocationAsync();
            if (location != null)
            {
                return $"Latitude: {location.Latitude}, Longitude: {location.Longitude}, Altitude: {location.Altitude}";
            }
        }
        catch (Exception)
        {
        }
        return "None";
    }
}
