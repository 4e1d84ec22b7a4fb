using ralmemex.Models;
using ralmemex.Services;
using Microsoft.Maui.Networking;
using SQLite;

namespace ralmemex.Views;

[QueryProperty(nameof(BookingAttachments), nameof(BookingAttachments))]
public partial class NotesDetailPage : ContentPage
{
	public string SelectedVehicleStr { get; set; }
    BookingAttachments bookingattachments;
    /// <summary>
    /// Shell fills this from the query parameter of the same name before OnNavigatedTo runs.
    /// </summary>
    public BookingAttachments BookingAttachments
	{
		get => bookingattachments;
		set
		{
			bookingattachments = value;
		}
	}

    public string CurrentOnlineOffline { get; set; } = "Offline";

    private readonly LocalService localDataService;
    private readonly SQLiteAsyncConnection _db;

    public NotesDetailPage(LocalService LocalService)
	{
		InitializeComponent();

        localDataService = LocalService; 

        BindingContext = this;

        _db = new SQLiteAsyncConnection(Constants.DatabasePath, storeDateTimeAsTicks: true);

    }

    /// <summary>
    /// This runs on every navigation to the page, so the labels and the image are reloaded each
    /// time.
    /// </summary>
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        // parent call to event
        base.OnNavigatedTo(args);

        // find the BookingAttachments Id from Query Property
        var attachmentId = bookingattachments.Id;

        // loading user profile
        var profile = await localDataService.GetProfile();

        // initialise network status
        var current = Connectivity.Current.NetworkAccess;
        CurrentOnlineOffline = "Offline";

        // show network network status text
        if (current == NetworkAccess.Internet)
        {
            // aware that we're online
            NetworkStatus.Text = "Online";
        }
        else
        {
            // alert the user to being offline
            NetworkStatus.Text = "Offline";
        }

        // update page text element with user data
        UserName.Text = profile.UserName;
        CompanyName.Text = "Harbourline Transport";

        // load the attachment image from local storage
        var data = await localDataService.GetAttachment(attachmentId);

        byte[] imageData= data.AttachedImage;

        // If the data is null or empty, the image keeps whatever Source it already had.
        if (imageData!= null && imageData.Length > 0)

        {
            // Convert the byte array to an image source
            var imageSource = ImageSource.FromStream(() => new MemoryStream(imageData));
            // Set the image source to your image control
            attachedimage.Source = imageSource;
        }

    }

    private async void OnCloseButtonClicked(object sender, EventArgs e)
    {
        // This pops the page and returns to the one beneath it on the stack.
        await Navigation.PopAsync();
    }

}
