/*
 * Tests the dashboard's shift controls: start and end of work, breaks, overnight breaks, logout
 * and the next-break warning. Profile reads the single stored profile afresh each time.
 * ChangeProfile writes a changed profile and switches tabs so the dashboard reloads it, which lets
 * tests make a break look longer or the next break nearer without waiting. StartShift leaves a
 * started shift with its prestart answered, and Lines counts console lines with a given start for
 * the break timer and the beeps.
 */
using Microsoft.Maui.Storage;
using ralmemex.Models;
using ralmemex.Views;
using Xunit;

namespace ralmemex.Tests;

public class ShiftTests : AppTest
{
    Profile Profile => Db.Table<Profile>().Single();

    string Text(string name) => host.Named<Button>(name).Text;

    int Lines(string start) => console.ToString().Split('\n').Count(line => line.StartsWith(start));

    /// <summary>
    /// Keeps this fixed order, so assertions compare both which buttons are visible and their
    /// order.
    /// </summary>
    string[] VisibleButtons() => new[] { "UploadAdmin", "startwork", "breakon", "breakoff", "overnightbreakon", "overnightbreakoff", "endwork", "logout", "Faults" }
        .Where(name => host.Named<Button>(name).IsVisible).ToArray();

    // Starts work and answers the prestart, back on the dashboard.
    void StartShift()
    {
        LoginWithAdminData();
        Run("tap startwork", "pick VehiclePicker TRK01", "tap StartPrestartButton", "tap Yes", "tap Yes", "tap Yes");
    }

    // Stores a changed profile and lets the dashboard read it again, as it does when it is shown.
    void ChangeProfile(Action<Profile> change)
    {
        var profile = Profile;
        change(profile);
        Db.Update(profile);
        Run("tab Bookings", "tab Dashboard");
    }

    [Fact]
    public void StartWorkStampsThePositionRunsTheTimersAndOpensThePrestart()
    {
        LoginWithAdminData();
        // The gps command sets the position that the startwork log entry carries in its tooltip.
        Run("gps -27.4698 153.0251", "tap startwork");
        Assert.IsType<PrestartPage>(host.CurrentPage);
        var profile = Profile;
        Assert.Equal("startwork", profile.WorkStatus);
        // The first break falls due 300 minutes after work started.
        Assert.Equal(profile.WorkStarted.Value.AddMinutes(300), profile.NextBreak);
        Assert.Equal("startwork at -27.4698,153.0251", Db.Table<StampHoursLog>().Single().tooltip);

        Run("back");
        // Back on the dashboard the timers tick to 04:59 left and 00:00 worked; RunUntil gives
        // false if they never show these texts.
        Assert.True(host.Loop.RunUntil(() => Text("NextBreakProgressButton") == "04:59" && Text("WorkProgressButton") == "00:00"));
        Assert.Equal(new[] { "breakon", "endwork", "Faults" }, VisibleButtons());
    }

    [Fact]
    public void ABreakIsStampedAndCreditedByItsLength()
    {
        StartShift();
        Run("tap breakon");
        Assert.Equal("breakon", Profile.WorkStatus);
        Assert.Equal(new[] { "breakoff", "Faults" }, VisibleButtons());

        // BreakLength holds the break's start time, so moving it 12 minutes back makes the break
        // 12 minutes long when it ends.
        ChangeProfile(p => p.BreakLength = DateTimeOffset.UtcNow.AddMinutes(-12));
        // Showing the dashboard again leaves one break timer running, not one more each time: one
        // loop passes at most every 500 ms.
        Run("tab Bookings", "tab Dashboard", "tab Bookings", "tab Dashboard");
        console.GetStringBuilder().Clear();
        Wait(2000);
        // Two seconds at one line per 500 ms gives about four lines; a second timer would push
        // past the upper bound of 5.
        Assert.InRange(Lines("1 BreakUpdateArc"), 1, 5);
        Run("tap breakoff");
        var profile = Profile;
        Assert.Equal("breakoff", profile.WorkStatus);
        // The 12-minute break credits 10, below 20, so NextBreak stays 300 minutes after the
        // unchanged window start, within one second.
        Assert.Equal(10, profile.RunningBreak);
        Assert.Equal(profile.WorkStartedBreak.Value.AddMinutes(300), profile.NextBreak.Value, TimeSpan.FromSeconds(1));
        Assert.Null(profile.BreakLength);
        // The log holds the three stamps in order of their start.
        Assert.Equal(new[] { "startwork", "breakon", "breakoff" }, Db.Table<StampHoursLog>().OrderBy(l => l.start).Select(l => l.title));
    }

    [Fact]
    public void BreakCreditRules()
    {
        StartShift();
        var shiftStart = Profile.WorkStartedBreak;
        // Runs one break of the given length by moving BreakLength back that many minutes before
        // ending it.
        void Break(int minutes)
        {
            Run("tap breakon");
            ChangeProfile(p => p.BreakLength = DateTimeOffset.UtcNow.AddMinutes(-minutes));
            Run("tap breakoff");
        }

        // Under 10 minutes adds nothing; 10 to 20 adds 10; the window stays from the last reset.
        Break(5);
        Assert.Equal(0, Profile.RunningBreak);
        Break(15);
        Assert.Equal(10, Profile.RunningBreak);
        Assert.Equal(shiftStart, Profile.WorkStartedBreak);
        Assert.Equal(shiftStart.Value.AddMinutes(300), Profile.NextBreak.Value, TimeSpan.FromSeconds(1));

        // Reaching 20 credited resets the count and gives 300 minutes from now.
        Break(10);
        // 10 credited from the 15-minute break plus 10 now reaches 20, so the count drops to 0 and
        // the window starts again.
        Assert.Equal(0, Profile.RunningBreak);
        Assert.True(Profile.WorkStartedBreak > shiftStart);
        Assert.Equal(Profile.WorkStartedBreak.Value.AddMinutes(300), Profile.NextBreak.Value, TimeSpan.FromSeconds(1));

        // Over 20 minutes credits 20 at once.
        var reset = Profile.WorkStartedBreak;
        Break(21);
        // 21 minutes credits 20 at once, so the count resets to 0 again.
        Assert.Equal(0, Profile.RunningBreak);
        Assert.True(Profile.WorkStartedBreak > reset);
    }

    [Fact]
    public void MovingMoreThanOneKilometreEndsTheBreak()
    {
        StartShift();
        // With no fix, no break is stamped, and a running break goes on.
        host.Device.Position = null;
        // The status stays startwork because a break needs a fix.
        Run("tap breakon");
        Assert.Equal("startwork", Profile.WorkStatus);
        // The break is stamped at this position, and losing the fix afterwards does not end it.
        Run("gps -33.8688 151.2093", "tap breakon");
        host.Device.Position = null;
        Wait(1200);
        Assert.Equal("breakon", Profile.WorkStatus);

        // 0.005 degrees of longitude at this latitude is about 0.46 km (0.005 x 111.3 km x cos
        // 33.87), inside one kilometre, so the break goes on.
        Run("gps -33.8688 151.2143");
        Wait(1200);
        Assert.Equal("breakon", Profile.WorkStatus);

        // 0.02 degrees of latitude is about 2.2 km, so the break ends within three seconds.
        Run("gps -33.8888 151.2093");
        Assert.True(host.Loop.RunUntil(() => Profile.WorkStatus == "breakoff", 3000));
    }

    [Fact]
    public void EachWorkStatusShowsItsButtons()
    {
        StartShift();
        // Each work status maps to its visible buttons, listed in VisibleButtons order.
        var expected = new Dictionary<string, string[]>
        {
            ["startwork"] = new[] { "breakon", "endwork", "Faults" },
            ["breakoff"] = new[] { "breakon", "endwork", "Faults" },
            ["breakon"] = new[] { "breakoff", "Faults" },
            ["overnightbreakon"] = new[] { "Faults" },
            ["overnightbreakoff"] = new[] { "breakon", "endwork", "Faults" },
            ["endwork"] = new[] { "startwork", "logout", "Faults" },
            ["logout"] = new[] { "startwork", "logout", "Faults" },
        };
        foreach (var (status, buttons) in expected)
        {
            // A break's position is where the driver is, so that it does not end by itself.
            ChangeProfile(p => (p.WorkStatus, p.BreakLength, p.BreakLat, p.BreakLng) = (status, DateTimeOffset.UtcNow, -33.8688, 151.2093));
            Assert.Equal(buttons, VisibleButtons());
        }
    }

    [Fact]
    public void EndWorkClearsTheShiftAndOpensTheEndChecklist()
    {
        StartShift();
        // Ending work clears the shift times, opens the end-of-shift checklist and logs endwork as
        // the latest entry.
        Run("tap endwork");
        var profile = Profile;
        Assert.Equal("endwork", profile.WorkStatus);
        Assert.Null(profile.WorkStarted);
        Assert.Null(profile.NextBreak);
        Assert.Equal("Have all new defects been reported?", host.Named<Label>("questionsText").Text);
        Assert.Equal("endwork", Db.Table<StampHoursLog>().OrderBy(l => l.start).Last().title);
    }

    [Fact]
    public void LogoutClearsTheUserAndReturnsToLogin()
    {
        LoginWithAdminData();
        Run("tap logout");
        Assert.IsType<LoginPage>(host.CurrentPage);
        Assert.Null(Profile.UserId);
        // Logout also removes hasAuth from secure storage.
        Assert.Null(Await(() => SecureStorage.Default.GetAsync("hasAuth")));
    }

    [Fact]
    public void TheNextBreakWarningBeepsOnceAMinuteAndShowsNowWhenDue()
    {
        StartShift();
        // Sets NextBreak the given minutes ahead, waits 1.2 seconds and expects exactly one beep,
        // so the warning is not repeated within that time.
        void BeepsOnce(double minutesLeft)
        {
            console.GetStringBuilder().Clear();
            ChangeProfile(p => p.NextBreak = DateTimeOffset.UtcNow.AddMinutes(minutesLeft));
            Wait(1200);
            Assert.Equal(1, Lines("AUDIO: playing"));
        }
        // 29.9 minutes is just inside the 30-minute warning.
        BeepsOnce(29.9);
        // Well under 30 minutes left, it still beeps once.
        BeepsOnce(20.5);

        // Once NextBreak has passed, the button reads NOW.
        ChangeProfile(p => p.NextBreak = DateTimeOffset.UtcNow.AddMinutes(-1));
        Assert.True(host.Loop.RunUntil(() => Text("NextBreakProgressButton") == "NOW"));

        // A break gives a new window, and its warnings start again at 30 minutes.
        Run("tap breakon");
        // 25 minutes credits 20 and resets the window (as in BreakCreditRules), so 29.9 minutes
        // before the new next break beeps again.
        ChangeProfile(p => p.BreakLength = DateTimeOffset.UtcNow.AddMinutes(-25));
        Run("tap breakoff");
        BeepsOnce(29.9);
    }
}
