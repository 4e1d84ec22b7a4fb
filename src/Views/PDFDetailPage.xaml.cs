using ralmemex.Models;
using ralmemex.Services;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using System;
using SQLite;

namespace ralmemex.Views
{
    [QueryProperty(nameof(BookingAttachments), nameof(BookingAttachments))]
    public partial class PDFDetailPage : ContentPage
    {
        BookingAttachments bookingattachments;
        private readonly LocalService localDataService;
        public string CurrentOnlineOffline { get; set; } = "Offline";
        readonly SQLite.SQLiteAsyncConnection _db; // Local DB

        public BookingAttachments BookingAttachments
        {
            get => bookingattachments;
            set => bookingattachments = value;
        }

        public PDFDetailPage(LocalService LocalService)
        {
            InitializeComponent();
            localDataService = LocalService;
            BindingContext = this;
            // Initialize database connection
            _db = new SQLite.SQLiteAsyncConnection(Constants.DatabasePath, true);
            // The mapping applies to every WebView handler in the app, not only pdfview, and it is
            // appended again each time this page is constructed.
#if ANDROID
            Microsoft.Maui.Handlers.WebViewHandler.Mapper.AppendToMapping("MyCustomization", (handler, view) =>
            {
                // The pdf.js viewer is script-driven, and it loads the PDF from a file URL, so
                // both JavaScript and file access are needed.
                handler.PlatformView.Settings.JavaScriptEnabled = true;
                handler.PlatformView.Settings.AllowFileAccess = true;
                handler.PlatformView.Settings.AllowFileAccessFromFileURLs = true;
                handler.PlatformView.Settings.AllowUniversalAccessFromFileURLs = false;
            });
#endif

        }

        protected override async void OnNavigatedTo(NavigatedToEventArgs args)
        {
            base.OnNavigatedTo(args);
            // Shell sets BookingAttachments from the query before this runs, so a navigation
            // without that parameter throws here.
            int attachmentId = bookingattachments.Id;

            var profile = await localDataService.GetProfile(); //get user profile info
            var network = Connectivity.NetworkAccess;
            CurrentOnlineOffline = "Offline";
            if (network == NetworkAccess.Internet)
                NetworkStatus.Text = "Online";
            else
                NetworkStatus.Text = "Offline";

            UserName.Text = profile.UserName;
            CompanyName.Text = "Northwind Haulage";
            var item = await localDataService.GetAttachment(attachmentId);
            byte[] pdfBytes = item.AttachedImage;

            // A fixed file name means each opened attachment overwrites the previous one, and only
            // one PDF is kept on disk.
            var path = System.IO.Path.Combine(FileSystem.AppDataDirectory, "temp.pdf");
            System.IO.File.WriteAllBytes(path, pdfBytes);

            // The viewer page is bundled under the Android assets and reads the PDF location from
            // its file query parameter.
            pdfview.Source = new UrlWebViewSource
            {
                Url = $"file:///android_asset/pdfjs/web/viewer.html?file=file:///{path}"
            };

        }
        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
