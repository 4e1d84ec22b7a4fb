// Stand-in for the Android platform that runs the app: it starts MauiProgram as Android does,
// runs the main loop, attaches the handlers, opens the window, shows each alert and answers it
// with its accept button, and carries out one command a line, as a finger and a screen would.
using System.Collections;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Devices.Sensors;

namespace AndroidHost;

public class Host
{
    public Loop Loop { get; } = new();
    public Device Device { get; }
    public List<string> Alerts { get; } = new();
    public IServiceProvider Services { get; private set; }
    public bool Quit { get; private set; }
    public Shell Shell { get; private set; }
    MauiContext context;

    public Host(string appDataDirectory)
    {
        Directory.CreateDirectory(appDataDirectory);
        Device = new Device(appDataDirectory);
    }

    public Page CurrentPage => Shell.CurrentPage;

    public void Start()
    {
        Loop.Attach();
        Loop.Invoke(Open);
        Loop.Settle();
    }

    void Open()
    {
        DispatcherProvider.SetCurrent(Loop);
        DependencyService.Register<IFontNamedSizeService, StandInFontSizes>();
        Device.Install();

        var mauiApp = ralmemex.MauiProgram.CreateMauiApp();
        Services = new AlertServices(mauiApp.Services, ShowAlert);
        context = new MauiContext(Services);

        var app = (Application)mauiApp.Services.GetRequiredService<IApplication>();
        Attach(app, new StandInElementHandler(() => Quit = true));
        var window = (Window)((IApplication)app).CreateWindow(new ActivationState(context));
        Attach(window, new StandInElementHandler(() => Quit = true));
        window.DescendantAdded += (sender, e) => { if (e.Element is Page page && page.Handler == null) Attach(page, new StandInViewHandler()); };
        Shell = (Shell)window.Page;
        Attach(Shell, new StandInViewHandler());
        ((IWindow)window).Created();
        ((IWindow)window).Activated();
        ((IWindow)window).Resumed();

        // Only the platform renderer creates a tab's root page.
        Shell.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(Shell.CurrentState)) CreateRootPage(); };
        CreateRootPage();
    }

    void Attach(Element element, IElementHandler handler)
    {
        handler.SetMauiContext(context);
        element.Handler = handler;
    }

    void CreateRootPage() => (Shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();

    Task<bool> ShowAlert(Page page, AlertArguments alert)
    {
        Alerts.Add(alert.Message);
        Console.WriteLine($"ALERT {alert.Title}: {alert.Message} [{alert.Accept ?? alert.Cancel}]");
        // Unlike an Android dialog, which stays open until the user taps, this returns at once:
        // true when the alert has an accept button, false when it has only a cancel button.
        return Task.FromResult(alert.Accept != null);
    }

    // Carries out one command and lets the app finish what it started.
    public void Execute(string line)
    {
        Loop.Invoke(() => Do(line));
        Loop.Settle();
    }

    void Do(string line)
    {
        var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        var rest = words.Length > 1 ? words[1] : "";
        var (name, text) = (rest.Split(' ', 2)[0], rest.Contains(' ') ? rest.Split(' ', 2)[1] : "");
        switch (words[0])
        {
            case "show": Show(); break;
            case "type": Named<Entry>(name).Text = text; break;
            case "pick":
                var picker = Named<Picker>(name);
                picker.SelectedIndex = picker.Items.IndexOf(text) is var index && index >= 0 ? index : int.Parse(text);
                break;
            case "tap":
                if (int.TryParse(name, out var row)) ButtonIn(Cell(row).View, text).SendClicked();
                else ButtonIn(CurrentPage, rest).SendClicked();
                break;
            case "row": ListView().NotifyRowTapped(int.Parse(name), Cell(int.Parse(name))); break;
            case "pull": Find<RefreshView>(CurrentPage).First().IsRefreshing = true; break;
            case "back": if (!Shell.SendBackButtonPressed()) Quit = true; break;
            case "tab": ((IShellItemController)Shell.CurrentItem).ProposeSection(Shell.CurrentItem.Items.First(tab => tab.Title == rest)); break;
            case "gps":
                var position = rest.Split(' ');
                Device.Position = new Location(double.Parse(position[0]), double.Parse(position[1]));
                break;
            case "network": Device.SetNetwork(rest == "on"); break;
            case "quit": Quit = true; break;
            default: Console.WriteLine($"unknown command: {line}"); break;
        }
    }

    // Reads commands until quit or the end of the input, keeping the app running in between.
    public void Run(TextReader input)
    {
        var lines = new System.Collections.Concurrent.BlockingCollection<string>();
        new Thread(() => { string line; while ((line = input.ReadLine()) != null) lines.Add(line); lines.CompleteAdding(); }) { IsBackground = true }.Start();
        while (!Quit && !lines.IsCompleted)
        {
            if (lines.TryTake(out var line))
            {
                Console.WriteLine($"> {line}");
                try { Execute(line); }
                catch (Exception e) { Console.WriteLine($"cannot {line}: {e.Message}"); }
            }
            else Loop.RunOne(20);
        }
    }

    // The screen: the current page's named labels and entries, pickers, visible buttons and list rows.
    public void Show()
    {
        var page = CurrentPage;
        Console.WriteLine($"== {page.GetType().Name} {page.Title}");
        if (Shell.GetTabBarIsVisible(page))
            Console.WriteLine("tabs: " + string.Join(" ", Shell.CurrentItem.Items.Select(tab => tab == Shell.CurrentItem.CurrentItem ? $"[{tab.Title}]" : tab.Title)));
        var names = Names(page);
        foreach (var element in Find<Element>(page).Where(Visible))
        {
            var name = names.GetValueOrDefault(element);
            switch (element)
            {
                case Label label when name != null: Console.WriteLine($"label {name}: {label.Text}"); break;
                case Entry entry: Console.WriteLine($"entry {name}: {entry.Text}"); break;
                case Picker picker:
                    Console.WriteLine($"picker {name}: {string.Join(" | ", picker.Items)} -> {picker.SelectedItem switch { null => "(none)", _ => picker.Items[picker.SelectedIndex] }}");
                    break;
                case Button button: Console.WriteLine($"button {name}: {button.Text}"); break;
                case ListView list:
                    var count = (list.ItemsSource as IList)?.Count ?? 0;
                    for (var row = 0; row < count; row++)
                        Console.WriteLine($"row {row}: " + string.Join(" | ", Find<Element>(Cell(row).View).Select(RowText).Where(t => t != null)));
                    break;
            }
        }
    }

    static string RowText(Element element) => element switch
    {
        Label label => label.Text,
        Button button => $"[{button.Text}]",
        BoxView box => $"colour {box.Color?.ToArgbHex()}",
        _ => null,
    };

    static bool Visible(Element element)
    {
        for (var e = element; e != null && e is not Page; e = e.Parent)
            if (e is VisualElement { IsVisible: false }) return false;
        return true;
    }

    // Elements in the order the screen lays them out; a list's rows are its own.
    static IEnumerable<T> Find<T>(Element root) where T : Element
    {
        if (root is T found) yield return found;
        if (root is ListView) yield break;
        foreach (var child in ((IVisualTreeElement)root).GetVisualChildren().OfType<Element>())
            foreach (var element in Find<T>(child))
                yield return element;
    }

    static Dictionary<Element, string> Names(Page page) =>
        page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            .Where(field => typeof(Element).IsAssignableFrom(field.FieldType))
            .Select(field => (element: field.GetValue(page) as Element, field.Name))
            .Where(pair => pair.element != null)
            .DistinctBy(pair => pair.element)
            .ToDictionary(pair => pair.element, pair => pair.Name);

    public T Named<T>(string name) where T : Element =>
        CurrentPage.FindByName<T>(name) ?? throw new ArgumentException($"no {typeof(T).Name} named {name} on {CurrentPage.GetType().Name}");

    Button ButtonIn(Element root, string nameOrText)
    {
        var names = Names(CurrentPage);
        return Find<Button>(root).Where(Visible).FirstOrDefault(button => names.GetValueOrDefault(button) == nameOrText || button.Text == nameOrText)
            ?? throw new ArgumentException($"no visible button {nameOrText}");
    }

    ListView ListView() => Find<ListView>(CurrentPage).First();

    public ViewCell Cell(int row)
    {
        var list = ListView();
        return (ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[row];
    }

    // The window's services, with the platform's alert dialog added.
    class AlertServices : IKeyedServiceProvider
    {
        const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";
        readonly IServiceProvider services;
        readonly Func<Page, AlertArguments, Task<bool>> alert;

        public AlertServices(IServiceProvider services, Func<Page, AlertArguments, Task<bool>> alert) => (this.services, this.alert) = (services, alert);

        public object GetService(Type serviceType) => services.GetService(serviceType);

        public object GetKeyedService(Type serviceType, object serviceKey) =>
            serviceKey as string == AlertKey ? alert : ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"no service {serviceType} for {serviceKey}");
    }
}
