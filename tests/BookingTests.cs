/*
 * Exercises the booking list, the asset and load confirmation pages, the booking detail page and
 * the attachment pages by driving the host with commands and reading the SQLite database the app
 * writes. The constructor logs in with admin data and opens the Bookings tab, so every test starts
 * on the list with bookings 101 to 104 loaded. Screen returns a text dump of the current page, and
 * Picked reads a picker's selection. Tests change rows directly in the database, then pull or tap
 * Refresh so the list reads them again.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Storage;
using ralmemex.Models;
using ralmemex.Views;
using Xunit;

namespace ralmemex.Tests;

public class BookingTests : AppTest
{
    public BookingTests()
    {
        LoginWithAdminData();
        Run("tab Bookings");
    }

    string Screen()
    {
        // Clearing first means the returned text holds only the dump written by this show, not
        // earlier console output.
        console.GetStringBuilder().Clear();
        Run("show");
        return console.ToString();
    }

    /// <summary>
    /// Gives the selected item's text, or null when SelectedIndex is -1 (nothing picked); the
    /// pattern variable lets the picker be looked up once.
    /// </summary>
    string Picked(string picker) => host.Named<Picker>(picker) is var p && p.SelectedIndex >= 0 ? p.Items[p.SelectedIndex] : null;

    [Fact]
    public void BookingsTabListsTheDriversBookingsAndReloadsThem()
    {
        // Row 0 is booking 101, listed with its step, detail, Open button and colour.
        Assert.Contains("row 0: To Accept | Pickup Depot A -> Site B, excavator | [Open] | colour #EB6532", Screen());

        // Setting WithDriver to 'no' takes booking 104 off the list once pulled, so no fourth row
        // is shown.
        Db.Execute("UPDATE Booking SET WithDriver = 'no' WHERE Id = 104");
        Run("pull");
        Assert.DoesNotContain("row 3:", Screen());

        // The local edit must survive Refresh, so row 0 then shows the changed detail.
        Db.Execute("UPDATE Booking SET MAUIBookingDetail = 'new detail' WHERE Id = 101");
        Run("tap Refresh");
        Assert.Contains("row 0: To Accept | new detail |", Screen());
    }

    [Fact]
    public void AcceptingStampsTheStepAndConfirmsTheAssets()
    {
        // A fix without an altitude.
        Run("gps 1.5 2.5", "row 0");
        // Row 0 (To Accept) opens the asset confirmation page with its pickers set to the
        // booking's stored assets; booking 101 has no dolly, so Picked returns null.
        Assert.IsType<AssetConfirmPage>(host.CurrentPage);
        Assert.Equal(new[] { "TRK01", "TRL01", null }, new[] { Picked("VehiclePicker"), Picked("TrailerPicker"), Picked("DollyPicker") });

        // Swapping the vehicle and adding a dolly, then saving, gives the new step and colours and
        // stores the chosen assets.
        Run("pick VehiclePicker TRK03", "pick DollyPicker DOL02", "tap SaveAssetConfirmButton");
        Assert.IsType<BookingsPage>(host.CurrentPage);
        var booking = Db.Find<Booking>(101);
        Assert.Equal(new[] { "Accepted", "To Pickup", "#F2A93B", "#000000" },
            new[] { booking.BookingStatus, booking.BookingDriverStatus, booking.BookingColour, booking.BookingTextColour });
        Assert.Equal(new[] { "TRK03", "TRL01", "DOL02" }, new[] { booking.Vehicle, booking.Trailer, booking.Dolly });
        // Exactly one stamp is written: step 1 of booking 101, at the latitude and longitude set
        // by the gps command.
        var stamp = Db.Table<WorkFlowStamp>().Single();
        Assert.Equal((101, 1, 1.5, 2.5), (stamp.PrimaryId, stamp.WorkFlowOrder, stamp.poslat, stamp.poslng));
    }

    [Fact]
    public void AssetConfirmationAsksForEachMissingAssetAndCloseKeepsTheBooking()
    {
        // Each save stops at the first missing asset and alerts it: vehicle, then trailer after
        // TRK02 is picked, then dolly after TRL02; Close then leaves the page.
        Db.Execute("UPDATE Booking SET Vehicle = NULL, Trailer = NULL WHERE Id = 101");
        Run("pull", "row 0", "tap SaveAssetConfirmButton", "pick VehiclePicker TRK02", "tap SaveAssetConfirmButton",
            "pick TrailerPicker TRL02", "tap SaveAssetConfirmButton", "tap CloseBookingButton");
        Assert.Equal(new[] { "No Vehicle Selected", "No Trailer Selected", "No Dolly Selected" }, host.Alerts);
        Assert.IsType<BookingsPage>(host.CurrentPage);
        var booking = Db.Find<Booking>(101);
        // The status reads Accepted although no save went through, while the vehicle and trailer
        // picked before Close are not stored.
        Assert.Equal(new[] { "Accepted", null, null }, new[] { booking.BookingStatus, booking.Vehicle, booking.Trailer });
    }

    [Fact]
    public void LeavingWhenLoadedConfirmsTheLoad()
    {
        // Row 2 is booking 103, whose step opens the load confirmation page with the vehicle
        // picker hidden.
        Run("row 2");
        Assert.False(host.Named<Picker>("VehiclePicker").IsVisible);
        Run("tap SaveLoadedConfirmButton");
        var booking = Db.Find<Booking>(103);
        Assert.Equal(new[] { "Loaded", "To Dropoff", "confirmed" }, new[] { booking.BookingStatus, booking.BookingDriverStatus, booking.LoadConfirmation });
        Assert.IsType<BookingsPage>(host.CurrentPage);
    }

    [Fact]
    public void OtherStepsMoveOnInTheListAndCompletedLeavesIt()
    {
        // Row 1 (booking 102) moves on in place: no page opens and the same row shows When Loaded
        // in a new colour.
        Run("row 1");
        Assert.IsType<BookingsPage>(host.CurrentPage);
        Assert.Contains("row 1: When Loaded | Pickup Yard C -> Site D, roller | [Open] | colour #F7D046", Screen());

        // Row 3 (booking 104) completes it: the booking is closed and set WithDriver 'no', so it
        // leaves the list.
        Run("row 3");
        var booking = Db.Find<Booking>(104);
        Assert.Equal(new[] { "Completed", "closed", "no" }, new[] { booking.BookingStatus, booking.BookingOpenClosed, booking.WithDriver });
        Assert.DoesNotContain("row 3:", Screen());
        // One stamp per tapped row: step 2 for booking 102 and step 5 for booking 104.
        Assert.Equal(new[] { 2, 5 }, Db.Table<WorkFlowStamp>().Select(s => s.WorkFlowOrder));
    }

    [Fact]
    public void DetailShowsTheBookingAndSaveStoresTheEdits()
    {
        Db.Execute("UPDATE Booking SET CompletionNotes = 'gate 7' WHERE Id = 102");
        // 'tap 1 Open' presses the Open button of row 1, booking 102, after the pull has read the
        // stored note.
        Run("pull", "tap 1 Open");
        Assert.Equal(new[] { "To Pickup", "Pickup Yard C -> Site D, roller", "gate 7", "TRK02" }, new[] {
            host.Named<Label>("DisplayedTitle").Text, host.Named<Label>("DisplayedDescription").Text,
            host.Named<Entry>("CompletionNotes").Text, Picked("VehiclePicker") });
        Assert.False(host.Named<Button>("OpenSignature").IsVisible);

        // Every editable field is changed except the vehicle, which must keep its stored TRK02.
        Run("type CompletionNotes delivered", "pick TrailerPicker TRL02", "pick DollyPicker DOL01", "pick DelayTo 1 Hour",
            "type DelayToReason traffic", "pick DelayFrom .5 Hour", "type DelayFromReason rain", "tap SaveProductButton");
        Assert.IsType<BookingsPage>(host.CurrentPage);
        var b = Db.Find<Booking>(102);
        Assert.Equal(new[] { "delivered", "TRK02", "TRL02", "DOL01", "1 Hour", "traffic", ".5 Hour", "rain" },
            new[] { b.CompletionNotes, b.Vehicle, b.Trailer, b.Dolly, b.DelayTo, b.DelayToReason, b.DelayFrom, b.DelayFromReason });
    }

    [Fact]
    public void SavingAgainKeepsTheStoredDelays()
    {
        // Delays already stored must not be blanked by a save that leaves the delay pickers as
        // they were loaded.
        Db.Execute("UPDATE Booking SET DelayTo = '2 Hour', DelayToReason = 'traffic' WHERE Id = 102");
        Run("pull", "tap 1 Open", "tap SaveProductButton");
        var b = Db.Find<Booking>(102);
        Assert.Equal(new[] { "2 Hour", "traffic" }, new[] { b.DelayTo, b.DelayToReason });
    }

    [Fact]
    public void DetailCallsThePickupAndDropoffAndCloseLeaves()
    {
        // Each call button writes a DIALER line with the stored number; Close after typing a note
        // discards it.
        Run("tap 1 Open", "tap CallPickup", "tap CallDropoff", "type CompletionNotes unsaved", "tap CloseBookingButton");
        Assert.Contains("DIALER: calling 0400 555 666", console.ToString());
        Assert.Contains("DIALER: calling 0400 777 888", console.ToString());
        Assert.IsType<BookingsPage>(host.CurrentPage);
        Assert.Null(Db.Find<Booking>(102).CompletionNotes);
    }

    /// <summary>
    /// Inserts an attachment with id 9, then on the app's loop creates page T from the services,
    /// sets its BookingAttachments property by reflection and pushes it; Settle lets the navigation
    /// finish before the page is checked. T needs a public BookingAttachments property, or
    /// GetProperty returns null and SetValue throws.
    /// </summary>
    T Open<T>() where T : Page
    {
        Db.Insert(new BookingAttachments { Id = 9, Title = "delivery note", AttachedImage = new byte[] { 37, 80, 68, 70 } });
        host.Loop.Invoke(() =>
        {
            var page = ActivatorUtilities.CreateInstance<T>(host.Services);
            typeof(T).GetProperty("BookingAttachments").SetValue(page, Db.Find<BookingAttachments>(9));
            host.CurrentPage.Navigation.PushAsync(page);
        });
        host.Loop.Settle();
        return Assert.IsType<T>(host.CurrentPage);
    }

    [Fact]
    public void NotesDetailPageShowsTheStoredImage()
    {
        Open<NotesDetailPage>();
        // The image reads from a stream; Await runs the app loop until the stream task completes,
        // and the bytes must equal those inserted.
        var source = Assert.IsType<StreamImageSource>(host.Named<Image>("attachedimage").Source);
        var image = new MemoryStream();
        Await(() => source.Stream(CancellationToken.None)).CopyTo(image);
        Assert.Equal(new byte[] { 37, 80, 68, 70 }, image.ToArray());
    }

    [Fact]
    public void PdfDetailPageWritesTheFileAndPointsTheViewerAtIt()
    {
        Open<PDFDetailPage>();
        // The page writes the attachment to temp.pdf in the app data folder and points the web
        // view's viewer URL at that file path.
        var path = Path.Combine(FileSystem.AppDataDirectory, "temp.pdf");
        Assert.Equal(new byte[] { 37, 80, 68, 70 }, File.ReadAllBytes(path));
        var url = ((UrlWebViewSource)host.Named<WebView>("pdfview").Source).Url;
        Assert.StartsWith("file:///android_asset/pdfjs/web/viewer.html?file=", url);
        Assert.EndsWith(path, url);
    }
}
