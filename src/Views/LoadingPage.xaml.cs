namespace ralmemex.Views;

public partial class LoadingPage : ContentPage
{
    public LoadingPage()
    {
        InitializeComponent();
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // LoginPage stores the hasAuth flag; without it the driver logs in again.
        if (await SecureStorage.Default.GetAsync("hasAuth") == null)
        {
            await Shell.Current.GoToAsync(nameof(LoginPage));
        }
        else
        {
            await Shell.Current.GoToAsync(nameof(DashboardPage));
        }
    }
}
