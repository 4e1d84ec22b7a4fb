/*
 * Covers the prestart and the fault form: starting a prestart, answering its checklist one
 * question at a time, and sending a fault. Question joins the count label and the question text as
 * the driver sees them. OpenPrestartChecklist logs in with admin data, starts work, picks TRK02
 * and starts the prestart, leaving the checklist open at question 1.
 */
using ralmemex.Models;
using ralmemex.Views;
using Xunit;

namespace ralmemex.Tests;

public class ChecklistTests : AppTest
{
    string Question => $"{host.Named<Label>("questionCountLabel").Text}{host.Named<Label>("questionsText").Text}";

    void OpenPrestartChecklist()
    {
        LoginWithAdminData();
        Run("tap startwork", "pick VehiclePicker TRK02", "tap StartPrestartButton");
    }

    [Fact]
    public void ThePrestartNeedsAVehicleAndOpensItsChecklist()
    {
        LoginWithAdminData();
        // With no vehicle picked the prestart is refused with an alert and no Prestart row is
        // written.
        Run("tap startwork", "tap StartPrestartButton");
        Assert.Equal(new[] { "No Vehicle Selected" }, host.Alerts);
        Assert.Empty(Db.Table<Prestart>());

        Run("pick VehiclePicker TRK02", "tap StartPrestartButton");
        // The single Prestart row records vehicle, type and user, and the profile keeps its id so
        // that answers can refer to it.
        var prestart = Db.Table<Prestart>().Single();
        Assert.Equal(("TRK02", "start", "U1", "driver1"), (prestart.Vehicle, prestart.PrestartType, prestart.UserId, prestart.UserName));
        Assert.Equal(prestart.PrestartId, Db.Table<Profile>().Single().PrestartId);
        Assert.IsType<ChecklistPage>(host.CurrentPage);
    }

    [Fact]
    public void YesToEveryQuestionSavesTheAnswersAndReturnsToTheDashboard()
    {
        OpenPrestartChecklist();
        var questions = new List<string>();
        // Three Yes answers walk through all the questions; each text is read before its tap.
        for (var i = 0; i < 3; i++)
        {
            questions.Add(Question);
            Run("tap Yes");
        }
        Assert.Equal(new[] { "Question 1 : Are the tyres and wheel nuts in good condition?", "Question 2 : Are the brakes and air lines OK?", "Question 3 : Are the lights and indicators working?" }, questions);
        Assert.IsType<DashboardPage>(host.CurrentPage);
        var prestartId = Db.Table<Prestart>().Single().PrestartId;
        // One ChecklistData row per answer, in question order, each tied to the prestart and the
        // user.
        Assert.Equal(new[] { ("Yes", 1), ("Yes", 2), ("Yes", 3) }, Db.Table<ChecklistData>().Select(d => (d.ChecklistStatus, d.ChecklistId)));
        Assert.All(Db.Table<ChecklistData>(), d => Assert.Equal((prestartId, "U1"), (d.PrestartId, d.UserId)));
    }

    [Fact]
    public void ANoOpensFaultsAndTheChecklistGoesOnAfterIt()
    {
        OpenPrestartChecklist();
        // A No opens the faults page without storing any answer yet.
        Run("tap No");
        Assert.IsType<FaultsPage>(host.CurrentPage);
        Assert.Empty(Db.Table<ChecklistData>());

        // Back resumes at question 2, and the earlier No is stored by then, so the rows read No,
        // Yes, No.
        Run("back");
        Assert.Equal("Question 2 : Are the brakes and air lines OK?", Question);
        Run("tap Yes", "tap No");
        Assert.IsType<FaultsPage>(host.CurrentPage);
        Assert.Equal(new[] { "No", "Yes", "No" }, Db.Table<ChecklistData>().Select(d => d.ChecklistStatus));

        // An answer given again after the save is stored once.
        Run("back", "tap Yes");
        // Only the new Yes is added to the three rows already stored.
        Assert.Equal(new[] { "No", "Yes", "No", "Yes" }, Db.Table<ChecklistData>().Select(d => d.ChecklistStatus));
    }

    [Fact]
    public void AFaultNeedsVehiclePriorityAndNotesThenIsSentAndThePageCloses()
    {
        LoginWithAdminData();
        // Each save checks one field in turn (vehicle, priority, notes) and alerts the first one
        // missing.
        Run("tap Faults", "tap SaveFaultButton", "pick Vehicle TRL01", "tap SaveFaultButton", "pick Priority Red", "tap SaveFaultButton");
        Assert.Equal(new[] { "No Vehicle Selected", "No Priority Selected", "No Fault Notes" }, host.Alerts);
        Assert.IsType<FaultsPage>(host.CurrentPage);

        Run("type FaultNotes tail light out", "tap SaveFaultButton");
        // A complete fault is sent at once; the alerts server logs it to the console and no Fault
        // row is kept.
        Assert.Contains("vehicle TRL01, priority Red: tail light out", console.ToString());
        Assert.Empty(Db.Table<Fault>());
        Assert.IsType<DashboardPage>(host.CurrentPage);
    }
}
