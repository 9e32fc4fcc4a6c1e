/*
 * Drives the WinUI app's startup and lifetime. On launch it reads the activation kind and tries to
 * register under the key "main". If another process already owns that key, it hands the activation
 * over and kills its own process. Otherwise it runs first-run setup, starts background shortcut
 * and link checks, builds MainWindow, restores its saved placement and shows or hides it. Later
 * activations reach App_Activated and toast clicks reach
 * ToastNotificationManagerCompat_OnActivated, and both queue window work onto a UI dispatcher.
 * After the window content first loads, it looks for an older installed package and guides the
 * user through dialogs to uninstall it or open the system apps settings.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

using cti_win.Sources.Datas;
using cti_win.Sources.Logic;
using cti_win.Sources.Utils;
using cti_win.Sources.Views;

using CommunityToolkit.Mvvm.DependencyInjection;

using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.AppLifecycle;

using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;

using WinUIEx;

namespace cti_win
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Static with a private setter, so only App can assign it.
        /// </summary>
        public static FrameworkElement MainRoot { get; private set; }

        /// <summary>
        /// Captured from the UI thread in OnLaunched and null before that; handlers that touch the
        /// window fall back to it when _mainWindow is null or use it directly.
        /// </summary>
        public static DispatcherQueue DispatcherQueue { get; private set; }

        /// <summary>
        /// The single main window, null until OnLaunched builds it; every handler checks it or
        /// relies on an earlier check before using it.
        /// </summary>
        private MainWindow? _mainWindow = null;

        /// <summary>
        /// Package identifier handed to MsixMigration both to detect the earlier installation and
        /// to uninstall it.
        /// </summary>
        private const string OLD_PACKAGE_NAME = "8eaa0c99-7db4-4d14-83a3-3b669a2b505b";
        /// <summary>
        /// Ensures CheckOldVersionAsync runs at most once per process.
        /// </summary>
        private bool _oldVersionChecked = false;

        /// <summary>
        /// Initializes the singleton application object. This is the first line of authored code
        /// executed, and as such is the logical equivalent of main() or WinMain().
        /// </summary>
        public App()
        {
            Console.WriteLine("App STARTING");
            this.InitializeComponent();
            // Logging starts in the constructor, before OnLaunched, because every later step
            // writes through Logger.Instance.
            Logger.InitNLog();
            // Local settings must be ready before OnLaunched reads FirstSetup, StartMinimized and
            // the window placement keys.
            MyUtils.InitLocalSettings();
        }

        /// <summary>
        /// Invoked when the application is launched.
        /// </summary>
        /// <param name="args">Details about the launch request and process.</param>
        protected override async void OnLaunched(Microsoft.UI.Xaml.LaunchActivatedEventArgs args)
        {
            Console.WriteLine("OnLaunched");

            // Only a startup-task activation with the matching task id can set this; every other
            // activation kind shows the window.
            bool startMinimized = false;
            // Filled only for a plain Launch activation and passed to MainWindow either way, so
            // MainWindow may receive null.
            string[]? commandLineArgs = null;

            // Retrieve the activation arguments
            AppActivationArguments activatedEventArgs = AppInstance.GetCurrent().GetActivatedEventArgs();

            // Activation details come from AppInstance rather than the args parameter, which lets
            // protocol and startup-task activations be told apart; a protocol URI is only logged
            // here.
            if (activatedEventArgs.Kind == ExtendedActivationKind.Protocol)
            {
                Console.WriteLine("OnLaunched: Protocol");
                IProtocolActivatedEventArgs? protocolActivatedEventArgs = activatedEventArgs.Data as IProtocolActivatedEventArgs;
                Logger.Instance.Debug(this, $"OnLaunched Protocol: {protocolActivatedEventArgs?.Uri}");
            }
            else if (activatedEventArgs.Kind == ExtendedActivationKind.StartupTask)
            {
                Console.WriteLine("OnLaunched: StartupTask");

                IStartupTaskActivatedEventArgs? startupTaskActivatedEventArgs = activatedEventArgs.Data as IStartupTaskActivatedEventArgs;
                Logger.Instance.Debug(this, $"OnLaunched StartupTask: {startupTaskActivatedEventArgs?.TaskId}");

                // This id must match the one passed to StartupTask.GetAsync in SetLaunchAtStartup;
                // a missing StartMinimized setting reads as false.
                if ("StartupTaskID" == startupTaskActivatedEventArgs?.TaskId)
                {
                    startMinimized = MyUtils.ReadSettingAsBool("StartMinimized") ?? false;
                }
            }
            else if (activatedEventArgs.Kind == ExtendedActivationKind.Launch)
            {
                // Environment.GetCommandLineArgs puts the executable path first, followed by the
                // actual arguments.
                commandLineArgs = Environment.GetCommandLineArgs();
                Logger.Instance.Debug(this, $"OnLaunched Launch - GetCommandLineArgs: {string.Join(", ", commandLineArgs)}");
            }

            // The first process to register "main" owns it; later processes get back the existing
            // instance, so IsCurrent is false for them.
            var mainInstance = AppInstance.FindOrRegisterForKey("main");

            // If we are NOT the main instance…
            if (!mainInstance.IsCurrent)
            {
                // Redirect the activation (and args) to the "main" instance, and exit.
                await mainInstance.RedirectActivationToAsync(activatedEventArgs);
                // The secondary process ends here without creating a window; the owner receives
                // the redirected activation through the Activated handler App_Activated.
                Process.GetCurrentProcess().Kill();
                return;
            }

            // A missing FirstSetup value counts as true, so a fresh install runs this block once
            // and then stores false so later launches skip it.
            bool? firstSetup = MyUtils.ReadSettingAsBool("FirstSetup");
            if (firstSetup ?? true)
            {
                MyUtils.CreateShortcut(true);
                MyUtils.AddUpdateAppSettings("FirstSetup", false);
                // SetLaunchAtStartup is async void, so launch continues without waiting for the
                // startup task request to finish.
                SetLaunchAtStartup(true); //not [startMinimized]
            }

            // Both tasks are discarded rather than awaited, so launch proceeds while they run and
            // their outcome is not observed here.
            _ = MyUtils.CheckCtiLinkAsync();

            // The import method itself decides whether to parse, based on the shortcut data
            // already stored in settings.
            _ = TryImport3CXShortcutAsync();

            MyUtils.DisplayAllSettings(MyUtils.GetAppVersion());

            Logger.Instance.Debug(this, $"OnLaunched initializing MainWindow... StartMinimized[{startMinimized}]");
            // Subscribed only by the owning instance, after the redirect check, so activations
            // redirected from later processes land in App_Activated.
            Microsoft.Windows.AppLifecycle.AppInstance.GetCurrent().Activated += App_Activated;

            // Command-line arguments from a plain launch reach MainWindow through its constructor;
            // later launches arrive via OnLaunchedWithArgsAsync instead.
            _mainWindow = new MainWindow(commandLineArgs)
            {
                Title = "AppName".GetLocalized()
            };

            _mainWindow.SetIcon("Images/favicon.ico");

            // MainWindow raises this when the app should quit; the handler closes logging and
            // calls Exit.
            _mainWindow.ExitApplication += MainWindow_ExitApplication;

            // Every activation of the window goes through MainWindow_Activated, which clears toast
            // history when the window becomes active.
            _mainWindow.Activated += MainWindow_Activated;

            // Captured on the UI thread so callbacks from other threads can queue work back onto
            // it.
            App.DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread();

            // Toast clicks are handled only after the window exists; the handler still checks
            // _mainWindow before use.
            ToastNotificationManagerCompat.OnActivated += ToastNotificationManagerCompat_OnActivated;

            // Two sets of saved bounds are read. The w_ values are what gets applied to the
            // window, while the real_w_ values are tested against GetWorkingArea(true) to decide
            // whether the saved spot is still on screen.
            try
            {
                double? left = MyUtils.ReadSettingAsDouble("w_left");
                double? top = MyUtils.ReadSettingAsDouble("w_top");
                double? width = MyUtils.ReadSettingAsDouble("w_width");
                double? height = MyUtils.ReadSettingAsDouble("w_height");
                double? rleft = MyUtils.ReadSettingAsDouble("real_w_left");
                double? rtop = MyUtils.ReadSettingAsDouble("real_w_top");
                double? rwidth = MyUtils.ReadSettingAsDouble("real_w_width");
                double? rheight = MyUtils.ReadSettingAsDouble("real_w_height");
                bool? maximized = MyUtils.ReadSettingAsBool("w_maximized");
                Windows.Foundation.Rect realWorkingArea = MyUtils.GetWorkingArea(true);
                Windows.Foundation.Rect workingArea = MyUtils.GetWorkingArea();

                Logger.Instance.Debug(this, $"OnLaunched: REAL WORKING AREA: {realWorkingArea}");
                Logger.Instance.Debug(this, $"OnLaunched: WORKING AREA: {workingArea}");

                // Restoring needs both saved corners inside the real working area. For example,
                // rleft 100, rtop 50, rwidth 800 and rheight 600 require points (100,50) and
                // (900,650) to be inside; otherwise the window is maximized instead.
                if (rwidth != null && rheight != null && rleft != null && rtop != null)
                {
                    if (realWorkingArea.Contains(new Windows.Foundation.Point(rleft!.Value, rtop!.Value))
                    && realWorkingArea.Contains(new Windows.Foundation.Point(rwidth!.Value + rleft.Value, rheight.Value + rtop.Value)))
                    {
                        Logger.Instance.Debug(this, $"OnLaunched: restoring last window position.");

                        // A maximized window is first moved to its saved spot before Maximize;
                        // when starting minimized it is only moved, so it can be shown later
                        // without being maximized.
                        if (maximized != null && maximized.Value)
                        {
                            _mainWindow!.Move((int)left!.Value, (int)top!.Value);
                            if (!startMinimized)
                            {
                                _mainWindow!.Maximize();
                            }
                        }
                        else
                        {
                            // The w_ values are applied as stored; only the real_w_ values were
                            // checked against the screen.
                            _mainWindow!.MoveAndResize(left!.Value, top!.Value, width!.Value, height!.Value);
                        }
                    }
                    else
                    {
                        Logger.Instance.Debug(this, $"OnLaunched: Can't restore the last window position.");
                        // When the saved spot is off screen, maximized is stored so the next
                        // launch starts from the same choice.
                        MyUtils.AddUpdateAppSettings("w_maximized", true);
                        if (!startMinimized)
                        {
                            _mainWindow!.Maximize();
                        }
                    }
                }
                else if (maximized != null && maximized.Value && !startMinimized)
                {
                    _mainWindow!.Maximize();
                }
                else if (left == null && top == null && width == null && height == null && maximized == null && rleft == null && rtop == null && rwidth == null && rheight == null)
                {
                    Logger.Instance.Debug(this, $"OnLaunched: Seems like the first launch of the application.");
                    MyUtils.AddUpdateAppSettings("w_maximized", true);
                    if (!startMinimized)
                    {
                        _mainWindow!.Maximize();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(this, "OnLaunched", ex);
            }

            // The old-version check needs a XamlRoot for its dialogs, so it waits for the
            // content's Loaded event instead of running here.
            if (_mainWindow.Content is FrameworkElement frameworkElement)
            {
                frameworkElement.Loaded += MainWindowContent_Loaded;
            }

            // The window is always activated first; when starting minimized it is hidden right
            // after, so it exists but stays out of sight.
            _mainWindow?.Activate();
            if (startMinimized)
            {
                _mainWindow!.Hide();
            }
        }

        /// <summary>
        /// Runs on the first Loaded of the window content and removes itself so later Loaded events
        /// don't rerun it.
        /// </summary>
        private async void MainWindowContent_Loaded(object sender, RoutedEventArgs e)
        {
            Logger.Instance.Debug(this, $"MainWindowContent_Loaded");

            try
            {
                if (sender is FrameworkElement frameworkElement)
                {
                    frameworkElement.Loaded -= MainWindowContent_Loaded;
                }

                if (!_oldVersionChecked)
                {
                    // Set before the await, so a second call during the dialog cannot start
                    // another check.
                    _oldVersionChecked = true;

                    Logger.Instance.Debug(this, "MainWindowContent_Loaded: checking old MSIX version...");
                    await CheckOldVersionAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(this, $"MainWindowContent_Loaded:", ex);
            }
        }



        /// <summary>
        /// Parses the external log only when no shortcut data is stored or ModifiedByCTI is false;
        /// once that flag is set, stored shortcuts are left untouched. The result enum is only
        /// logged.
        /// </summary>
        private async Task TryImport3CXShortcutAsync()
        {
            ShortcutsData? shortcutsData = ShortcutUtils.ReadShortcutDataFromSettings();
            if (shortcutsData == null || !shortcutsData.ModifiedByCTI)
            {
                Logger.Instance.Debug(this, $"TryImport3CXShortcutAsync...");
                ShortcutUtils.Parse3CXLogAndStoreShortcutResultEnum result = await ShortcutUtils.Parse3CXLogAndStoreShortcutDataAsync();
                Logger.Instance.Debug(this, $"TryImport3CXShortcut : [{result}]");
            }
            else //we've already tried to import shortcut data from 3cx logs and user might have already changed it since.
            {
                Logger.Instance.Debug(this, $"TryImport3CXShortcutAsync : nothing to do, user might have already edit the shortcuts");
            }
        }

        /// <summary>
        /// The toast callback is queued on the window's dispatcher, or on the static
        /// DispatcherQueue when there is no window; with no window the toast is dropped after
        /// parsing.
        /// </summary>
        private void ToastNotificationManagerCompat_OnActivated(ToastNotificationActivatedEventArgsCompat e)
        {
            Logger.Instance.Debug(this, "ToastNotificationManagerCompat_OnActivated: 1");

            // Need to dispatch to UI thread if performing UI operations
            ((_mainWindow?.DispatcherQueue) ?? DispatcherQueue).TryEnqueue(async delegate
            {
                Logger.Instance.Debug(this, "ToastNotificationManagerCompat_OnActivated: 2");

                ToastArguments args = ToastArguments.Parse(e.Argument);
                if (_mainWindow != null)
                {
                    // Any argument whose key is "ignore", whatever its value, keeps the window in
                    // the background; the toast is still passed to MainWindow.
                    bool bringToFront = true;
                    foreach (var arg in args)
                    {
                        if (arg.Key == "ignore")
                        {
                            bringToFront = false;
                            break;
                        }
                    }
                    if (bringToFront)
                    {
                        // Bringing the window forward is queued as a separate item, so
                        // OnToastNotificationActivatedAsync below starts before the window comes
                        // to the front.
                        DispatcherQueue.TryEnqueue(() =>
                        {
                            _mainWindow!.Activate();
                            WindowHelper.DoSetForegroundWindow(_mainWindow);
                        });
                    }
                    await _mainWindow!.OnToastNotificationActivatedAsync(args);
                }
            });
        }

        /// <summary>
        /// The try/catch keeps an exception from the awaited call inside this async void handler.
        /// </summary>
        private async void MainWindow_Activated(object sender, WindowActivatedEventArgs e)
        {
            Logger.Instance.Debug(this, $"MainWindow_Activated");

            try
            {
                // Every state other than Deactivated, such as CodeActivated or PointerActivated,
                // counts as active and clears toast history.
                bool active = e.WindowActivationState != WindowActivationState.Deactivated;

                Logger.Instance.Debug(this, $"Window activation state = {e.WindowActivationState}");
                if (active)
                {
                    if (_mainWindow != null)
                    {
                        await _mainWindow!.DoClearToastHistoryAsync();
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Instance.Error(this, $"MainWindow_Activated:", ex);
            }
        }

        private void MainWindow_ExitApplication(object? sender, EventArgs e)
        {
            Logger.Instance.Debug(this, "MainWindow_ExitApplication");

            // Logging is shut down before Exit so pending log output is written while the process
            // is still running.
            Logger.ShutdownNLog();
            this.Exit();
        }

        /// <summary>
        /// Handles activations redirected from secondary processes. Window work goes through a
        /// dispatcher rather than assuming this handler runs on the UI thread.
        /// </summary>
        private void App_Activated(object? sender, AppActivationArguments args)
        {
            Logger.Instance.Debug(this, $"App_Activated: {args.Kind}");

            // A protocol activation only brings the window forward; its URI is logged but not
            // acted on.
            if (args.Kind == ExtendedActivationKind.Protocol)
            {
                IProtocolActivatedEventArgs? protocolActivatedEventArgs = args.Data as IProtocolActivatedEventArgs;
                Logger.Instance.Debug(this, $"App_Activated Protocol: {protocolActivatedEventArgs?.Uri}");

                if (_mainWindow != null)
                {
                    DispatcherQueue.TryEnqueue(() =>
                    {
                        _mainWindow!.Activate();
                        WindowHelper.DoSetForegroundWindow(_mainWindow);
                    });
                }
            }
            else if (args.Kind == ExtendedActivationKind.StartupTask)
            {
                // A startup-task activation of the running instance is only logged.
                IStartupTaskActivatedEventArgs? startupTaskActivatedEventArgs = args.Data as IStartupTaskActivatedEventArgs;
                Logger.Instance.Debug(this, "App_Activated StartupTask: " + startupTaskActivatedEventArgs?.TaskId);
            }
            else if (args.Kind == ExtendedActivationKind.Launch)
            {
                ILaunchActivatedEventArgs? launchActivatedEventArgs = args.Data as ILaunchActivatedEventArgs;
                Logger.Instance.Debug(this, "App_Activated Launch - launchActivatedEventArgs.Arguments: " + launchActivatedEventArgs?.Arguments);
                // Splitting on single spaces means quoted arguments containing spaces are split
                // apart and repeated spaces give empty entries. For example, "a  b" yields "a",
                // "", "b". Arguments being null leaves arguments null and nothing is queued.
                string[]? arguments = launchActivatedEventArgs?.Arguments.Split(' ');
                if (arguments != null)
                {
                    Logger.Instance.Debug(this, "App_Activated Launch - arguments: " + string.Join(", ", arguments));

                    ((_mainWindow?.DispatcherQueue) ?? DispatcherQueue).TryEnqueue(async () =>
                    {
                        if (_mainWindow != null)
                        {
                            var result = await _mainWindow!.OnLaunchedWithArgsAsync(arguments);

                            // EVENT_IGNORED means MainWindow did not handle the arguments, so the
                            // call is treated as a plain relaunch and the window is shown.
                            if (result == MainWindow.LAUNCH_EVENT_RESULT.EVENT_IGNORED)
                            {
                                Logger.Instance.Debug(this, "App_Activated Launch - Not a 3CX launch, likely to be a normal launch.");
                                _mainWindow!.Activate();
                                WindowHelper.DoSetForegroundWindow(_mainWindow);
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// An async void method, so callers cannot await it; the try/catch keeps exceptions from
        /// escaping. The task id matches the one OnLaunched checks.
        /// </summary>
        private async void SetLaunchAtStartup(bool enable)
        {
            Logger.Instance.Debug(this, $"SetLaunchAtStartup");
            try
            {
                StartupTask startupTask = await StartupTask.GetAsync("StartupTaskID");
                Logger.Instance.Debug(this, $"SetLaunchAtStartup: startupTask.State: {startupTask.State}");

                // Only two cases change anything: Disabled with enable requests enabling, and
                // Enabled without enable disables. The user-disabled, policy-disabled and any
                // other states are only logged.
                switch (startupTask.State)
                {
                    case StartupTaskState.Disabled:
                        // Task is disabled but can be enabled.
                        if (enable)
                        {
                            Logger.Instance.Debug(this, $"SetLaunchAtStartup: Enabling...");
                            // The state returned by RequestEnableAsync is not inspected.
                            await startupTask.RequestEnableAsync();
                        }
                        else
                        {
                            Logger.Instance.Debug(this, $"SetLaunchAtStartup: Nothing to do...");
                        }
                        break;

                    case StartupTaskState.DisabledByUser:
                        // Task is disabled and user must enable it manually.
                        if (enable)
                        {
                            Logger.Instance.Debug(this, $"SetLaunchAtStartup: Unable to change state of startup task via the application.");
                        }
                        else
                        {
                            Logger.Instance.Debug(this, $"SetLaunchAtStartup: Unable to change state of startup task.");
                        }
                        break;
                    case StartupTaskState.DisabledByPolicy:
                        // Task is disabled and can't be enabled due to Group Policy.
                        if (enable)
                        {
                            Logger.Instance.Debug(this, $"SetLaunchAtStartup: Unable to change state of startup task via the application.");
                        }
                        else
                        {
                            Logger.Instance.Debug(this, $"SetLaunchAtStartup: Unable to change state of startup task.");
                        }
                        break;

                    case StartupTaskState.Enabled:
                        if (enable)
                        {
                            Logger.Instance.Debug(this, $"SetLaunchAtStartup: Nothing to do...");
                        }
                        else
                        {
                            Logger.Instance.Debug(this, $"SetLaunchAtStartup: Disabling...");
                            startupTask.Disable();
                        }
                        break;

                    default:
                        Logger.Instance.Debug(this, $"SetLaunchAtStartup: Unable to change state of startup task.");
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(this, $"SetLaunchAtStartup:", ex);
            }
        }

        /// <summary>
        /// The dialog appears only when the old package is found; absence or a detection exception
        /// ends with a log line.
        /// </summary>
        private async Task CheckOldVersionAsync()
        {
            try
            {
                Logger.Instance.Info(this, $"CheckOldVersionAsync: START - package=[{OLD_PACKAGE_NAME}]");
                bool installed = MsixMigration.IsPackageInstalled(OLD_PACKAGE_NAME);
                Logger.Instance.Info(this, $"CheckOldVersionAsync: IsPackageInstalled => {installed}");

                if (!installed)
                {
                    Logger.Instance.Info(this, "CheckOldVersionAsync: old package not installed.");
                    return;
                }

                Logger.Instance.Info(this, "CheckOldVersionAsync: old CTI version detected.");
                await ShowOldVersionDialogAsync();
                Logger.Instance.Info(this, "CheckOldVersionAsync: END");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(this, "CheckOldVersionAsync", ex);
            }
        }

        /// <summary>
        /// Each null check stops with a log entry, because the dialog can only be shown with a
        /// XamlRoot from loaded window content.
        /// </summary>
        private async Task ShowOldVersionDialogAsync()
        {
            try
            {
                Logger.Instance.Info(this, "ShowOldVersionDialogAsync: START");

                if (_mainWindow == null)
                {
                    Logger.Instance.Error(this, "ShowOldVersionDialogAsync: _mainWindow is null.");
                    return;
                }

                if (_mainWindow.Content == null)
                {
                    Logger.Instance.Error(this, "ShowOldVersionDialogAsync: _mainWindow.Content is null.");
                    return;
                }

                if (_mainWindow.Content.XamlRoot == null)
                {
                    Logger.Instance.Error(this, "ShowOldVersionDialogAsync: XamlRoot is null.");
                    return;
                }

                Logger.Instance.Info(this, "ShowOldVersionDialogAsync: showing dialog...");

                // The Style lookup uses as, so a resource that is not a Style leaves the dialog
                // with its default style.
                var dialog = new ContentDialog
                {
                    Title = "OldVersionDetectedTitle".GetLocalized(),
                    Content = "OldVersionDetectedMessage".GetLocalized(),
                    PrimaryButtonText = "OldVersionUninstallButton".GetLocalized(),
                    CloseButtonText = "OldVersionLaterButton".GetLocalized(),
                    XamlRoot = _mainWindow.Content.XamlRoot,
                    Style = Microsoft.UI.Xaml.Application.Current.Resources["DefaultContentDialogStyle"] as Microsoft.UI.Xaml.Style
                };

                var result = await dialog.ShowAsync();
                Logger.Instance.Info(this, $"ShowOldVersionDialogAsync: result={result}");

                // Any close other than the primary button, including Escape, counts as postponing,
                // and the check is not offered again in this process.
                if (result == ContentDialogResult.Primary)
                {
                    await UninstallOldVersionAsync();
                }
                else
                {
                    Logger.Instance.Info(this, "User postponed old version uninstallation.");
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(this, "ShowOldVersionDialogAsync", ex);
            }
        }

        /// <summary>
        /// Success repeats the first-run work from OnLaunched: it removes old files, recreates the
        /// desktop shortcut and stores FirstSetup false. A false result or an exception both lead
        /// to the failure dialog.
        /// </summary>
        private async Task UninstallOldVersionAsync()
        {
            try
            {
                Logger.Instance.Info(this, "Trying to uninstall old CTI version...");
                var (success, error) = await MsixMigration.TryUninstallAsync(OLD_PACKAGE_NAME);

                if (success)
                {
                    Logger.Instance.Info(this, "Old CTI version successfully uninstalled.");

                    MyUtils.CleanOldFiles();
                    Logger.Instance.Info(this, $"Recreating CTI desktop shortcut...");
                    MyUtils.CreateShortcut(true);
                    MyUtils.AddUpdateAppSettings("FirstSetup", false);

                    await ShowOldVersionUninstallSuccessAsync();
                }
                else
                {
                    Logger.Instance.Error(this, "Unable to uninstall old CTI version: " + error);
                    await ShowOldVersionUninstallFailedAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(this, "UninstallOldVersionAsync", ex);
                await ShowOldVersionUninstallFailedAsync();
            }
        }

        private async Task ShowOldVersionUninstallSuccessAsync()
        {
            try
            {
                // The _mainWindow! access relies on ShowOldVersionDialogAsync having verified the
                // window, content and XamlRoot earlier in this same call chain.
                var dialog = new ContentDialog
                {
                    Title = "OldVersionUninstallSuccessTitle".GetLocalized(),
                    Content = "OldVersionUninstallSuccessMessage".GetLocalized(),
                    CloseButtonText = "OK".GetLocalized(),
                    XamlRoot = _mainWindow!.Content.XamlRoot,
                    Style = Microsoft.UI.Xaml.Application.Current.Resources["DefaultContentDialogStyle"] as Microsoft.UI.Xaml.Style
                };

                await dialog.ShowAsync();
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(this, "ShowOldVersionUninstallSuccessAsync", ex);
            }
        }

        /// <summary>
        /// Offers the system apps page as the manual route when automatic uninstall fails; closing
        /// the dialog does nothing further.
        /// </summary>
        private async Task ShowOldVersionUninstallFailedAsync()
        {
            try
            {
                var dialog = new ContentDialog
                {
                    Title = "OldVersionUninstallFailedTitle".GetLocalized(),
                    Content = "OldVersionUninstallFailedMessage".GetLocalized(),
                    PrimaryButtonText = "OldVersionOpenWindowsAppsButton".GetLocalized(),
                    CloseButtonText = "OldVersionCloseButton".GetLocalized(),
                    XamlRoot = _mainWindow!.Content.XamlRoot,
                    Style = Microsoft.UI.Xaml.Application.Current.Resources["DefaultContentDialogStyle"] as Microsoft.UI.Xaml.Style
                };

                var result = await dialog.ShowAsync();

                if (result == ContentDialogResult.Primary)
                {
                    await OpenWindowsInstalledAppsAsync();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(this, "ShowOldVersionUninstallFailedAsync", ex);
            }
        }

        private async Task OpenWindowsInstalledAppsAsync()
        {
            try
            {
                Logger.Instance.Info(this, "Opening Windows installed applications settings...");

                // ms-settings:appsfeatures opens the Settings page that lists installed apps,
                // where the old package can be removed by hand.
                var uri = new Uri("ms-settings:appsfeatures");
                bool launched = await Windows.System.Launcher.LaunchUriAsync(uri);

                // A false result from LaunchUriAsync is only logged; nothing else is tried.
                Logger.Instance.Debug(this, $"LaunchUriAsync ms-settings:appsfeatures => {launched}");
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(this, "OpenWindowsInstalledAppsAsync", ex);
            }
        }
    }
}
