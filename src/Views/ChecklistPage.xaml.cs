/*
 * Runs a yes/no checklist one question at a time for a given work type and prestart. OnAppearing
 * loads the questions through LocalService and shows the first one. Each answer handler records a
 * "status~position" string, advances questionCount, and then either shows the next question or
 * writes all collected answers to SQLite through populateChecklist. A Yes on the last question
 * leads to DashboardPage, and any No leads to FaultsPage. The question list, the count and the
 * answer list are instance state shared by these handlers, so OnAppearing must have run before an
 * answer button is used.
 */
using Microsoft.Maui.Controls;
using SQLite;
using System.Collections.ObjectModel;

using ralmemex.Services;
using ralmemex.Models;
using System.Linq;

namespace ralmemex.Views;

public partial class ChecklistPage : ContentPage
{
    ObservableCollection<Checklist> Checklist { get; set; }
    private readonly SQLite.SQLiteConnection _db;
    /// <summary>
    /// Position of the question on screen, which the answer string carries and populateChecklist
    /// stores as ChecklistId.
    /// </summary>
    private int checklistposhold { get; set; }
    public int checklistcounthold { get; set; }
    private string PrestartIdhold { get; set; }
    public string worktypehold {get; set; }
    /// <summary>
    /// Entries look like "Yes~4": the status, a tilde, then the question position, split back apart
    /// in populateChecklist.
    /// </summary>
    List<string> ChecklistAnswers = new List<string>();
    /// <summary>
    /// Zero-based index of the current question; it starts at 0 here and is only ever incremented.
    /// </summary>
    int questionCount = 0;

    //Dependency Injection
    private readonly LocalService localDataService;

    //Constructor                                                            
    public ChecklistPage(ralmemex.Services.LocalService LocalService, string checklisttype, string PrestartId  )
	{
        InitializeComponent();

        // Opens its own connection for inserting answers, while question and profile reads go
        // through LocalService.
        _db = new SQLiteConnection(Constants.DatabasePath, storeDateTimeAsTicks: true);
        localDataService = LocalService;

        worktypehold = checklisttype;
        NavigationPage.SetHasNavigationBar(this, false);
        PrestartIdhold = PrestartId;
	}

    //Allows actions to take place when the page loads
    protected async override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        //Get Profile
        var profile = await localDataService.GetProfile();

        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            NetworkStatus.Text = "Online";
        }
        else
        {
            NetworkStatus.Text = "Offline";
        }

        UserName.Text = profile.UserName;
        CompanyName.Text = "Sample Freight Co";
        
    }

    //button events
    private async void LoadQuestion() {
       // Skip(questionCount) picks the item at that index in the order GetAllChecklist returned,
       // so with questionCount 2 it is the third question. Past the end it yields null, and the
       // labels keep showing the previous question.
       var question = Checklist
        .Skip(questionCount)
        .FirstOrDefault();
        if (question == null)
        {
            return;
        }
        checklistposhold = question.Checklistpos;

        questionCountLabel.Text = "Question "+ question.Checklistpos.ToString()+" : ";
        questionsText.Text = question.ChecklistTitle;



    }


    private async void populateChecklist()
    {
        var profile = await localDataService.GetProfile();

        // This inserts one row per collected answer, then empties the list, so an answer given
        // after the save is stored once.
        foreach(string item in ChecklistAnswers)
        {
            string[] splitstring = item.Split('~');
            string statussplit = splitstring[0];
            // Convert.ToInt32 throws if the part after the tilde is not a number; both answer
            // handlers put checklistposhold there.
            int checklistidsplit = Convert.ToInt32(splitstring[1]);


            ChecklistData CheckData = new ChecklistData();

            CheckData.ChecklistStatus = statussplit;
            CheckData.ChecklistId = checklistidsplit;
            CheckData.PrestartId = PrestartIdhold;
            CheckData.UserId = profile.UserId;

            //add to datanbase
            _db.Insert(CheckData);
        }
        ChecklistAnswers.Clear();
    } 

    private async void AnsYes(object sender ,EventArgs e)
    {

        string ansstring = "Yes~"+checklistposhold.ToString();
        //add to answers array
        ChecklistAnswers.Add(ansstring);

        questionCount++;
        if (questionCount < checklistcounthold)
        {
            //load next question into UI
            LoadQuestion();
        }
        else
        {
            //add to database
            populateChecklist();

            //Navigate to dashboard page if checklist is complete
            await Shell.Current.GoToAsync($"DashboardPage");
        }
    }

    private async void AnsNo(object sender, EventArgs e)
    {
        string ansstring = "No~"+checklistposhold.ToString();
        //add to array
        ChecklistAnswers.Add(ansstring);

        questionCount++;

        if (questionCount < checklistcounthold)
        {
            //Next question
            LoadQuestion();
        }
        else
        {
            // add to datanbase
            populateChecklist();
        }

         // This runs after every No, including one in the middle of the checklist, so the next
         // question is loaded but the page is then left for FaultsPage.
         await Shell.Current.GoToAsync($"FaultsPage");
        
    }

    //Get datasource for Checklist ,Powered by async method from parent
    protected async override void OnAppearing()
    {
        base.OnAppearing();
        var Checklistlist = await localDataService.GetAllChecklist(worktypehold);


        // The collection is rebuilt each time the page appears, but questionCount is not reset, so
        // returning to the page resumes at the same index.
        Checklist = new ObservableCollection<Checklist>(Checklistlist);

        checklistcounthold = Checklist.Count();

        // load first question
        LoadQuestion();
    }

}
