using AndroidHost;
using ralmemex;
using SQLite;
using Xunit;

// MAUI keeps static state (the current application, shell and dispatcher): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ralmemex.Tests;

// Starts the app on the stand-in host with a fresh app data folder, as the start command does.
public abstract class AppTest : IDisposable
{
    protected readonly Host host;

    protected AppTest()
    {
        host = new Host(Path.Combine(Path.GetTempPath(), "ralmemex-tests", Guid.NewGuid().ToString()));
        host.Start();
    }

    protected void Run(params string[] commands)
    {
        foreach (var command in commands) host.Execute(command);
    }

    protected SQLiteConnection Db => new SQLiteConnection(Constants.DatabasePath);

    public void Dispose()
    {
        Assert.Empty(host.Loop.Crashes);
    }
}
