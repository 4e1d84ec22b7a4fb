/*
 * Drives a shift-tracking dashboard for one worker: start work, breaks, overnight breaks, end work
 * and logout. Each action goes through CreateStampHours, which writes a StampHours row to local
 * SQLite and updates the stored Profile: work start, next-break deadline, break start and
 * location, and running break count. ShowWorkStatus then reads Profile.WorkStatus to choose the
 * visible buttons and timers, and runs a server sync. Three async void loops show the next-break
 * countdown, time worked and time on break as ProgressArc drawings every 500 ms, each stopped by
 * its own CancellationTokenSource. A loop keeps running only if a fresh source was created before
 * it was called. The break loop also polls location and ends the break once the device moves away.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using ralmemex.Models;
using static ralmemex.MauiProgram;
using ralmemex.Services;
using Plugin.Maui.Audio;

namespace ralmemex.Views;

public partial class DashboardPage : ContentPage
{
    /// <summary>
    /// Holds the shift state; most handlers reload it from LocalService before use, and
    /// CreateStampHours writes it back with _db.Update.
    /// </summary>
    public Profile profile { get; set; }

    /// <summary>
    /// Each arc takes seconds modulo this 60, so it sweeps once a minute: 125 seconds left gives
    /// ceiling 125, 125 % 60 = 5, progress 5/60 ≈ 0.083.
    /// </summary>
    private readonly int _durationnextbreak = 60;
    private double _nextbreakprogress;

    private readonly int _durationwork = 60;
    private double _workprogress;

    private readonly int _durationbreak = 60;
    private double _breakprogress;

    /// <summary>
    /// Set from Connectivity on each navigation to the page and copied into the NetworkStatus
    /// label.
    /// </summary>
    public string CurrentOnlineOffline { get; set; } = "Offline";
    /// <summary>
    /// Becomes "yes" once LocalService.GetAsset returns a positive value; nothing on this page sets
    /// it back. While it is "no", ShowWorkStatus offers only the upload button.
    /// </summary>
    public string AdminDataLoaded { get; set; } = "no";

    /// <summary>
    /// Created once and attached as Drawable in OnAppearing; the update loops change Progress and
    /// invalidate the matching view.
    /// </summary>
    private readonly ProgressArc _nextbreakprogressArc;
    private readonly ProgressArc _workprogressArc;
    private readonly ProgressArc _breakprogressArc;

    /// <summary>
    /// _startTime is the work start that WorkUpdateArc counts up from; _endTime is the next-break
    /// deadline that NextBreakUpdateArc counts down to.
    /// </summary>
    private DateTimeOffset? _startTime;
    private DateTimeOffset? _endTime;

    private readonly ServerService serverDataService;
    private readonly LocalService localDataService;

    /// <summary>
    /// Opened on Constants.DatabasePath when the page is built; CreateStampHours inserts stamps and
    /// updates the profile through it.
    /// </summary>
    public readonly SQLite.SQLiteConnection _db;

    public CancellationTokenSource _cancelTokenSource;
    public bool _isCheckingLocation;

    /// <summary>
    /// In kilometres, because CheckMovement returns kilometres: a break ends on its own once the
    /// device is more than 1 km from where it began.
    /// </summary>
    double CheckDistance = 1;
    /// <summary>
    /// Minutes-left threshold for the next beep; breakoff, endwork and logout put it back to 30.
    /// </summary>
    double NextBreakWarningReminder = 30;
    double NextBreakWarningReminderAlarm = 1;
   
    /// <summary>
    /// One source per loop. Each loop captures its token at start, so replacing a source lets a new
    /// loop run while an older loop still winds down on its own cancelled token.
    /// </summary>
    CancellationTokenSource _nextbreakcancellationTokenSource = new CancellationTokenSource();
    CancellationTokenSource _workcancellationTokenSource = new CancellationTokenSource();
    CancellationTokenSource _breakcancellationTokenSource = new CancellationTokenSource();

    public DashboardPage(LocalService localService, ServerService serverService)
    {
        InitializeComponent();

        _nextbreakprogressArc = new ProgressArc();
        _workprogressArc = new ProgressArc();
        _breakprogressArc = new ProgressArc();

        serverDataService = serverService;
        localDataService = localService;

        _db = new SQLite.SQLiteConnection(Constants.DatabasePath);


    }
    /// <summary>
    /// Restores the timers after navigation. All three loops are cancelled first, so none from an
    /// earlier visit keeps running. When the profile is missing, secure storage is cleared and the
    /// app goes to LoadingPage. ShowWorkStatus still runs at the end in both cases.
    /// </summary>
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        _nextbreakcancellationTokenSource.Cancel();
        _workcancellationTokenSource.Cancel();
        _breakcancellationTokenSource.Cancel();

        // A positive asset count marks admin data as loaded, which unlocks the work buttons in
        // ShowWorkStatus.
        if (await localDataService.GetAsset() > 0)
        {
            AdminDataLoaded = "yes";
        }

        profile = await localDataService.GetProfile();

        if (profile == null)
        {
            SecureStorage.Default.RemoveAll();
            await Shell.Current.GoToAsync("LoadingPage");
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

            // Only the sources for the timers that belong to the stored status are renewed. Any
            // other status, or no WorkStarted, leaves all three cancelled.
            if (profile.WorkStarted.HasValue)
            {
                if(profile.WorkStatus == "startwork")
                {
                    _workcancellationTokenSource = new CancellationTokenSource();
                    _nextbreakcancellationTokenSource = new CancellationTokenSource();
                    _startTime = profile.WorkStarted;
                    _endTime = profile.NextBreak;
                }
                else if (profile.WorkStatus == "breakon")
                {
                    _workcancellationTokenSource = new CancellationTokenSource();
                    _breakcancellationTokenSource = new CancellationTokenSource();
                    _startTime = profile.WorkStarted;
                    // For a break, _endTime is set to the break start; BreakUpdateArc reads
                    // profile.BreakLength directly.
                    _endTime = profile.BreakLength;
                }
                else if (profile.WorkStatus == "breakoff")
                {
                    _workcancellationTokenSource = new CancellationTokenSource();
                    _nextbreakcancellationTokenSource = new CancellationTokenSource();
                    _startTime = profile.WorkStarted;
                    _endTime = profile.NextBreak;
                }

            }

            // All three loops are started, but a loop whose source was not renewed exits at once
            // and resets its view. For example, with "breakon" the work and break timers run and
            // the next-break timer shows 00:00.
            NextBreakUpdateArc();
            WorkUpdateArc();
            BreakUpdateArc();

        }
        await ShowWorkStatus();
    }
    /// <summary>
    /// Sets the labels to 00:00 and attaches the drawables; any running loop overwrites the labels
    /// on its next 500 ms pass.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await ShowWorkStatus();

        NextBreakProgressButton.Text = "00:00";
        WorkProgressButton.Text = "00:00";
        BreakProgressButton.Text = "00:00";

        NextBreakProgressView.Drawable = _nextbreakprogressArc;
        WorkProgressView.Drawable = _workprogressArc;
        BreakProgressView.Drawable = _breakprogressArc;
    }
    private void StartButton_OnClicked(object sender, EventArgs e)
    {
    }
    private void WorkStartButton_OnClicked(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Cancels the countdown, then restarts it on the same cancelled source. The new call finds the
    /// token cancelled and current, so it resets the view at once.
    /// </summary>
    private void ResetButton_OnClicked(object sender, EventArgs e)
    {
         _nextbreakcancellationTokenSource.Cancel();
        NextBreakUpdateArc();
    }
    private void WorkResetButton_OnClicked(object sender, EventArgs e)
    {
        _workcancellationTokenSource.Cancel();
        WorkUpdateArc();
    }
    private async void NextBreakUpdateArc()
    {
        // The loop checks the token it started with on every pass, about every 500 ms, so
        // cancelling that source stops it on its next wake-up, which then resets the view unless a
        // newer loop has taken over.
        var token = _nextbreakcancellationTokenSource.Token;
        while (!token.IsCancellationRequested)
        {
            var now = DateTime.UtcNow;
           
            // This is time remaining (deadline minus now), so it turns negative after the
            // deadline.
            var elapsed = _endTime - now;

            // The hh\:mm TimeSpan format shows hours and minutes only, e.g. 4 h 59 min 30 s shows
            // as "04:59".
            NextBreakProgressButton.Text = elapsed.Value.ToString("hh\\:mm");

            // Example: 4 h 59 min 30.2 s left is 17970.2 seconds, ceiling 17971, and 17971 % 60 =
            // 31, giving progress 31/60 ≈ 0.52.
            _nextbreakprogress = Math.Ceiling(elapsed.Value.TotalSeconds);

            // C# % keeps the sign of the left operand, so after the deadline -5.3 s becomes
            // ceiling -5, then -5 % 60 = -5, and progress is about -0.083.
            _nextbreakprogress %= _durationnextbreak;

            _nextbreakprogressArc.Progress = _nextbreakprogress / _durationnextbreak;

            NextBreakProgressView.Invalidate();

            double elapsedcheck = elapsed.Value.TotalMinutes;

            // Each time the remaining time drops below NextBreakWarningReminder, it beeps and the
            // threshold moves to NextBreakWarningReminderAlarm below the remaining whole minute.
            // This gives one beep per minute in the last 30 minutes. For example, at 29.9 minutes
            // left it beeps and the threshold becomes 29; at 20.5 minutes left it becomes 20.
            if (elapsed.Value.TotalMinutes < NextBreakWarningReminder)
            {
                NextBreakWarningReminder = Math.Min(NextBreakWarningReminder, Math.Ceiling(elapsedcheck)) - NextBreakWarningReminderAlarm;
                // Each beep opens the packaged sound file again and creates a new player.
                var player = AudioManager.Current.CreatePlayer(await FileSystem.OpenAppPackageFileAsync("beep-01a.wav"));
                player.Play();
            }
            // Once the deadline has passed, "NOW" replaces the time text set above for this pass.
            if (elapsedcheck < 0)
            {
                NextBreakProgressButton.Text = "NOW";
            }

            await Task.Delay(500);
        }

        if (token == _nextbreakcancellationTokenSource.Token) ResetViewNextBreak();
    }
    /// <summary>
    /// Counts time worked up from _startTime, with the same once-a-minute arc and the same token
    /// rule as the countdown.
    /// </summary>
    private  async void WorkUpdateArc()
    {
        var token = _workcancellationTokenSource.Token;
        while (!token.IsCancellationRequested)
        {
            var now = DateTime.UtcNow;
            // Example: 1 h 2 min 15 s after the start, the label reads "01:02" and the arc is at
            // 3735 % 60 = 15, so 15/60 = 0.25.
            var elapsed = now - _startTime;

            WorkProgressButton.Text = elapsed.Value.ToString("hh\\:mm");

            // Ceiling rounds any partial second up before the modulo.
            _workprogress = Math.Ceiling(elapsed.Value.TotalSeconds);

            _workprogress %= _durationwork;

            _workprogressArc.Progress = _workprogress / _durationwork;

            WorkProgressView.Invalidate();

            await Task.Delay(500);
        }

        if (token == _workcancellationTokenSource.Token) ResetViewWork();
    }
    /// <summary>
    /// Counts time on break up from profile.BreakLength, so the profile must hold a break start
    /// while this runs. Each pass also waits for a location request, so passes can be longer than
    /// 500 ms.
    /// </summary>
    private async void BreakUpdateArc()
    {
        var token = _breakcancellationTokenSource.Token;
        while (!token.IsCancellationRequested)
        {
            var now = DateTime.UtcNow;
            Console.WriteLine("1 BreakUpdateArc");
            // The cast takes the value of the nullable break start; BreakLength is set by the
            // "breakon" stamp.
            var elapsed = now - ((DateTimeOffset)profile.BreakLength);

            BreakProgressButton.Text = elapsed.ToString("hh\\:mm");

            _breakprogress = Math.Ceiling(elapsed.TotalSeconds);

            _breakprogress %= _durationbreak;

            _breakprogressArc.Progress = _breakprogress / _durationbreak;

            BreakProgressView.Invalidate();

            // When there is no location fix, CheckMovement returns 0, so the break never ends
            // automatically.
            if (await CheckMovement(profile.BreakLat, profile.BreakLng) > CheckDistance)
            {
                // Cancelling first means the loop stops on its next check. CancelBreak does not
                // renew the break source, so the token stays current and ResetViewBreak clears the
                // break timer.
                _breakcancellationTokenSource.Cancel();
                CancelBreak();
            }

            await Task.Delay(500);
        }

        if (token == _breakcancellationTokenSource.Token) ResetViewBreak();
    } 

    /// <summary>
    /// This returns the distance in kilometres between the current device fix and the given
    /// coordinates, or 0 when there is no fix. Each call makes a fresh location request.
    /// </summary>
    public async Task<double> CheckMovement(double profileBreakLat, double profileBreakLng)
    {
        // Makes a new location request on each call rather than reusing an earlier fix.
        var StampLocation = await Geolocation.GetLocationAsync();

        Location BreakLocation = new Location(profileBreakLat, profileBreakLng); //real pos

        // Example: a fix 1.2 km from the break point returns 1.2, which is more than
        // CheckDistance.
        return StampLocation?.CalculateDistance(BreakLocation, DistanceUnits.Kilometers) ?? 0;

    }

    /// <summary>
    /// Cancels the current source, so any loop on it stops, and puts the arc back to its starting
    /// Progress with the label at 00:00.
    /// </summary>
    private void ResetViewBreak()
    {
        _breakcancellationTokenSource.Cancel();
        _breakprogress = 0;
        _breakprogressArc.Progress = 100;
        BreakProgressView.Invalidate();
        BreakProgressButton.Text = "00:00";
    }
    private void ResetViewNextBreak()
    {
        _nextbreakcancellationTokenSource.Cancel();
        _nextbreakprogress = 0;
        _nextbreakprogressArc.Progress = 100;
        NextBreakProgressView.Invalidate();
        NextBreakProgressButton.Text = "00:00";
    }

    private void ResetViewWork()
    {
        _workcancellationTokenSource.Cancel();
        _workprogress = 0;
        _workprogressArc.Progress = 100;
        WorkProgressView.Invalidate();
        WorkProgressButton.Text = "00:00";
    }

    /// <summary>
    /// Pulls admin data from the server, then checks the local asset count again so the work
    /// buttons can appear.
    /// </summary>
    private async void uploadAdminData(object sender, EventArgs args)
    {
        await serverDataService.syncAdminAsync();
        await DisplayAlert("Admin Data", "Admin Data Uploaded", "Ok");
        if (await localDataService.GetAsset() > 0)
        {
            AdminDataLoaded = "yes";
        }
        await ShowWorkStatus();
    }
    /// <summary>
    /// Continues only when the stamp succeeded. CreateStampHours has already set _startTime and
    /// _endTime to the new 300-minute window.
    /// </summary>
    private async void OnStartWorkButtonClicked(object sender, EventArgs e)
    {

        if (await CreateStampHours("startwork") != "success") return;

        await ShowWorkStatus();

        // Fresh sources are needed here; otherwise both loops would exit on their first check.
        _nextbreakcancellationTokenSource = new CancellationTokenSource();
        _workcancellationTokenSource = new CancellationTokenSource();

        NextBreakUpdateArc();
        WorkUpdateArc();

        // The page is pushed after the timers start, so the timers keep running while PrestartPage
        // is shown.
        await Navigation.PushAsync(new PrestartPage(localDataService));


    }

    /// <summary>
    /// The stamp result is ignored, so secure storage is cleared and the app goes to LoadingPage
    /// even if the stamp failed.
    /// </summary>
    private async void OnLogoutButtonClicked(object sender, EventArgs e)
    {
        
        await CreateStampHours("logout");

        SecureStorage.Default.RemoveAll();
        await Shell.Current.GoToAsync("LoadingPage");
    }

    /// <summary>
    /// Records the break start and location, then switches the timers from the next-break countdown
    /// to the break count-up.
    /// </summary>
    private async void OnBreakOnButtonClicked(object sender, EventArgs e)
    {
        if (await CreateStampHours("breakon") != "success") return;

        await ShowWorkStatus();


        // The countdown's token is still current, so its loop resets the next-break view when it
        // wakes.
        _nextbreakcancellationTokenSource.Cancel();

        profile = await localDataService.GetProfile();
        if (profile.WorkStarted.HasValue)
        {
            _endTime = profile.BreakLength;
            _startTime = profile.WorkStarted;
            _breakcancellationTokenSource = new CancellationTokenSource();
            // The old work loop is cancelled before its source is replaced. It exits without
            // resetting the view, and only the new work loop runs.
            _workcancellationTokenSource.Cancel();
            _workcancellationTokenSource = new CancellationTokenSource();
            BreakUpdateArc();
            WorkUpdateArc();
        }

    }
    /// <summary>
    /// Stops the break loop by hand; CancelBreak then stamps the end of the break and restarts the
    /// work timers.
    /// </summary>
    private void OnBreakOffButtonClicked(object sender, EventArgs e)
    {
        _breakcancellationTokenSource.Cancel();

        CancelBreak();
    }
    /// <summary>
    /// The result is not checked. In ShowWorkStatus, "overnightbreakon" hides every action button.
    /// </summary>
    private async void OnOvernightOnButtonClicked(object sender, EventArgs e)
    {
        await CreateStampHours("overnightbreakon");
        await ShowWorkStatus();

    }
    private async void OnOvernightOffButtonClicked(object sender, EventArgs e)
    {
        await CreateStampHours("overnightbreakoff");
        await ShowWorkStatus();

    }
    /// <summary>
    /// Cancels all three loops only after ChecklistPage has been pushed with "end".
    /// </summary>
    private async void OnEndWorkButtonClicked(object sender, EventArgs e)
    {
        if (await CreateStampHours("endwork") != "success") return;

        await Navigation.PushAsync(new ChecklistPage(localDataService,"end",""));

        // Calling the next two loops on cancelled sources makes them exit at once and reset their
        // views to 00:00.
        _nextbreakcancellationTokenSource.Cancel();
        _workcancellationTokenSource.Cancel();
        _breakcancellationTokenSource.Cancel();

        NextBreakUpdateArc();
        WorkUpdateArc();

        await ShowWorkStatus();

    }
    
    /// <summary>
    /// Returns "success" or "error" as a string; callers compare against "success". Every stamp
    /// except "logout" adds a StampHours row; the profile fields then change by work type, and
    /// WorkStatus always ends as that type.
    /// </summary>
    public async Task<string> CreateStampHours(string worktype)
    {
        DateTimeOffset dtNow = DateTime.UtcNow;
        // The location request sits outside the try, so an exception from it goes to the caller
        // instead of becoming "error".
        var myLocation = await Geolocation.GetLocationAsync();
        try
        {
            profile = await localDataService.GetProfile();


            if (profile != null)
            {
                if (worktype != "logout")
                {


                    // WorkDate uses local time, while the profile times below use the UTC dtNow.
                    StampHours stamphourentry = new StampHours()
                    {
                        WorkDate = DateTime.Now,
                        poslat = myLocation.Latitude,
                        poslng = myLocation.Longitude,
                        WorkType = worktype,
                        UserId = profile.UserId
                    };

                    _db.Insert(stamphourentry);
                }

                // A new shift opens a 300-minute (5-hour) window before the next break, and that
                // window starts at WorkStartedBreak.
                if (worktype == "startwork")
                {
                    profile.WorkStarted = dtNow;
                    profile.WorkStartedBreak = dtNow;
                    // The next-break deadline is saved in the profile, so OnNavigatedTo can
                    // restore the countdown later.
                    profile.NextBreak = dtNow.AddMinutes(300); 
                    profile.BreakLength = null;

                    _startTime = dtNow;
                    _endTime = dtNow.AddMinutes(300);
                }
                if (worktype == "breakon")
                {
                    profile.BreakLength = dtNow;
                    profile.NextBreak = null;
                    profile.BreakLat = myLocation.Latitude;
                    profile.BreakLng = myLocation.Longitude;
                }
                // Credits the break, then either opens a new window or keeps the old one. Example:
                // the window started 180 minutes ago, a 12-minute break adds 10 to a count of 0,
                // and the next break falls 300 - 180 = 120 minutes from now.
                if (worktype == "breakoff")
                {
                    DateTimeOffset dtpass = DateTime.UtcNow;
                    var breakelapsed = dtpass - (DateTimeOffset)profile.BreakLength;
                    double breaktime = breakelapsed.TotalMinutes;
                    double runningbreak = profile.RunningBreak;

                    // A break of exactly 20 minutes falls in the first branch and adds only 10;
                    // breaks under 10 minutes add nothing.
                    if (breaktime >= 10 && breaktime <= 20)
                    {
                        runningbreak = runningbreak + 10;
                    }
                    else if (breaktime >= 20)
                    {
                        runningbreak = runningbreak + 20;
                    }

                    var windowelapsed = dtpass - (DateTimeOffset)profile.WorkStartedBreak;
                    double windowminutes = windowelapsed.TotalMinutes;

                    // Once 20 minutes are banked (for example, two 12-minute breaks at 10 each),
                    // the count returns to 0 and a new full 300-minute window starts now.
                    if (runningbreak >= 20)
                    {
                        profile.RunningBreak = 0;
                        profile.NextBreak = dtNow.AddMinutes(300);
                        profile.WorkStartedBreak = dtNow;
                        _endTime = dtNow.AddMinutes(300);
                    }
                    else
                    {
                        // Minutes left in the current window, measured from WorkStartedBreak, not
                        // from the end of the break.
                        double added = 300 - windowminutes;
                        profile.NextBreak = dtNow.AddMinutes(added);
                        profile.RunningBreak = runningbreak;
                        _endTime = dtNow.AddMinutes(added);
                    }
                    // Warnings for the new break window start again at 30 minutes.
                    NextBreakWarningReminder = 30;
                    profile.BreakLength = null;
                    profile.BreakLat = 0;
                    profile.BreakLng = 0;
                }
                if (worktype == "endwork")
                {
                    profile.WorkStarted = null;
                    profile.WorkStartedBreak = null;
                    profile.NextBreak = null;
                    profile.WorkStatus = null;
                    profile.BreakLength = null;
                    profile.BreakLat = 0;
                    profile.BreakLng = 0;
                    profile.RunningBreak = 0;
                    NextBreakWarningReminder = 30;

                }
                if (worktype == "logout")
                {
                    profile.UserName = null;
                    profile.UserId = null;
                    profile.WorkStarted = null;
                    profile.WorkStartedBreak = null;
                    profile.NextBreak = null;
                    profile.WorkStatus = null;
                    profile.BreakLat = 0;
                    profile.BreakLng = 0;
                    profile.RunningBreak = 0;
                    NextBreakWarningReminder = 30;
                }

                // This overwrites the null set for endwork and logout, so after those the status
                // reads "endwork" or "logout".
                profile.WorkStatus = worktype;

                _db.Update(profile);
            }



            // "success" is also returned when no profile exists, even though nothing was written.
            return "success";
        }
        catch (Exception)
        {
        }
        // An exception inside the try (no location fix, no break start) leaves the stamp unwritten.
        return "error";


    }
    /// <summary>
    /// Sets the visible buttons and timer views from AdminDataLoaded and the freshly read
    /// WorkStatus. It always returns "Success", and callers ignore the value.
    /// </summary>
    private async Task<string> ShowWorkStatus()
    {

        // Without admin data, only the upload button shows and the sync below is skipped.
        if (AdminDataLoaded == "no")
        {
            UploadAdmin.IsVisible = true;
            startwork.IsVisible = false;
            breakon.IsVisible = false;
            breakoff.IsVisible = false;
            overnightbreakon.IsVisible = false;
            overnightbreakoff.IsVisible = false;
            endwork.IsVisible = false;
            logout.IsVisible = false;
            Faults.IsVisible = false;

            NextBreakProgressView.IsVisible = true;
            NextBreakProgressButton.IsVisible = true;
            NextBreakProgressLabel.IsVisible = true;
            BreakProgressView.IsVisible = false;
            BreakProgressButton.IsVisible = false;
            BreakProgressLabel.IsVisible = false;


        }
        else
        {

            // Reads the profile again, so changes CreateStampHours just saved are shown.
            profile = await localDataService.GetProfile();
            if (profile != null)
            {
                UploadAdmin.IsVisible = false;
                Faults.IsVisible = true;

                if (profile.WorkStatus == "startwork")
                {
                    startwork.IsVisible = false;
                    breakon.IsVisible = true;
                    breakoff.IsVisible = false;
                    overnightbreakon.IsVisible = false;
                    overnightbreakoff.IsVisible = false;
                    endwork.IsVisible = true;
                    logout.IsVisible = false;

                    NextBreakProgressView.IsVisible = true;
                    NextBreakProgressButton.IsVisible = true;
                    NextBreakProgressLabel.IsVisible = true;
                    BreakProgressView.IsVisible = false;
                    BreakProgressButton.IsVisible = false;
                    BreakProgressLabel.IsVisible = false;

                    NextBreakProgressLabel.Text = "Next Break (" + profile.RunningBreak.ToString() + ")";

                }
                else if (profile.WorkStatus == "breakoff")
                {
                    startwork.IsVisible = false;
                    breakon.IsVisible = true;
                    breakoff.IsVisible = false;
                    overnightbreakon.IsVisible = false;
                    overnightbreakoff.IsVisible = false;
                    endwork.IsVisible = true;
                    logout.IsVisible = false;

                    NextBreakProgressView.IsVisible = true;
                    NextBreakProgressButton.IsVisible = true;
                    NextBreakProgressLabel.IsVisible = true;
                    BreakProgressView.IsVisible = false;
                    BreakProgressButton.IsVisible = false;
                    BreakProgressLabel.IsVisible = false;

                    NextBreakProgressLabel.Text = "Next Break (" + profile.RunningBreak.ToString() + ")";

                }
                else if (profile.WorkStatus == "breakon")
                {
                    startwork.IsVisible = false;
                    breakon.IsVisible = false;
                    breakoff.IsVisible = true;
                    overnightbreakon.IsVisible = false;
                    overnightbreakoff.IsVisible = false;
                    endwork.IsVisible = false;
                    logout.IsVisible = false;

                    NextBreakProgressView.IsVisible = false;
                    NextBreakProgressButton.IsVisible = false;
                    NextBreakProgressLabel.IsVisible = false;
                    BreakProgressView.IsVisible = true;
                    BreakProgressButton.IsVisible = true;
                    BreakProgressLabel.IsVisible = true;

                    BreakProgressLabel.Text = "Break Count (" + profile.RunningBreak.ToString() + ")";
                }
                else if (profile.WorkStatus == "overnightbreakon")
                {
                    startwork.IsVisible = false;
                    breakon.IsVisible = false;
                    breakoff.IsVisible = false;
                    overnightbreakon.IsVisible = false;
                    overnightbreakoff.IsVisible = false;
                    endwork.IsVisible = false;
                    logout.IsVisible = false;
                }
                else if (profile.WorkStatus == "overnightbreakoff")
                {
                    startwork.IsVisible = false;
                    breakon.IsVisible = true;
                    breakoff.IsVisible = false;
                    overnightbreakon.IsVisible = false;
                    overnightbreakoff.IsVisible = false;
                    endwork.IsVisible = true;
                    logout.IsVisible = false;
                }
                else if (profile.WorkStatus == "endwork")
                {
                    startwork.IsVisible = true;
                    breakon.IsVisible = false;
                    breakoff.IsVisible = false;
                    overnightbreakon.IsVisible = false;
                    overnightbreakoff.IsVisible = false;
                    endwork.IsVisible = false;
                    logout.IsVisible = true;

                    NextBreakProgressView.IsVisible = true;
                    NextBreakProgressButton.IsVisible = true;
                    NextBreakProgressLabel.IsVisible = true;
                    BreakProgressView.IsVisible = false;
                    BreakProgressButton.IsVisible = false;
                    BreakProgressLabel.IsVisible = false;

                    NextBreakProgressLabel.Text = "Next Break";

                    ResetViewNextBreak();
                    ResetViewBreak();
                    ResetViewWork();


                }
                else
                {
                    startwork.IsVisible = true;
                    breakon.IsVisible = false;
                    breakoff.IsVisible = false;
                    overnightbreakon.IsVisible = false;
                    overnightbreakoff.IsVisible = false;
                    endwork.IsVisible = false;
                    logout.IsVisible = true;

                    NextBreakProgressView.IsVisible = true;
                    NextBreakProgressButton.IsVisible = true;
                    NextBreakProgressLabel.IsVisible = true;
                    BreakProgressView.IsVisible = false;
                    BreakProgressButton.IsVisible = false;
                    BreakProgressLabel.IsVisible = false;

                    NextBreakProgressLabel.Text = "Next Break";
                }

                UserName.Text = profile.UserName;
                CompanyName.Text = "Northway Haulage";
            }
            else
            {
                startwork.IsVisible = false;
                breakon.IsVisible = false;
                breakoff.IsVisible = false;
                overnightbreakon.IsVisible = false;
                overnightbreakoff.IsVisible = false;
                endwork.IsVisible = false;
                logout.IsVisible = false;
                UserName.Text = "No User";
            }

            // Every refresh with admin data loaded ends with a work-data sync, whether or not a
            // profile was found.
            await serverDataService.syncWorkDataAsync();

        }

        return "Success";



    }
    /// <summary>
    /// Ends a break, either from the button or when the device moves too far. If the stamp fails it
    /// returns early, leaving the break loop already cancelled by the caller.
    /// </summary>
    private async void CancelBreak()
    {
        if (await CreateStampHours("breakoff") != "success") return;
        await ShowWorkStatus();

        profile = await localDataService.GetProfile();
        // Like the "breakon" handler in reverse: a fresh next-break source, and a cancelled then
        // renewed work source, so only one work loop runs.
        if (profile.WorkStarted.HasValue)
        {
            _endTime = profile.NextBreak;
            _startTime = profile.WorkStarted;
            _nextbreakcancellationTokenSource = new CancellationTokenSource();
            _workcancellationTokenSource.Cancel();
            _workcancellationTokenSource = new CancellationTokenSource();
            NextBreakUpdateArc();
            WorkUpdateArc();
        }

    }
    private async void OnFaultButtonClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("FaultsPage");
    }

    /// <summary>
    /// Converts degrees to radians, e.g. 180 gives π; rad2deg below is the inverse.
    /// </summary>
    private double deg2rad(double deg)
    {
        return deg * Math.PI / 180.0;
    }

    private double rad2deg(double rad)
    {
        return rad / Math.PI * 180.0;
    }

    /// <summary>
    /// Draws an arc whose sweep follows Progress as a fraction of a full turn; the loops set values
    /// between 0 and 1. Example: Progress 0.25 gives end = 90 - 90 = 0, so the arc runs from 90 to
    /// 0 degrees.
    /// </summary>
    public class ProgressArc : IDrawable
    {
        public double Progress { get; set; } = 100;

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            // Calculate the angle of the arc in degrees.
            var end = 90 - (int)Math.Round(Progress * 360, MidpointRounding.AwayFromZero);

            // Draw the arc.
            canvas.StrokeColor = Color.FromRgba("eb6532");
            canvas.StrokeSize = 4;
            // The 5-unit inset on each side leaves room for the 4-unit stroke inside the view's
            // bounds.
            canvas.DrawArc(5, 5, dirtyRect.Width - 10, dirtyRect.Height - 10, 90, end, false, false);
        }
    }
}
