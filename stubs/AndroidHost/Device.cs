// Stand-in for the Android device services (Essentials) that the app calls: the network, the GPS,
// secure storage, the app's folders and package files, and the phone dialer.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace AndroidHost;

public class Device : IConnectivity, IGeolocation, ISecureStorage, IFileSystem, IPhoneDialer
{
    readonly string secureStorageFile;

    public Device(string appDataDirectory)
    {
        AppDataDirectory = appDataDirectory;
        CacheDirectory = Path.Combine(appDataDirectory, "cache");
        Directory.CreateDirectory(CacheDirectory);
        secureStorageFile = Path.Combine(appDataDirectory, "securestorage.json");
    }

    // Installs this device as the Essentials defaults, as the Android platform would.
    public void Install()
    {
        Set(typeof(Connectivity), "SetCurrent");
        Set(typeof(Geolocation), "SetDefault");
        Set(typeof(SecureStorage), "SetDefault");
        Set(typeof(FileSystem), "SetCurrent");
        Set(typeof(PhoneDialer), "SetDefault");
    }

    void Set(Type type, string setter) =>
        type.GetMethod(setter, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)!.Invoke(null, new object[] { this });

    // Network
    public NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;
    public IEnumerable<ConnectionProfile> ConnectionProfiles => NetworkAccess == NetworkAccess.Internet ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();
    public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

    public void SetNetwork(bool on)
    {
        NetworkAccess = on ? NetworkAccess.Internet : NetworkAccess.None;
        ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
    }

    // GPS: the position that the user sets; with none, there is no fix.
    public Location Position { get; set; } = new Location(-33.8688, 151.2093, 0);
    public bool IsListeningForeground => false;
    public bool IsEnabled => true;
    public event EventHandler<GeolocationLocationChangedEventArgs> LocationChanged;
    public event EventHandler<GeolocationListeningFailedEventArgs> ListeningFailed;
    public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Fix());
    public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken) => Task.FromResult(Fix());
    public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);
    public void StopListeningForeground() { }
    Location Fix() => Position == null ? null : new Location(Position) { Timestamp = DateTimeOffset.UtcNow };

    // Secure storage, kept in the app data folder so that it outlives a restart.
    Dictionary<string, string> Stored() =>
        File.Exists(secureStorageFile) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(secureStorageFile)) : new();

    void Store(Dictionary<string, string> values) => File.WriteAllText(secureStorageFile, JsonSerializer.Serialize(values));

    public Task<string> GetAsync(string key) => Task.FromResult(Stored().GetValueOrDefault(key));

    public Task SetAsync(string key, string value)
    {
        var values = Stored();
        values[key] = value;
        Store(values);
        return Task.CompletedTask;
    }

    public bool Remove(string key)
    {
        var values = Stored();
        var removed = values.Remove(key);
        Store(values);
        return removed;
    }

    public void RemoveAll() => Store(new());

    // Folders and the app package's files (src/Resources/Raw, copied beside this program).
    public string CacheDirectory { get; }
    public string AppDataDirectory { get; }
    public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(PackageFile(filename)));
    public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(PackageFile(filename)));
    static string PackageFile(string filename) => Path.Combine(AppContext.BaseDirectory, "Raw", filename);

    // Phone dialer: prints the number it would call.
    public bool IsSupported => true;
    public void Open(string number) => Console.WriteLine($"DIALER: calling {number}");
}
