// Stand-in for Android: starts the app on the host and reads one command a line from standard
// input. The app data folder comes from RALMEMEX_APPDATA, so that a restart keeps the database.
var appData = Environment.GetEnvironmentVariable("RALMEMEX_APPDATA") ?? Path.Combine(Directory.GetCurrentDirectory(), "appdata");
var host = new AndroidHost.Host(appData);
host.Start();
host.Run(Console.In);
