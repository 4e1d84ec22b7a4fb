/*
 * Tests the exchange with the portal and the alerts server: login, admin data, booking round
 * trips, faults, work stamps and booking items, and what stays stored when the portal is stopped
 * or the network is off. Tests read the app's database directly, and Await calls ServerService
 * methods on the app's loop until their task completes.
 */
using Microsoft.Maui.Storage;
using ralmemex.Models;
using ralmemex.Views;
using Xunit;

namespace ralmemex.Tests;

public class SyncTests : AppTest
{
    [Fact]
    public void LoginStoresTheProfileAndOpensTheDashboard()
    {
        Login();
        Assert.IsType<DashboardPage>(host.CurrentPage);
        Assert.Equal("U1", Db.Table<Profile>().Single().UserId);
        // Login also sets hasAuth in secure storage to 'true'.
        Assert.Equal("true", Await(() => SecureStorage.Default.GetAsync("hasAuth")));
    }

    [Fact]
    public void LoginWithWrongPasswordFails()
    {
        Login("wrong");
        Assert.Equal(new[] { "Login Failed! Please try again" }, host.Alerts);
        // A failed login stores no profile.
        Assert.Empty(Db.Table<Profile>());
    }

    [Fact]
    public void UploadAdminDataLoadsTheAdminTablesAndOffersStartWork()
    {
        LoginWithAdminData();
        Assert.Equal(7, Db.Table<Asset>().Count());
        Assert.Equal(6, Db.Table<WorkFlow>().Count());
        Assert.Equal(5, Db.Table<Checklist>().Count());
        Assert.Equal(3, Db.Table<Keyword>().Count());
        Assert.True(host.Named<Button>("startwork").IsVisible);
        // After the upload, startwork is offered and UploadAdmin is hidden.
        Assert.False(host.Named<Button>("UploadAdmin").IsVisible);
    }

    [Fact]
    public void BookingChangesArePostedAndComeBack()
    {
        LoginWithAdminData();
        Run("tab Bookings");
        Assert.Equal(new[] { 101, 102, 103, 104 }, Db.Table<Booking>().Select(b => b.Id).OrderBy(id => id));

        // Refresh posts this local edit, and the bookings that come back keep it, still four rows.
        Db.Execute("UPDATE Booking SET CompletionNotes = ? WHERE Id = 101", "gate code 42");
        Run("tap Refresh");
        Assert.Equal("gate code 42", Db.Find<Booking>(101).CompletionNotes);
        Assert.Equal(4, Db.Table<Booking>().Count());
    }

    [Fact]
    public void FaultsReachTheAlertsServerAndAreCleared()
    {
        Login();
        Db.Insert(new Fault { Vehicle = "TRK01", Priority = "Red", FaultDetail = "brakes squeal", UserName = "driver1" });
        // The stored fault is sent, logged by the alerts server and deleted, and the call returns
        // Success.
        Assert.Equal("Success", Await(Server.syncFaultsAsync));
        Assert.Contains("vehicle TRK01, priority Red: brakes squeal", console.ToString());
        Assert.Empty(Db.Table<Fault>());
    }

    [Fact]
    public void WorkStampsArePostedAndTheLogComesBack()
    {
        LoginWithAdminData();
        Run("tap startwork");
        // Start work posts its stamp, leaving StampHours empty, and the log comes back with one
        // startwork entry.
        Assert.Empty(Db.Table<StampHours>());
        Assert.Equal("startwork", Db.Table<StampHoursLog>().Single().title);
    }

    [Fact]
    public void BookingItemsOfTheDriversBookingsAreStored()
    {
        LoginWithAdminData();
        Run("tab Bookings");
        // Booking items for user U1 are fetched and stored: five rows.
        Assert.Equal("Success", Await(() => Server.GetBookingItemsAsync("U1")));
        Assert.Equal(5, Db.Table<BookingItems>().Count());
    }

    [Fact]
    public void NothingIsClearedWhenThePortalCannotBeReached()
    {
        LoginWithAdminData();
        Run("tab Bookings");
        Db.Insert(new Fault { Vehicle = "TRK01", Priority = "Red", FaultDetail = "flat tyre" });
        Db.Execute("UPDATE Booking SET CompletionNotes = ? WHERE Id = 101", "unsent note");
        // With the portal stopped, the calls below fail.
        portal.StopAsync().Wait();

        // The failed send returns Error and keeps the fault.
        Assert.Equal("Error", Await(Server.syncFaultsAsync));
        Assert.Single(Db.Table<Fault>());
        // Refresh and start work still run: the unsent note stays and the stamp waits in
        // StampHours.
        Run("tap Refresh", "tab Dashboard", "tap startwork");
        Assert.Equal("unsent note", Db.Find<Booking>(101).CompletionNotes);
        Assert.Equal("startwork", Db.Table<StampHours>().Single().WorkType);
    }

    [Fact]
    public void NothingIsSentWhileTheNetworkIsOff()
    {
        LoginWithAdminData();
        Run("tab Bookings", "network off");
        Db.Insert(new Fault { Vehicle = "TRK01", Priority = "Red", FaultDetail = "flat tyre" });
        Db.Execute("UPDATE Booking SET CompletionNotes = ? WHERE Id = 101", "offline note");

        // With the network off, syncFaultsAsync returns Success but sends nothing, so the fault
        // stays stored.
        Assert.Equal("Success", Await(Server.syncFaultsAsync));
        Run("tap Refresh");
        Assert.DoesNotContain("flat tyre", console.ToString());
        Assert.Single(Db.Table<Fault>());
        Assert.Equal("offline note", Db.Find<Booking>(101).CompletionNotes);
        // Refresh neither loses the local note nor changes the four bookings.
        Assert.Equal(4, Db.Table<Booking>().Count());
    }
}
