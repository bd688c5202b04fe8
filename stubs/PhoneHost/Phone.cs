// Stand-in for the phone's platform layer (not part of the app). No MAUI platform runs on these
// machines, so this starts the app through MauiProgram as a platform does, runs its UI thread,
// answers its dialogs, shows each screen as text and takes taps and typing. The app's own classes
// do all the work.
using System.Collections.Concurrent;
using System.Reflection;
using Calorie_Counter;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;

namespace PhoneHost;

public sealed class Phone
{
    readonly UiThread ui = new();
    readonly Func<string> readAnswer;
    readonly Action<string> write;
    MauiContext context;
    List<Element> actionable = new();

    public Shell Shell { get; private set; }

    /// <param name="readAnswer">gives the answer to each dialog that waits for one</param>
    /// <param name="write">takes each dialog line</param>
    public Phone(Func<string> readAnswer, Action<string> write)
    {
        this.readAnswer = readAnswer;
        this.write = write;
        // A phone always has its app data folder; a new machine may not.
        Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        DispatcherProvider.SetCurrent(ui);
        typeof(MediaPicker).GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)!
            .Invoke(null, new object[] { new PhotoPicker(this) });

        Step(Start);
    }

    void Start()
    {
        var mauiApp = MauiProgram.CreateMauiApp();
        var app = (App)mauiApp.Services.GetRequiredService<IApplication>();
        context = new MauiContext(new DialogServices(mauiApp.Services, new Dictionary<string, object>
        {
            ["Microsoft.Maui.Controls.DisplayAlert"] = new Func<Page, AlertArguments, Task<bool>>(Alert),
            ["Microsoft.Maui.Controls.DisplayPrompt"] = new Func<Page, PromptArguments, Task<string>>(Prompt),
        }));
        var window = (Window)((IApplication)app).CreateWindow(new ActivationState(context));
        window.Handler = new StandInHandler(context);
        Shell = (Shell)window.Page;
        Shell.Handler = new StandInHandler(context);
        // Every page gets a handler as it joins the shell, as a platform gives it one; a dialog
        // waits until its page has one.
        Shell.DescendantAdded += (_, e) =>
        {
            if (e.Element is Page page && page.Handler == null)
                page.Handler = new StandInHandler(context);
        };
        ShowCurrentContent();
    }

    public Page CurrentPage => Shell.CurrentPage;

    /// <summary>Runs one console command: tab, tap, type, enter, pick, back or show.</summary>
    public void Run(string line)
    {
        var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string arg(int i) => parts.Length > i ? parts[i] : "";
        string rest = string.Join(' ', parts.Skip(1));
        switch (parts[0])
        {
            case "tab": Tab(rest); break;
            case "tap": Tap(rest); break;
            case "type": Type(arg(1), arg(2)); break;
            case "enter": Enter(rest); break;
            case "pick": Pick(arg(1), arg(2)); break;
            case "back": Step(() => Shell.GoToAsync("..")); break;
            case "show": break;
            default: throw new ArgumentException($"Unknown command '{parts[0]}'.");
        }
    }

    public void Tab(string title)
    {
        var section = Shell.CurrentItem.Items.FirstOrDefault(s => s.Title == title)
            ?? throw new ArgumentException($"No tab '{title}'.");
        Step(() =>
        {
            Shell.CurrentItem.CurrentItem = section;
            ShowCurrentContent();
        });
    }

    /// <summary>A button's click; on a tappable element its Tapped event and Command.</summary>
    public void Tap(string key)
    {
        var element = Find(key);
        Step(() =>
        {
            if (element is Button button)
                button.SendClicked();
            else
                foreach (var tap in ((View)element).GestureRecognizers.OfType<TapGestureRecognizer>())
                    typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance)!
                        .Invoke(tap, new object[] { element, new Func<IElement, Point?>(_ => null) });
        });
    }

    public void Type(string key, string text)
    {
        var input = (InputView)Find(key);
        Step(() => input.Text = text);
    }

    public void Enter(string key)
    {
        var entry = (Entry)Find(key);
        Step(() => entry.SendCompleted());
    }

    public void Pick(string key, string item)
    {
        var picker = (Picker)Find(key);
        Step(() => picker.SelectedItem = item);
    }

    /// <summary>
    /// An element of the current screen: its number there, its x:Name, or its text (a button's
    /// text, an input's placeholder, or a label inside a tappable element).
    /// </summary>
    public Element Find(string key)
    {
        if (int.TryParse(key, out int n) && n >= 1 && n <= actionable.Count)
            return actionable[n - 1];
        if (CurrentPage.FindByName(key) is Element named)
            return named;
        Screen();
        return actionable.FirstOrDefault(e => e switch
            {
                Button b => b.Text == key,
                InputView i => i.Placeholder == key,
                _ => Texts(e).Contains(key)
            }) ?? throw new ArgumentException($"Nothing to act on called '{key}'.");
    }

    /// <summary>The title of the page on top, then every visible element in tree order.</summary>
    public string Screen()
    {
        actionable = new List<Element>();
        var lines = new List<string> { $"== {CurrentPage.Title} ==" };
        Step(() => Render(CurrentPage, lines));
        lines.Add("Tabs: " + string.Join(" | ", Shell.CurrentItem.Items.Select(s => s.Title)));
        return string.Join(Environment.NewLine, lines);
    }

    /// <summary>Runs the action on the UI thread, then until the page is idle.</summary>
    void Step(Action action)
    {
        var caller = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(ui);
        try
        {
            action();
            ui.RunUntilIdle();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(caller);
        }
    }

    void ShowCurrentContent() =>
        ((IShellContentController)Shell.CurrentItem.CurrentItem.CurrentItem).GetOrCreateContent();

    void Render(Element element, List<string> lines)
    {
        if (element is VisualElement { IsVisible: false })
            return;
        string number() { actionable.Add(element); return $"[{actionable.Count}] "; }
        switch (element)
        {
            case Label label:
                if (!string.IsNullOrEmpty(label.Text))
                    lines.Add(label.Text + Hex(label.TextColor));
                return;
            case InputView input:
                lines.Add(number() + (string.IsNullOrEmpty(input.Text) ? $"({input.Placeholder})" : input.Text));
                return;
            case Picker picker:
                lines.Add(number() + $"Picker: {picker.SelectedItem ?? "(none)"}");
                return;
            case ProgressBar bar:
                lines.Add($"Progress: {bar.Progress:0.00}{Hex(bar.ProgressColor)}");
                return;
            case Button button:
                lines.Add(number() + $"Button: {button.Text}");
                return;
            case Image image:
                lines.Add((IsTappable(image) ? number() : "") + $"Image: {(image.Source as FileImageSource)?.File}");
                return;
            case GraphicsView graphics:
                lines.Add($"GraphicsView: {Draw(graphics)}");
                return;
            // Builds and renders a view for every item in the source, where a platform collection
            // view creates only the items on screen.
            case ItemsView items:
                foreach (var item in items.ItemsSource ?? Array.Empty<object>())
                {
                    var view = (Element)items.ItemTemplate.CreateContent();
                    view.BindingContext = item;
                    view.Parent = items;
                    Render(view, lines);
                }
                return;
        }
        if (element is View tappable && IsTappable(tappable))
        {
            var inner = new List<string>();
            string prefix = number();
            foreach (var child in ((IVisualTreeElement)element).GetVisualChildren())
                Render((Element)child, inner);
            lines.Add(prefix + string.Join(" | ", inner));
            return;
        }
        foreach (var child in ((IVisualTreeElement)element).GetVisualChildren())
            Render((Element)child, lines);
    }

    static bool IsTappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    static IEnumerable<string> Texts(Element element) =>
        element.GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text);

    static string Hex(Color color) => color == null ? "" :
        $" #{(int)Math.Round(color.Red * 255):X2}{(int)Math.Round(color.Green * 255):X2}{(int)Math.Round(color.Blue * 255):X2}";

    static string Draw(GraphicsView view)
    {
        if (view.Drawable == null)
            return "none";
        // Draws on a canvas of fixed width 320 at the requested height, where a platform draws at
        // the view's laid-out size.
        using var canvas = new PictureCanvas(0, 0, 320, (float)view.HeightRequest);
        view.Drawable.Draw(canvas, new RectF(0, 0, 320, (float)view.HeightRequest));
        return $"{view.Drawable.GetType().Name} drawn";
    }

    Task<bool> Alert(Page page, AlertArguments args)
    {
        var buttons = args.Accept == null ? args.Cancel : $"{args.Accept}/{args.Cancel}";
        write($"ALERT {args.Title}: {args.Message} [{buttons}]");
        // An alert with one button closes by itself.
        return Task.FromResult(args.Accept != null && readAnswer() == args.Accept);
    }

    Task<string> Prompt(Page page, PromptArguments args)
    {
        write($"PROMPT {args.Title}: {args.Message}");
        var answer = readAnswer();
        return Task.FromResult(answer == "!cancel" ? null : answer);
    }

    internal string PickPhoto()
    {
        write("PICK PHOTO: file path");
        return readAnswer();
    }
}

/// <summary>The UI thread: pages' async work continues here, and it runs until the page is idle.</summary>
sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<(SendOrPostCallback Callback, object State)> queue = new();
    readonly int busyAtStart = BusyPoolThreads();
    int running;

    public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));
    public override void Send(SendOrPostCallback d, object state) => d(state);
    public override SynchronizationContext CreateCopy() => this;
    public override void OperationStarted() => Interlocked.Increment(ref running);
    public override void OperationCompleted() => Interlocked.Decrement(ref running);

    /// <summary>
    /// Runs posted work until no async handler is running, nothing is queued, and no database
    /// call is still at work on the thread pool.
    /// </summary>
    public void RunUntilIdle()
    {
        var deadline = DateTime.UtcNow.AddSeconds(30);
        for (int quiet = 0; quiet < 3;)
        {
            if (queue.TryTake(out var work, 5))
            {
                work.Callback(work.State);
                quiet = 0;
            }
            else if (DateTime.UtcNow > deadline)
                throw new TimeoutException("The page did not become idle.");
            else
                quiet = running == 0 && BusyPoolThreads() <= busyAtStart ? quiet + 1 : 0;
        }
    }

    static int BusyPoolThreads()
    {
        ThreadPool.GetMaxThreads(out int max, out _);
        ThreadPool.GetAvailableThreads(out int available, out _);
        return max - available + (int)ThreadPool.PendingWorkItemCount;
    }

    /// <summary>
    /// Decided by which synchronization context is current rather than by thread, unlike MAUI's
    /// dispatcher, which compares the calling thread with its own; work run inside Step therefore
    /// never needs dispatching.
    /// </summary>
    public bool IsDispatchRequired => Current != this;
    public bool Dispatch(Action action)
    {
        Post(_ => action(), null);
        return true;
    }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Dispatch(action));
        return true;
    }
    /// <summary>
    /// Throws where MAUI's dispatcher returns a timer, so any page that starts a dispatcher timer
    /// fails here.
    /// </summary>
    public IDispatcherTimer CreateTimer() => throw new NotSupportedException("No timer on the stand-in UI thread.");
    public IDispatcher GetForCurrentThread() => this;
}

/// <summary>A view handler with no platform view, so MAUI's own code runs as it does on a phone.</summary>
sealed class StandInHandler : IViewHandler
{
    public StandInHandler(IMauiContext context) => MauiContext = context;
    public IMauiContext MauiContext { get; private set; }
    public IElement VirtualView { get; private set; }
    IView IViewHandler.VirtualView => VirtualView as IView;
    public object PlatformView => null;
    public object ContainerView => null;
    public bool HasContainer { get; set; }
    public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
    public void SetVirtualView(IElement view) => VirtualView = view;
    /// <summary>
    /// Does nothing where a MAUI handler maps the changed property onto its platform view.
    /// </summary>
    public void UpdateValue(string property) { }
    public void Invoke(string command, object args) { }
    public void DisconnectHandler() => VirtualView = null;
    /// <summary>
    /// Every view measures as zero size, where a platform handler measures its native view.
    /// </summary>
    public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
    public void PlatformArrange(Rect frame) { }
}

/// <summary>The app's services, with the dialog delegates that MAUI asks a platform for.</summary>
sealed class DialogServices : IServiceProvider, IKeyedServiceProvider
{
    readonly IServiceProvider app;
    readonly Dictionary<string, object> dialogs;

    public DialogServices(IServiceProvider app, Dictionary<string, object> dialogs)
    {
        this.app = app;
        this.dialogs = dialogs;
    }

    public object GetService(Type serviceType) => app.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) =>
        serviceKey is string key && dialogs.TryGetValue(key, out var dialog) && serviceType.IsInstanceOfType(dialog)
            ? dialog
            : (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey)
            ?? throw new InvalidOperationException($"No service {serviceType} under '{serviceKey}'.");
}

/// <summary>The photo picker: returns the file path it is given; an empty answer cancels.</summary>
sealed class PhotoPicker : IMediaPicker
{
    readonly Phone phone;
    public PhotoPicker(Phone phone) => this.phone = phone;

    /// <summary>
    /// Always false, where MediaPicker reports whether the device can capture photos.
    /// </summary>
    public bool IsCaptureSupported => false;

    public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null)
    {
        var path = phone.PickPhoto();
        return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileResult(path));
    }

    public Task<List<FileResult>> PickPhotosAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
    public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
    public Task<FileResult> PickVideoAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
    public Task<List<FileResult>> PickVideosAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
    public Task<FileResult> CaptureVideoAsync(MediaPickerOptions options = null) => throw new NotSupportedException();
}
