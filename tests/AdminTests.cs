/*
 * Drives the Admin tab through text commands and checks its labels, the alerts it raises and the
 * database it changes. LoginWithAdminData logs in as driver1, uploads the admin data and clears
 * that alert, so host.Alerts then holds only the alerts raised later in each test.
 */
using ralmemex.Models;
using Xunit;

namespace ralmemex.Tests;

public class AdminTests : AppTest
{
    [Fact]
    public void AdminTabShowsTheNetworkTheDriverAndTheVersion()
    {
        LoginWithAdminData();
        Run("network off", "tab Admin");
        Assert.Equal(new[] { "Offline", "driver1", "Version No: 4" },
            new[] { "NetworkStatus", "UserName", "SystemVersion" }.Select(name => host.Named<Label>(name).Text));
    }

    [Fact]
    public void UploadButtonsReloadTheAdminAndBookingData()
    {
        LoginWithAdminData();
        Run("tab Admin");
        // Asset is emptied directly in the database so the upload is seen to refill it, with seven
        // rows.
        Db.Execute("DELETE FROM Asset");
        Run("tap Upload Admin Data", "tap Upload Booking Data");
        Assert.Equal(7, Db.Table<Asset>().Count());
        Assert.Equal(new[] { 101, 102, 103, 104 }, Db.Table<Booking>().Select(b => b.Id).OrderBy(id => id));
        Assert.Equal(new[] { "Admin Data Uploaded", "Bookings Data Uploaded" }, host.Alerts);
    }

    [Fact]
    public void ClearDataEmptiesEveryTableItNames()
    {
        LoginWithAdminData();
        // Opening row 1 on the Bookings tab writes a work-flow stamp, so the clear has app data to
        // remove.
        Run("tab Bookings", "row 1", "tab Admin");
        Db.Insert(new Fault { FaultDetail = "flat tyre" });
        Run("tap Clear Data");
        Assert.Equal("All Data Cleared", host.Alerts.Last());
        foreach (var table in new[] { "Asset", "Booking", "BookingItems", "ChecklistData", "Checklist", "Error", "Fault", "Keyword",
                     "Profile", "Signature", "StampHours", "WorkFlow", "WorkFlowStamp", "StampHoursLog" })
            Assert.Equal(0, Db.ExecuteScalar<int>($"SELECT COUNT(*) FROM {table}"));
    }
}
