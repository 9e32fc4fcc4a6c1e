/*
 * Hosts the app's window. It holds a frame that opens on a splash page and then slides to a web
 * view page, and it also handles tray commands, toast notifications and modal dialogs. As the
 * frame changes page, the navigation handlers detach the outgoing page's events and attach the
 * incoming page's events, so page events reach the window only while that page is shown. Launch
 * arguments come either at construction or later through OnLaunchedWithArgsAsync; they are parsed
 * and handed to the web view, with a high-priority toast when the user may not see the call. A
 * close is cancelled and turned into a question unless Exit has run, and window geometry is saved
 * to app settings on each close.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using CommunityToolkit.Mvvm.Input;
using cti_win.Sources.Datas;
using cti_win.Sources.Logic;
using cti_win.Sources.Utils;
using cti_win.Sources.Views.UI;
using Microsoft.Toolkit.Uwp.Notifications;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml.Navigation;
using Newtonsoft.Json;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Dwm;
using Windows.Win32.UI.WindowsAndMessaging;
using WinUIEx;
using ApplicationData = Windows.Storage.ApplicationData;

namespace cti_win.Sources.Views;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Set when the splash page reports an update. It is copied into the web view's navigation
    /// parameter when the splash finishes, and nothing in this class resets it.
    /// </summary>
    private bool _updateAvailable = false;
    /// <summary>
    /// Becomes true once Exit has run; MainWindowClosed then lets the close go ahead instead of
    /// cancelling it and asking the user.
    /// </summary>
    private bool _exitAsk = false;
    /// <summary>
    /// Last instance of each dialog. A new instance is created for each show, and IsLoaded on the
    /// old one is used to tell whether it is still on screen.
    /// </summary>
    private UpdateContentDialog _updateContentDialog;
    private AboutContentDialog _aboutContentDialog;
    private SettingsContentDialog _settingsContentDialog;
    /// <summary>
    /// Created on the first incoming-call toast and reused for later ones.
    /// </summary>
    private ToastNotifierCompat _toastNotifierCompat;
    /// <summary>
    /// Arguments given at construction. They are consumed once when the splash finishes and then
    /// set to null, so the same event is not replayed.
    /// </summary>
    private string[] _launchArguments;
    
    /// <summary>
    /// Raised as the last step of Exit, after the web view is closed and the tray icon disposed;
    /// the subscriber is expected to end the process.
    /// </summary>
    public event EventHandler ExitApplication;

    public MainWindow(string[] arguments)
    {
        _launchArguments = arguments;
        InitializeComponent();
        Closed += MainWindowClosed;
            
        // Both handlers are attached before the first Navigate, so Frame_Navigated already sees
        // the splash page and subscribes to its SplashDone and UpdateAvailable events.
        Frame.Navigating += Frame_Navigating;
        Frame.Navigated += Frame_Navigated;
        Frame.Navigate(typeof(MySplashScreen));
    }
        
    private void MainWindowClosed(object sender, WindowEventArgs args)
    {
        Logger.Instance.Debug(this, $"MainWindow_Closed: _exitAsk: {_exitAsk}");
        
        // Si l'application c'est fermé d'elle meme alors on ne demande rien a l'utilisateur
        if (!_exitAsk)
        {
            Logger.Instance.Debug(this, "MainWindow_Closed: Asking user what to do.");
            // Handled cancels the close, so the window stays while ShowAskLeave asks; a close goes
            // through without asking only after Exit has set _exitAsk.
            args.Handled = true;
            ShowAskLeave();
        }
        
        // On sauvegarde la position de la fenetre
        SaveSize();
    }
        
    /// <summary>
    /// Primary keeps the app running and toggles the window's visibility, Secondary runs the full
    /// Exit. Any other result, such as dismissing the dialog, leaves everything as it is. Other
    /// dialogs are hidden first so this one can take the XamlRoot.
    /// </summary>
    private async void ShowAskLeave()
    {
        HideContentDialog();
        ContentDialogResult result;
        try
        {
            result = await AskLeaveContentDialog.ShowAsync();
        }
        catch (Exception exception)
        {
            // Another dialog still open or closing on this XamlRoot makes ShowAsync throw.
            Logger.Instance.Error(this, nameof(ShowAskLeave), exception);
            return;
        }
        if (result == ContentDialogResult.Primary)
        {
            ShowHideWindow();
        }
        else if (result == ContentDialogResult.Secondary)
        {
            Exit();
        }
    }
        
    public async Task DoClearToastHistoryAsync()
    {
        Logger.Instance.Debug(this, "DoClearToastHistoryAsync");
        // Forwards the request only while the frame shows the web view; on the splash page or any
        // other page it does nothing.
        if (Frame.Content is WebView webView)
        {
            webView.DoClearToastHistory();
        }
    }
        
    public async Task OnToastNotificationActivatedAsync(ToastArguments args)
    {
        Logger.Instance.Debug(this, $"OnToastNotificationActivatedAsync: {args}");
        // Toasts from DoCheckUpdate carry action=ShowUpdateDialog and open the update dialog here.
        // Every other activation, including the incoming-call toast and its open_cti and ignore
        // buttons, is passed to the web view if it is shown.
        if (args.TryGetValue("action", out string value) && value == "ShowUpdateDialog")
        {
            await ShowUpdateContentDialog();
        }
        else
        {
            if (Frame.Content is WebView webView)
            {
                webView.OnToastNotificationActivated(args);
            }
        }
    }
        
    /// <summary>
    /// Returns EVENT_IGNORED unless the web view is shown, a user is logged in and the arguments
    /// parse as valid. A valid event is always forwarded to the web view. A toast is added when the
    /// window is hidden, not active, or the web view is off its main page.
    /// </summary>
    public async Task<LAUNCH_EVENT_RESULT> OnLaunchedWithArgsAsync(string[] arguments)
    {
        Logger.Instance.Debug(this, $"OnLaunchedWithArgsAsync: {arguments}");
            
        if (Frame.Content is WebView webView)
        {
            if (!UserInfos_Singleton.Instance.IsUserLogged())
            {
                Logger.Instance.Debug(this, "OnLaunchedWithArgsAsync: user is not logged, ignoring event");
                return LAUNCH_EVENT_RESULT.EVENT_IGNORED;
            }
            
            GardedexCtiArgs gardedexCtiArgs = new GardedexCtiArgs(arguments);
            if (gardedexCtiArgs.IsValid())
            {
                // Tri-state value from IsWindowForeground. Only 0 counts as "not foreground"
                // below, so an unknown state (-1) does not by itself trigger the toast.
                int foreground = IsWindowForeground();
                bool isOnMainPage = await webView.IsOnMainPageAsync();
                // Example: visible, foreground 1 and on the main page gives no toast. Visible,
                // foreground 1 but on another page gives a toast with redirect_to_main_page set to
                // True.
                if (!this.Visible  || foreground == 0 || !isOnMainPage)
                {
                    Logger.Instance.Debug(this, "OnLaunchedWithArgsAsync: not visible/foreground or not on the main page, showing a toast");
                    ShowCallEventToast(gardedexCtiArgs, this.Visible, foreground, !isOnMainPage);
                }
                
                Logger.Instance.Debug(this, "OnLaunchedWithArgsAsync: visible, passing event to webview...");
                await webView.CallEventAsync(gardedexCtiArgs);

                return LAUNCH_EVENT_RESULT.EVENT_SHOW_NOTIFICATION;
            }

            Logger.Instance.Debug(this, "OnLaunchedWithArgsAsync: ignoring event");
            return LAUNCH_EVENT_RESULT.EVENT_IGNORED;
        }

        return LAUNCH_EVENT_RESULT.EVENT_IGNORED;
    }
        
    /// <summary>
    /// Builds a long, high-priority toast showing the caller's number and name. It carries
    /// action=IncomingCall and the redirect flag, plus two buttons whose arguments (open_cti,
    /// ignore) return through OnToastNotificationActivatedAsync to the web view.
    /// </summary>
    private void ShowCallEventToast(GardedexCtiArgs gardedexCtiArgs, bool visible, int foreground, bool redirectToMainPage)
    {
        Logger.Instance.Debug(this, $"ShowCallEventToast: " +
                                    $"gardedexCtiArgs[{gardedexCtiArgs}] " +
                                    $"-- visible[{visible}] " +
                                    $"-- foreground[{foreground}] " +
                                    $"-- redirectToMainPage[{redirectToMainPage}]");
            
        Logger.Instance.Debug(this, "MyWebView_WebMessageReceived: INCOMMING CALL MESSAGE");
        if (_toastNotifierCompat == null)
        {
            _toastNotifierCompat = ToastNotificationManagerCompat.CreateToastNotifier();
        }

        ToastContentBuilder toastContentBuilder = new ToastContentBuilder()
            // Affiche la notification plus longtemps qu'a l'accoutumé
            .SetToastDuration(ToastDuration.Long)
            .AddArgument("action", "IncomingCall")
            .AddArgument("redirect_to_main_page", redirectToMainPage.ToString())
            .AddText("CallIncoming".GetLocalized())
            .AddText(
                $"{"CallIncomingMessage".GetLocalized()} {gardedexCtiArgs.callerNumber} {gardedexCtiArgs.callerName}")
            .AddAppLogoOverride(new Uri("ms-appx:///Images/cti2.png"));

        toastContentBuilder.AddButton(new ToastButton()
            .AddArgument("open_cti", "true")
            .SetContent(visible && foreground != 0 ? "ViewMainPage".GetLocalized() : "OpenCti".GetLocalized())
            .SetImageUri(visible && foreground != 0 ? new Uri("ms-appx:///Images/icon-main-page.png") : new Uri("ms-appx:///Images/icon-open.png")));
            
        toastContentBuilder.AddButton(new ToastButton()
            .AddArgument("ignore", "true")
            .SetContent("CallIgnore".GetLocalized())
            .SetImageUri(new Uri("ms-appx:///Images/icon-ignore.png")));
        // The builder's XML is wrapped in a plain ToastNotification so Priority can be set to High
        // before the compat notifier shows it.
        var toast = new Windows.UI.Notifications.ToastNotification(toastContentBuilder.GetXml());
        toast.Priority = Windows.UI.Notifications.ToastNotificationPriority.High;
        _toastNotifierCompat.Show(toast);
    }

    /// <summary>
    /// Runs while the frame still holds the outgoing page, so this handler unsubscribes from that
    /// page's events. Frame_Navigated then subscribes to the incoming page. Together they keep each
    /// page's handlers attached only while the page is current. Example: splash to web view
    /// detaches SplashDone and UpdateAvailable here and attaches the three web view events
    /// afterwards.
    /// </summary>
    private void Frame_Navigating(object sender, NavigatingCancelEventArgs e)
    {
        Logger.Instance.Debug(this, "Frame_Navigating");

        if (sender is Frame frame && frame.Content is WebView webView)
        {
            Logger.Instance.Debug(this, "Frame_Navigating: Navigating to WebView");
            webView.ShowUpdate -= WebView_OnShowUpdate;
            webView.GoFullScreen -= WebView_GoFullScreen;
            webView.UserLogged -= WebView_UserLogged;
        }
        else if (sender is Frame frame2 && frame2.Content is MySplashScreen mySplashScreen)
        {
            Logger.Instance.Debug(this, "Frame_Navigating: Navigating to MySplashScreen");
            mySplashScreen.SplashDone -= MySplashScreen_OnSplashDone;
            mySplashScreen.UpdateAvailable -= MySplashScreen_OnUpdateAvailable;
        }
    }
        
    private void Frame_Navigated(object sender, NavigationEventArgs e)
    {
        Logger.Instance.Debug(this, "Frame_Navigated");
            
        // Here frame.Content is already the new page, so the subscriptions go to the page that has
        // just arrived.
        if (sender is Frame frame && frame.Content is WebView webView)
        {
            Logger.Instance.Debug(this, "Frame_Navigated: Navigating to WebView");
            webView.ShowUpdate += WebView_OnShowUpdate;
            webView.GoFullScreen += WebView_GoFullScreen;
            webView.UserLogged += WebView_UserLogged;
        }
        else if (sender is Frame frame2 && frame2.Content is MySplashScreen mySplashScreen)
        {
            Logger.Instance.Debug(this, "Frame_Navigated: Navigated to MySplashScreen");
            mySplashScreen.SplashDone += MySplashScreen_OnSplashDone;
            mySplashScreen.UpdateAvailable += MySplashScreen_OnUpdateAvailable;
        }
    }
        
    private void WebView_OnShowUpdate(object sender, EventArgs e)
    {
        Logger.Instance.Debug(this, "WebView_OnShowUpdate");
        // The returned task is not awaited; exceptions from ShowAsync are caught and logged inside
        // ShowUpdateContentDialog.
        ShowUpdateContentDialog();
    }
        
    private void WebView_GoFullScreen(object sender, GoFullScreenArgs e)
    {
        Logger.Instance.Debug(this, "WebView_GoFullScreen");
        // Switches the AppWindow presenter between full screen and the default presenter,
        // following the web view's flag.
        if (e.GoFullScreen)
        {
            Logger.Instance.Debug(this, "WebView_GoFullScreen  => GOING FULL SCREEN");
            WindowExtensions.SetWindowPresenter(this, AppWindowPresenterKind.FullScreen);
        }
        else
        {
            Logger.Instance.Debug(this, "WebView_GoFullScreen  => GOING DEFAULT");
            WindowExtensions.SetWindowPresenter(this, AppWindowPresenterKind.Default);
        }
    }

    private void WebView_UserLogged(object sender, EventArgs eventArgs)
    {
        Logger.Instance.Debug(this, "WebView_UserLogged");
        UserInfosEvent userInfosEvent = UserInfos_Singleton.Instance.GetUserInfosEvent();
    }
        
    private void MySplashScreen_OnSplashDone(object sender, EventArgs eventArgs)
    {
        Logger.Instance.Debug(this, "MySplashScreen_OnSplashDone");
            
        // Builds the web view's navigation parameter: the update flag, plus the launch arguments
        // if they parse as valid.
        WebViewParameter param = new WebViewParameter();
        param._updateAvailable = _updateAvailable;
        param._gardedexCtiArgs = null;
        if (_launchArguments is { Length: > 0 })
        {
            GardedexCtiArgs gardedexCtiArgs = new GardedexCtiArgs(_launchArguments);
            if (gardedexCtiArgs.IsValid())
            {
                param._gardedexCtiArgs = gardedexCtiArgs;
            }
            else
            {
                Logger.Instance.Debug(this, "MySplashScreen_OnSplashDone: ignoring _launchArguments");   
            }
            
            // Cleared whether or not the arguments were valid, so a later SplashDone never reuses
            // them.
            _launchArguments = null;
        }
        else
        {
            Logger.Instance.Debug(this, "MySplashScreen_OnSplashDone: no _launchArguments");   
        }

        string parameter = "";
        try
        {
            // If serialization throws, the error is logged and the web view is navigated with an
            // empty string parameter.
            parameter = JsonConvert.SerializeObject(param);
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(MySplashScreen_OnSplashDone), exception);
        }

        Logger.Instance.Debug(this, "MySplashScreen_OnSplashDone: parameter=" + parameter);

        // The web view page receives the JSON string and slides in from the right. Navigating also
        // fires Frame_Navigating and Frame_Navigated, which move the event subscriptions from the
        // splash page to the web view.
        Frame.Navigate(typeof(WebView), parameter, new SlideNavigationTransitionInfo()
        {
            Effect = SlideNavigationTransitionEffect.FromRight
        });
    }
        
    private void MySplashScreen_OnUpdateAvailable(object sender, EventArgs eventArgs)
    {
        Logger.Instance.Debug(this, "MySplashScreen_OnUpdateAvailable");
        _updateAvailable = true;
            // On ne peut pas afficher le dialog de la webview car la webview est encore cachée a ce moment la
    }
        
    /// <summary>
    /// RelayCommand generates a bindable command for this method, as it does for the other command
    /// methods below. The method toggles the window between hidden and shown based on
    /// Window.Visible.
    /// </summary>
    [RelayCommand]
    public void ShowHideWindow()
    {
        Logger.Instance.Debug(this, "ShowHideWindow");
            
        if (Window.Visible)
        {
            this.Hide();
        }
        else
        {
            this.Show();
        }
    }
        
    [RelayCommand]
    public void OpenWindow()
    {
        Logger.Instance.Debug(this, "OpenWindow");
        // Activation is queued on the dispatcher, and only when Show reports success, so it runs
        // after the show has been processed.
        if (this.Show())
        {
            DispatcherQueue.TryEnqueue((() =>
            {
                Activate();
            }));
        }
    }

    [RelayCommand]
    public void Exit()
    {
        Logger.Instance.Debug(this, "Exit");
            
        // Set first, so any Closed event that follows goes straight through instead of being
        // cancelled and asked about.
        _exitAsk = true;

        if (Frame.Content is WebView webView)
        {
            Logger.Instance.Debug(this, "Exit: closing webView");
            webView.Close();
        }

        // The tray icon is disposed before ExitApplication is raised, so the subscriber ends the
        // app with no tray icon left.
        TaskbarIcon.Dispose();
        ExitApplication?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    public void Settings()
    {
        Logger.Instance.Debug(this, "Settings");

        // The dialog task is not awaited. Activation is queued afterwards only when the window is
        // hidden, so the dialog ends up in an active window.
        ShowSettingsContentDialog();

        if (!Window.Visible)
        {
            DispatcherQueue.TryEnqueue((() =>
            {
                Activate();
            }));
        }
    }

    [RelayCommand]
    public void CheckUpdate()
    {
        Logger.Instance.Debug(this, "CheckUpdate");
            
        // A visible window gets the update dialog directly. A hidden window only runs a background
        // check, which reports through a toast.
        if (Window.Visible)
        {
            Logger.Instance.Debug(this, "CheckUpdate=> VISIBLE");
            ShowUpdateContentDialog();
        }
        else
        {
            Logger.Instance.Debug(this, "CheckUpdate=> NOT VISIBLE");
            DoCheckUpdate();
        }
    }

    [RelayCommand]
    public void About()
    {
        Logger.Instance.Debug(this, "About");
        ShowAboutContentDialog();
        
        if (!Window.Visible)
        {
            DispatcherQueue.TryEnqueue((() =>
            {
                Activate();
            }));
        }
    }
            
    /// <summary>
    /// Returns false only when the update request fails. Otherwise it returns true, whether or not
    /// an update exists. The current and remote version strings are both turned into ints with
    /// MyUtils.ConvertToInt and compared; an equal or higher current value means no toast.
    /// </summary>
    private async Task<bool> DoCheckUpdate()
    {
        Logger.Instance.Debug(this, $"DoCheckUpdate...");
        ApiCommunication apiCommunication = new ApiCommunication();
        CheckUpdateResult checkUpdateResult = await apiCommunication.CheckUpdate();
        if (!checkUpdateResult.Result)
        {
            Logger.Instance.Error(this, $"DoCheckUpdate: FAILED");
            return false;
        }

        int currentVersionInt = MyUtils.ConvertToInt(MyUtils.GetAppVersion());
        Logger.Instance.Debug(this, $"DoCheckUpdate: currentVersionInt [{currentVersionInt}]");
        int readVersionInt = MyUtils.ConvertToInt(checkUpdateResult.Version);
        Logger.Instance.Debug(this, $"DoCheckUpdate: readVersionInt [{readVersionInt}]");
        if (currentVersionInt >= readVersionInt)
        {
            Logger.Instance.Debug(this, $"DoCheckUpdate: No update");
            return true;
        }

        if (currentVersionInt < readVersionInt)
        {
            Logger.Instance.Debug(this, $"DoCheckUpdate: Update available");

            // Clicking this toast brings action=ShowUpdateDialog back to
            // OnToastNotificationActivatedAsync, which opens the update dialog.
            new ToastContentBuilder()
                .AddArgument("action", "ShowUpdateDialog")
                .AddText("ToastUpdateAvailableTitle".GetLocalized())
                .AddText("ToastUpdateAvailableMessage".GetLocalized())
                .Show();
        }
            
        return true;
    }

    private async Task ShowUpdateContentDialog()
    {
        // Any open dialog is hidden first. The method then returns early if the previous update
        // dialog is still loaded; otherwise it builds a fresh dialog for this show.
        HideContentDialog();
        if (_updateContentDialog != null && _updateContentDialog.IsLoaded)
        {
            return;
        }
            
        _updateContentDialog = new UpdateContentDialog();
        // Needed for WinUI3
        _updateContentDialog.XamlRoot = this.Page.XamlRoot;
        // The same style resource is used by all three app dialogs; the "as" cast yields null if
        // the resource is not a Style.
        _updateContentDialog.Style = Application.Current.Resources["DefaultContentDialogStyle"] as Style;
        // The dialog's exit request hides the dialog and then runs the full Exit sequence, the
        // same as the tray command.
        _updateContentDialog.ExitApplication += (sender, e) =>
        {
            Logger.Instance.Debug(this, "ShowUpdateContentDialog: ExitApplication");
            _updateContentDialog.Hide();
            Exit();
        };
        try
        {
            await _updateContentDialog.ShowAsync();
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(ShowUpdateContentDialog), exception);
        }
    }
        
    /// <summary>
    /// Same show pattern as the update dialog, with no events to wire.
    /// </summary>
    private async Task ShowAboutContentDialog()
    {
        HideContentDialog();
        if (_aboutContentDialog != null && _aboutContentDialog.IsLoaded)
        {
            return;
        }
            
        _aboutContentDialog = new AboutContentDialog();
        // Needed for WinUI3
        _aboutContentDialog.XamlRoot = this.Page.XamlRoot;
        _aboutContentDialog.Style = Application.Current.Resources["DefaultContentDialogStyle"] as Style;
        try
        {
            await _aboutContentDialog.ShowAsync();
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(ShowAboutContentDialog), exception);
        }
    }
        
    /// <summary>
    /// Same show pattern, plus three settings events that act on whichever page the frame shows
    /// when each event fires.
    /// </summary>
    private async Task ShowSettingsContentDialog()
    {
        HideContentDialog();
        if (_settingsContentDialog != null && _settingsContentDialog.IsLoaded)
        {
            return;
        }
            
        _settingsContentDialog = new SettingsContentDialog();
        // Needed for WinUI3
        _settingsContentDialog.XamlRoot = this.Page.XamlRoot;
        _settingsContentDialog.Style = Application.Current.Resources["DefaultContentDialogStyle"] as Style;
        // An async lambda on an event handler runs as async void, so the dialog does not wait for
        // the cache clear to finish.
        _settingsContentDialog.ClearCache += async (sender, e) =>
        {
            Logger.Instance.Debug(this, $"ShowSettingsContentDialog: ClearCache");
            if (Frame.Content is WebView webView)
            {
                await webView.ClearWebViewCacheAsync();
            }
        };
        // Only the web view or the error page reacts to an origin change; any other page ignores it.
        _settingsContentDialog.ClientOriginChanged += (sender, e) =>
        {
            Logger.Instance.Debug(this, $"ShowSettingsContentDialog: ClientOriginChanged");
            if (Frame.Content is WebView webView)
            {
                webView.ClientOriginChanged();
            }else if (Frame.Content is ErrorPage errorPage)
            {
                errorPage.ClientOriginChanged();
            }
        };
        // Only the web view reacts to the developer tools setting; other pages ignore it.
        _settingsContentDialog.EnableDevToolsChanged += (sender, e) =>
        {
            Logger.Instance.Debug(this, $"ShowSettingsContentDialog: EnableDevToolsChanged");
            if (Frame.Content is WebView webView)
            {
                webView.EnableDevTools();
            }
        };
            
        try
        {
            await _settingsContentDialog.ShowAsync();
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(ShowSettingsContentDialog), exception);
        }
    }
        
    /// <summary>
    /// Each loaded dialog is hidden, using IsLoaded as the on-screen test. AskLeaveContentDialog
    /// comes from the XAML, while the other three may still be null before their first show.
    /// </summary>
    private void HideContentDialog()
    {
        if (AskLeaveContentDialog != null && AskLeaveContentDialog.IsLoaded)
        {
            AskLeaveContentDialog.Hide();
        }
        if (_updateContentDialog != null && _updateContentDialog.IsLoaded)
        {
            _updateContentDialog.Hide();
        }
        if (_aboutContentDialog != null && _aboutContentDialog.IsLoaded)
        {
            _aboutContentDialog.Hide();
        }
        if (_settingsContentDialog != null && _settingsContentDialog.IsLoaded)
        {
            _settingsContentDialog.Hide();
        }
    }
        
    private void SaveSize()
    {
        // AppWindow's own position and size are logged first, next to the Win32 values below, so
        // the different sources can be compared in the log.
        Logger.Instance.Debug(this, $"AppWindow.Position.X: {AppWindow.Position.X}");
        Logger.Instance.Debug(this, $"AppWindow.Position.Y: {AppWindow.Position.Y}");
        Logger.Instance.Debug(this, $"AppWindow.Size.Width: {AppWindow.Size.Width}");
        Logger.Instance.Debug(this, $"AppWindow.Size.Height: {AppWindow.Size.Height}");

        // On recupere les dernieres informations de fenetre retournees par Windows pour contourner le bug sous Win11
        // qui retourne toujours la meme taille de fenetre que la premiere fois
        Windows.Foundation.Rect? rectGetWindowInfo = GetWindowInfo();
        if (rectGetWindowInfo != null)
        {
            Logger.Instance.Debug(this, $"GetWindowInfo.rect.X: {rectGetWindowInfo?.X}");
            Logger.Instance.Debug(this, $"GetWindowInfo.rect.Y: {rectGetWindowInfo?.Y}");
            Logger.Instance.Debug(this, $"GetWindowInfo.rect.Width: {rectGetWindowInfo?.Width}");
            Logger.Instance.Debug(this, $"GetWindowInfo.rect.Height: {rectGetWindowInfo?.Height}");
        }
        
        // On recupere les dernieres informations de fenetre retournees par Windows pour contourner le bug sous Win11
        // qui retourne toujours la meme taille de fenetre que la premiere fois
        Windows.Foundation.Rect? rectGetWindowRect = GetWindowRect();
        if (rectGetWindowRect != null)
        {
            Logger.Instance.Debug(this, $"GetWindowRect.rect.X: {rectGetWindowRect?.X}");
            Logger.Instance.Debug(this, $"GetWindowRect.rect.Y: {rectGetWindowRect?.Y}");
            Logger.Instance.Debug(this, $"GetWindowRect.rect.Width: {rectGetWindowRect?.Width}");
            Logger.Instance.Debug(this, $"GetWindowRect.rect.Height: {rectGetWindowRect?.Height}");
        }
        
        // Only the AppWindow values and the maximized flag go to the w_* settings. GetWindowInfo
        // and GetWindowRect are used only for logging.
        bool isMaximized = IsMaximized();
        MyUtils.AddUpdateAppSettings("w_maximized", isMaximized);
        MyUtils.AddUpdateAppSettings("w_left", AppWindow.Position.X);
        MyUtils.AddUpdateAppSettings("w_top", AppWindow.Position.Y);
        MyUtils.AddUpdateAppSettings("w_width", AppWindow.Size.Width);
        MyUtils.AddUpdateAppSettings("w_height", AppWindow.Size.Height);
            
        // The DWM frame bounds are saved under the real_w_* keys only when the call succeeds, so a
        // failed call keeps the previously saved values.
        Windows.Foundation.Rect? rect = DwmGetWindowAttribute();
        if (rect != null)
        {
            Logger.Instance.Debug(this, $"DwmGetWindowAttribute.rect.X: {rect?.X}");
            Logger.Instance.Debug(this, $"DwmGetWindowAttribute.rect.Y: {rect?.Y}");
            Logger.Instance.Debug(this, $"DwmGetWindowAttribute.rect.Width: {rect?.Width}");
            Logger.Instance.Debug(this, $"DwmGetWindowAttribute.rect.Height: {rect?.Height}");
            MyUtils.AddUpdateAppSettings("real_w_left", rect?.X);
            MyUtils.AddUpdateAppSettings("real_w_top", rect?.Y);
            MyUtils.AddUpdateAppSettings("real_w_width", rect?.Width);
            MyUtils.AddUpdateAppSettings("real_w_height", rect?.Height);
        }
    }
        
    // Funtion to windows size with borders
    private unsafe Windows.Foundation.Rect? DwmGetWindowAttribute()
    {
        try
        {
            // The WinUI window is reached through its native HWND, as in every Win32 helper below.
            var m_hWnd = (HWND)WinRT.Interop.WindowNative.GetWindowHandle(this);
            RECT rect = default;
            // The size argument is one RECT, matching the single RECT whose address is passed. A
            // failed HRESULT or an exception makes the method return null.
            HRESULT result = PInvoke.DwmGetWindowAttribute(
                m_hWnd,
                DWMWINDOWATTRIBUTE.DWMWA_EXTENDED_FRAME_BOUNDS,
                &rect,
                (uint)Marshal.SizeOf(typeof(RECT)));
            if (result.Succeeded)
            {
                // Left and top become X and Y, and Width and Height are the differences of the
                // edges. Example: left 100, top 50, right 900, bottom 650 gives Rect(100, 50, 800,
                // 600).
                return new Windows.Foundation.Rect(rect.X, rect.Y, rect.Width, rect.Height);
            }
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(DwmGetWindowAttribute), exception);
        }
        return null;
    }
        
    // Fonction to get the windows rect including borders
    private Windows.Foundation.Rect? GetWindowRect()
    {
        try
        {
            var m_hWnd = (HWND)WinRT.Interop.WindowNative.GetWindowHandle(this);
            RECT rect;
            // Returns null when GetWindowRect reports failure or throws; otherwise the rect is
            // converted the same way as the DWM bounds.
            if (PInvoke.GetWindowRect(m_hWnd, out rect))
            {
                return new Windows.Foundation.Rect(rect.X, rect.Y, rect.Width, rect.Height);
            }
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(GetWindowRect), exception);
        }
            
        return null;
    }
        
    // Fonction to get the windows rect including borders
    private Windows.Foundation.Rect? GetWindowInfo()
    {
        try
        {
            var m_hWnd = (HWND)WinRT.Interop.WindowNative.GetWindowHandle(this);
            WINDOWINFO windowInfo = new WINDOWINFO();
            if (PInvoke.GetWindowInfo(m_hWnd, ref windowInfo))
            {
                // Uses the whole-window rect (rcWindow) from WINDOWINFO; null is returned on
                // failure or exception.
                RECT rect = windowInfo.rcWindow;
                return new Windows.Foundation.Rect(rect.X, rect.Y, rect.Width, rect.Height);
            }    
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(GetWindowInfo), exception);
        }
        
        return null;
    }

    /// <summary>
    /// Tri-state result: 1 when dwWindowStatus is exactly 1, 0 for any other status, and -1 when
    /// GetWindowInfo fails or throws.
    /// </summary>
    private int IsWindowForeground()
    {
        try
        {
            var m_hWnd = (HWND)WinRT.Interop.WindowNative.GetWindowHandle(this);
            WINDOWINFO windowInfo = new WINDOWINFO();
            if (PInvoke.GetWindowInfo(m_hWnd, ref windowInfo))
            {
                Logger.Instance.Info(this, $"IsWindowForeground wINDOWINFO.dwWindowStatus[{windowInfo.dwWindowStatus}]");
                if (windowInfo.dwWindowStatus == 1)
                {
                    Logger.Instance.Info(this, $"IsWindowForeground TRUE");
                    return 1;
                }
                Logger.Instance.Info(this, $"IsWindowForeground FALSE");
                return 0;
            }    
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(IsWindowForeground), exception);
        }
        
        return -1;
    }

    private bool IsMaximized()
    {
        try
        {
            var m_hWnd = (HWND)WinRT.Interop.WindowNative.GetWindowHandle(this);
            WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
            // True only when the placement query succeeds and showCmd is SW_SHOWMAXIMIZED. A
            // failed query, an exception or any other state gives false.
            if (PInvoke.GetWindowPlacement(m_hWnd, ref placement) &&
                placement.showCmd == SHOW_WINDOW_CMD.SW_SHOWMAXIMIZED)
            {
                return true;
            }
        }
        catch (Exception exception)
        {
            Logger.Instance.Error(this, nameof(IsMaximized), exception);
        }
        
        return false;
    }

    /// <summary>
    /// Result of OnLaunchedWithArgsAsync. EVENT_SHOW_NOTIFICATION is returned for every valid event
    /// forwarded to the web view, even when no toast was shown.
    /// </summary>
    public enum LAUNCH_EVENT_RESULT
    {
        EVENT_IGNORED = 0,
        EVENT_SHOW_NOTIFICATION = 1,
    }
}
