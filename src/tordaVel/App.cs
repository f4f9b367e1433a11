/*
 * Runs the desktop app as a single instance, starting at the login window and swapping between the
 * login and main windows as the user signs in and out. Main reads the minimise switches into
 * static fields and claims a system-wide mutex named from the assembly GUID. It then either hands
 * focus to a running copy or starts the WPF application. Constructing App binds the static
 * instance and bootstraps logging, shared UI styling and analytics, and OnStartup then sets up
 * crash reporting and WinSparkle update checks. Unhandled exceptions are filtered and logged, and
 * LogOut tears down the session before showing the login window again.
 */
using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Linq;
using System.Diagnostics;
using System.Net.Http;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using CSCore.MediaFoundation;
using WelbeBex.Icons;
using WelbeBex.Xplat;
using static WelbeBex.Xplat.Bootstrapper;
using WelbeBex.Xplat.UI;
using tordaVel.API;
using tordaVel.Hosts;
using tordaVel.Models;
using tordaVel.UI;
using tordaVel.UI.Controllers;
using Microsoft.HockeyApp;
using Plugin.GoogleAnalytics;
using System.Security.Policy;

namespace tordaVel
{
    public class App : Application, IApp
    {
        [DllImport("user32.dll")]
        static extern bool ShowWindowAsync(HandleRef hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr windowHandle);

        /// <summary>
        /// Set from the command line in Main before any window exists; read when the login window
        /// opens and when the main window first opens.
        /// </summary>
        static bool startLoginWindowMinimised;
        static bool startMainWindowMinimised;

        [STAThread]
        public static void Main(string[] args)
        {
            // Switches are matched after trimming and lower-casing, so " --Start-Minimised "
            // counts. --start-minimised sets both flags, each of the other two sets one, and
            // unknown arguments are ignored.
            if (args != null) {
                foreach (var arg in args) {
                    if (arg?.Trim().ToLower() == "--start-minimised") {
                        startLoginWindowMinimised = true;
                        startMainWindowMinimised = true;
                    }
                    if (!startLoginWindowMinimised && arg?.Trim().ToLower() == "--start-login-minimised") {
                        startLoginWindowMinimised = true;
                    }
                    if (!startMainWindowMinimised && arg?.Trim().ToLower() == "--start-player-minimised") {
                        startMainWindowMinimised = true;
                    }
                }
            }

            // The assembly GUID names the mutex, and the Global prefix makes it visible across
            // user sessions. The mutex is held for the whole of app.Run and released when the
            // using block ends.
            var appGuid = ((GuidAttribute)Attribute.GetCustomAttribute(typeof(App).Assembly, typeof(GuidAttribute))).Value;
            using (var mutex = new System.Threading.Mutex(false, "Global\\" + appGuid)) {
                // A zero timeout makes this a non-blocking test: if another process owns the
                // mutex, this copy brings that one forward and exits without ever creating an App.
                if (!mutex.WaitOne(0, false)) {
                    // The lookup is by process name, so a renamed executable finds nothing and the
                    // second copy just exits. This copy's own process, which has no window yet, is
                    // skipped.
                    var runningProcess = Process.GetProcessesByName("tordaVel").FirstOrDefault(process => process.Id != Process.GetCurrentProcess().Id);
                    if (runningProcess != null) {
                        IntPtr handle = runningProcess.MainWindowHandle;
                        // The running copy's main window handle goes to ShowWindowAsync and then
                        // SetForegroundWindow, so that window is brought to the front.
                        ShowWindowAsync(new HandleRef(null, handle), 9);
                        SetForegroundWindow(runningProcess.MainWindowHandle);
                    }
                    return;
                }

                var app = new App();
                // The login window is the first MainWindow; later swaps go through PresentLogin
                // and PresentMainApp.
                app.Startup += (sender, propertyChangedEventArgs) => {
                    app.MainWindow = new LoginController();
                    if (startLoginWindowMinimised) {
                        app.MainWindow.WindowState = WindowState.Minimized;
                    }
                    app.MainWindow.Show();

                    var brandingResourceDictionary = new ResourceDictionary {
                        Source = new Uri("AppResources.xaml", UriKind.Relative)
                    };
                    app.Resources.MergedDictionaries.Add(brandingResourceDictionary);
                };
                app.Run();
            }
        }

        /// <summary>
        /// Exception handlers are registered and bootstrapping runs here, before Startup fires, so
        /// App.Instance and logging are ready by the time any window is built.
        /// </summary>
        public App()
        {
            AppDomain.CurrentDomain.FirstChanceException += OnFirstChanceException;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            Initialise(new Configuration {
                HostInfo = new WindowsHost(),
                BundledImagesBasePath = Path.Combine("Resources", "Images"),
                BundledFontsBasePath = Path.Combine("Resources", "Fonts")
            });
        }

        /// <summary>
        /// Crash reports saved from earlier runs are sent before updater setup continues. Every
        /// WinSparkle setting is applied before Init, which starts the updater with them.
        /// </summary>
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            HockeyClient.Current.Configure("YOUR_HOCKEYAPP_APP_ID");
            await HockeyClient.Current.SendCrashesAsync(true);

            var company = ((AssemblyCompanyAttribute)Attribute.GetCustomAttribute(GetType().Assembly, typeof(AssemblyCompanyAttribute))).Company;

            WinSparkle.SetAutomaticCheckForUpdates(1);
            WinSparkle.SetAppcastUrl("https://vendor.example/downloads/tordaVel.Installer.Update.xml");
            var version = AppInfo.Version;
            WinSparkle.SetAppDetails(company, AppInfo.Name, $"{version.Major}.{version.Minor}.{version.Build}");
            WinSparkle.SetAppBuildVersion(version.Revision.ToString());
            WinSparkle.Init();
        }

        #region Folders

        /// <summary>
        /// Each of these paths is recomputed on every read, and no folder is created here.
        /// </summary>
        public string ResourcesFolder {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources"); }
        }

        public string DocumentsFolder {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "tordaVel"); }
        }

        public string CacheFolder {
            get { return Path.Combine(Path.GetTempPath(), "tordaVel"); }
        }

        #endregion

        #region Lifestyle

        public void PresentLogin()
        {
            // Only a main window found as the first entry of Windows gets closed; any other type
            // leaves oldWindow null.
            var oldWindow = (Windows.Count > 0 ? Windows[0] : null) as MainWindowController;

            // The new window is shown before the old one closes, so a window stays open throughout
            // the swap.
            MainWindowController = null;
            MainWindow = new LoginController();
            MainWindow.Show();

            if (oldWindow == null)
                return;

            oldWindow.Close();
        }

        public void PresentMainApp()
        {
            var oldWindow = Windows[0] as LoginController;

            MainWindowController = new MainWindowController();
            MainWindow = MainWindowController;
            // The flag is cleared after first use, so a main window opened after a later login is
            // not minimised.
            if (startMainWindowMinimised) {
                MainWindow.WindowState = WindowState.Minimized;
                startMainWindowMinimised = false;
            }
            MainWindow.Show();

            if (oldWindow == null)
                return;

            oldWindow.Close();
        }

        public void OpenURL(Uri url)
        {
            // Process.Start with the absolute URI lets the shell open it in the default handler; a
            // failure is logged as a warning and not rethrown.
            try {
                Process.Start(url.AbsoluteUri.ToString());
            } catch (Exception e) {
                Log.Warning($"Couldn't open URL {url}", e);
            }
        }

        #endregion

        #region Error handlers

        void OnFirstChanceException(object sender, FirstChanceExceptionEventArgs e)
        {
        }

        void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject need not be an Exception; anything else is logged by its string
            // form.
            var exception = e.ExceptionObject as Exception;
            if (exception != null)
                ProcessUnhandledException(exception);
            else
                Log.Error($"Unknown error: {e.ExceptionObject}");
        }

        void ProcessUnhandledException(Exception ex)
        {
            // Media Foundation exceptions end here without being logged.
            if (ex is MediaFoundationException) {
                return;
            }

            // A XAML parse failure is unwrapped one level so the log shows the exception that
            // broke loading.
            if (ex is System.Windows.Markup.XamlParseException && ex.InnerException != null) {
                ex = ex.InnerException;
            }

            Log.Error("Unhandled app exception: " + ex.Message, ex);
        }

        #endregion

        #region Bootstrapper

        public MainWindowController MainWindowController { get; set; }

        public bool IsLoggingOut { get; set; }

        /// <summary>
        /// IsLoggingOut stays true while the user is cleared without being remembered, playback
        /// pauses, downloads stop and the login window replaces the main one.
        /// </summary>
        public void LogOut()
        {
            IsLoggingOut = true;
            User.SetAuthenticatedUser(null, remember: false);
            PlaybackManager.Instance.Pause();
            DownloadManager.Instance.Stop();
            PresentLogin();
            IsLoggingOut = false;
        }

        void ConfigureXplatUI()
        {
            // Registers the icon set and the look of every Alert opened through the shared UI
            // library.
            IconSource.Register(new FontAwesome5Solid());

            Alert.Configure(new Alert.Configuration {
                CornerRadius = 10.0f,
                TitleFont = BrandFont.ProximaNovaBold(16.0f),
                MessageFont = BrandFont.ProximaNovaRegular(16.0f),
                ButtonCornerRadius = 10.0f,
                PositiveButtonBackgroundColour = BrandColour.Pink,
                ButtonFont = BrandFont.ProximaNovaBold(16.0f),
                UppercaseButtonText = true,
                MaximumWidth = 400.0f
            });
        }

        public void OpenIssueReporter()
        {
            // Every value is URL-escaped and a missing one becomes empty; appVersion joins display
            // version and revision with a dot, so 1.4 and 210 give 1.4.210.
            var client = Uri.EscapeDataString(User.AuthenticatedUser?.Client?.Name ?? "");
            var appVersion = Uri.EscapeDataString(AppInfo.DisplayVersion);
            var appRevision = Uri.EscapeDataString(AppInfo.DisplayRevision);
            var osVersion = Uri.EscapeDataString(Host.OperatingSystemVersion ?? "");
            var device = Uri.EscapeDataString(Host.DeviceDescription ?? "");
            var udid = Uri.EscapeDataString(Settings.DeviceID ?? "");
            OpenURL(new Uri($"http://vendor.example/report-issue?client={client}&appVersion={appVersion}.{appRevision}&osVersion={osVersion}&device={device}&udid={udid}"));
        }

        public Uri AppStoreURL {
            get {
                return new Uri("http://vendor.example/download/tordavel");
            }
        }

        private static App instance;

        /// <summary>
        /// Throws until the App constructor has run Initialise, which sets the backing field.
        /// </summary>
        public static App Instance {
            get {
                if (instance == null)
                    throw new InvalidOperationException("App instance not bound. Have you called Initialise() from your App class constructor?");
                return instance;
            }
        }

        private bool debugModeEnabled;
        public bool DebugModeEnabled {
            get {
                return debugModeEnabled;
            }
            // DebugModeChanged is raised on every set, even when the value is unchanged, with null
            // event args.
            set {
                debugModeEnabled = value;
                DebugModeChanged?.Invoke(this, null);
            }
        }

        public event EventHandler DebugModeChanged;

        public bool AutoPlaybackStarted { get; set; }

        void Initialise(Configuration configuration)
        {
            // The instance is bound before bootstrapping so code run during Init can reach
            // App.Instance; logging calls come only after Log.SetUp.
            instance = this;
            Bootstrapper.Init(configuration);
            Log.SetUp();
            Log.Info("App bootstrapped & logger configured.");
            Log.Info($"Device time is {Log.ToLogTime(DateTimeOffset.UtcNow)}.");
            ConfigureXplatUI();

            // Setup Google Analytics.
            try {
                // Any failure in this block is logged as a warning and start-up carries on without
                // analytics.
                Log.Info($"Initialising Google Analytics with property ID UA-XXXXXXXX-X.");
                GoogleAnalytics.Current.Config.TrackingId = "UA-XXXXXXXX-X";
                GoogleAnalytics.Current.Config.AppId = "tordaVel";
                GoogleAnalytics.Current.Config.AppName = AppInfo.Name;
                GoogleAnalytics.Current.Config.AppVersion = AppInfo.DisplayVersion;
                GoogleAnalytics.Current.InitTracker();
            } catch (Exception e) {
                Log.Warning($"Couldn't initialise Google Analytics.", e);
            }
        }

        #endregion
    }
}
