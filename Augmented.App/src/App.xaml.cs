using Augmented.App.Hosting;

namespace Augmented.App;

/// <summary>
/// The application: one window showing the main page.
/// </summary>
public partial class App : Application
{
    private readonly Func<MainPage> _createPage;
    private readonly WindowPreferencesStore _windowPreferences;
    private readonly AppBootstrap _bootstrap;

    public App(Func<MainPage> _createPage, WindowPreferencesStore _windowPreferences, AppBootstrap _bootstrap)
    {
        this._createPage = _createPage;
        this._windowPreferences = _windowPreferences;
        this._bootstrap = _bootstrap;

        InitializeComponent();
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var window = new Window(_createPage());
        // The geometry saved for this display is restored as the window opens,
        // and saved again as it closes.
        _windowPreferences.Restore(window);
        window.Destroying += (_, _) => _windowPreferences.Save(window);

        _ = _bootstrap.StartAsync();
        return window;
    }
}
