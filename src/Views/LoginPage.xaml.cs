/*
 * Signs the user in: the button handler sends the entered credentials to the server service. On a
 * "Success" status it sets an auth flag in secure storage, inserts or updates the local profile
 * with the returned name and id, then navigates to the dashboard; any other outcome shows one
 * failure alert.
 */
using ralmemex.Models;
using ralmemex.Services;


namespace ralmemex.Views;

public partial class LoginPage : ContentPage
{
    private readonly SQLite.SQLiteConnection _db;
    private readonly ServerService serverDataService;
    private readonly LocalService localDataService;

    public LoginPage(LocalService localService, ServerService serverService)
    {
        InitializeComponent();

        _db = new SQLite.SQLiteConnection(Constants.DatabasePath, true);
        serverDataService = serverService;
        localDataService = localService;
    }

    protected override bool OnBackButtonPressed()
    {
        // Back closes the whole app rather than leaving this page; returning true marks the press
        // as handled.
        Application.Current.Quit();
        return true;
    }

    private async void LoginButton_Clicked(object sender, EventArgs e)
    {
        // Only null text is rejected here, so an empty string still goes to the server.
        if (Username.Text == null || Password.Text == null)
        {
            await DisplayAlert("Login", "Login Failed! Please try again", "Ok");
            return;
        }

        ReturnLoginUser loginresponse = await serverDataService.Login(Username.Text, Password.Text);

        if (loginresponse.LoginStatus == "Success")
        {
            await SecureStorage.Default.SetAsync("hasAuth", "true");

            Profile localUserInfo = await localDataService.GetProfile();

            // Null means no profile is stored yet, so one is inserted; otherwise the existing one
            // is overwritten.
            if (localUserInfo == null)
            {
                await localDataService.InsertProfile(loginresponse.UserName, loginresponse.UserId);
            }
            else
            {
                await localDataService.UpdateProfile(loginresponse.UserName, loginresponse.UserId);
            }

            await Shell.Current.GoToAsync("DashboardPage");
        }
        else
        {
            await DisplayAlert("Login", "Login Failed! Please try again", "Ok");
        }
    }
}
