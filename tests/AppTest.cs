using System.Net;
using System.Net.Sockets;
using AndroidHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using ralmemex.Services;
using SQLite;
using Xunit;

// MAUI keeps static state (the current application, shell and dispatcher): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ralmemex.Tests;

// Starts the portal stand-in and the app on the stand-in host with a fresh app data folder, as the
// start command does.
public abstract class AppTest : IDisposable
{
    static readonly string url;
    protected readonly Host host;
    protected readonly StringWriter console = new();
    protected readonly WebApplication portal;

    static AppTest()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        Environment.SetEnvironmentVariable("RALMEMEX_PORTAL_URL", url);
        Environment.SetEnvironmentVariable("RALMEMEX_ALERTS_URL", url);
    }

    protected AppTest()
    {
        Console.SetOut(TextWriter.Synchronized(console));
        portal = Portal.Create(new[] { "--urls", url });
        portal.StartAsync().Wait();
        host = new Host(Path.Combine(Path.GetTempPath(), "ralmemex-tests", Guid.NewGuid().ToString()));
        host.Start();
    }

    protected void Run(params string[] commands)
    {
        foreach (var command in commands) host.Execute(command);
    }

    protected void Login(string password = "pass1") => Run("type Username driver1", $"type Password {password}", "tap LoginButton");

    protected void LoginWithAdminData()
    {
        Run("type Username driver1", "type Password pass1", "tap LoginButton", "tap UploadAdmin");
        Assert.Equal(new[] { "Admin Data Uploaded" }, host.Alerts);
        host.Alerts.Clear();
    }

    protected ServerService Server => host.Services.GetRequiredService<ServerService>();

    // Runs the app's loop until the app's own call is done.
    protected T Await<T>(Func<Task<T>> call)
    {
        Task<T> task = null;
        host.Loop.Invoke(() => task = call());
        Assert.True(host.Loop.RunUntil(() => task.IsCompleted));
        return task.Result;
    }

    // Lets the app run for a while, as time passes on a device.
    protected void Wait(int milliseconds) => host.Loop.RunUntil(() => false, milliseconds);

    protected SQLiteConnection Db => new SQLiteConnection(Constants.DatabasePath);

    public void Dispose()
    {
        portal.StopAsync().Wait();
        Assert.Empty(host.Loop.Crashes);
    }
}
