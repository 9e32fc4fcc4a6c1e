/*
 * Shows a splash page whose logo images match the light or dark theme, then fetches the CTI URL
 * configuration, saves it to app settings, and checks for an app update before raising SplashDone.
 * The integrator logo is first drawn from the "CtiUrl" setting saved on an earlier run, then
 * redrawn when a fresh fetch succeeds. A failed fetch or a failed save shows an error toast with
 * code 1 or 2; a failed update check is only logged. A newer version is reported through
 * UpdateAvailable and through a toast that carries an action argument.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using cti_win.Sources.Datas;
using cti_win.Sources.Logic;
using cti_win.Sources.Utils;
using System;
using System.Threading.Tasks;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.System;

namespace cti_win.Sources.Views
{
    public sealed partial class MySplashScreen : Page
    {
        /// <summary>
        /// Holds the most recently constructed instance, so other code can reach the page without a
        /// reference to it.
        /// </summary>
        public static MySplashScreen Current;

        public event EventHandler SplashDone;
        public event EventHandler UpdateAvailable;

        public MySplashScreen()
        {
            this.InitializeComponent();

            Current = this;

            // The startup sequence waits for Loaded because it reads ActualTheme and the named
            // images. SplashDone is raised only after Process finishes, whether or not its steps
            // succeeded.
            Page.Loaded += async (sender, e) =>
            {
                Logger.Instance.Debug(this, "Page.Loaded");

                var currentTheme = ActualTheme;

                // Logo
                if (LogoImage != null && BlockMarkImage != null)
                {
                    // The dark theme gets the white artwork, and every other theme gets the dark
                    // artwork.
                    if (currentTheme == ElementTheme.Dark)
                    {
                        LogoImage.Source = new BitmapImage(new Uri("ms-appx:///Assets/logo_white.png"));
                        BlockMarkImage.Source = new BitmapImage(new Uri("ms-appx:///Assets/block_mark_white.png"));
                    }
                    else
                    {
                        LogoImage.Source = new BitmapImage(new Uri("ms-appx:///Assets/logo_dark.png"));
                        BlockMarkImage.Source = new BitmapImage(new Uri("ms-appx:///Assets/block_mark_dark.png"));
                    }
                }

                // Reads the cached result so the integrator logo can show before the network call.
                // On a first run this may be null, and ShowIntegratorLogo then collapses the
                // panel.
                var getUrlResult = MyUtils.ReadSettingAs<GetUrlResult>("CtiUrl");
                ShowIntegratorLogo(getUrlResult);

                await Process();
                SplashDone?.Invoke(this, EventArgs.Empty);
            };
        }

        /// <summary>
        /// In the dark theme the dark-variant local path is used, otherwise the white-variant path.
        /// The panel is shown only when that path is non-blank and the file exists on disk; in
        /// every other case it is collapsed and the reason is logged.
        /// </summary>
        private void ShowIntegratorLogo(GetUrlResult getUrlResult)
        {
            string? logoPath = null;
            var currentTheme = ActualTheme;

            if (currentTheme == ElementTheme.Dark)
            {
                if (getUrlResult != null && !string.IsNullOrWhiteSpace(getUrlResult.IntegratorLogoDarkLocalPath))
                {
                    logoPath = getUrlResult.IntegratorLogoDarkLocalPath;
                }
            }
            else
            {
                if (getUrlResult != null && !string.IsNullOrWhiteSpace(getUrlResult.IntegratorLogoWhiteLocalPath))
                {
                    logoPath = getUrlResult.IntegratorLogoWhiteLocalPath;
                }
            }

            if(!string.IsNullOrWhiteSpace(logoPath))
            {
                if (System.IO.File.Exists(logoPath))
                {
                    IntegratorPanel.Visibility = Visibility.Visible;
                    IntegratorLogo.Source = new BitmapImage(new Uri(logoPath));
                }
                else
                {
                    IntegratorPanel.Visibility = Visibility.Collapsed;
                    Logger.Instance.Debug(this, $"Integrator logo file not found: {logoPath}");
                }

            }
            else
            {
                IntegratorPanel.Visibility = Visibility.Collapsed;
                Logger.Instance.Debug(this, $"No integrator info found in settings.");
            }
        }

        /// <summary>
        /// The update check runs even when DoGetUrl returns false, and neither result changes the
        /// flow beyond being logged.
        /// </summary>
        public async Task Process()
        {
            Logger.Instance.Debug(this, "Process...");

            var result = await DoGetUrl();
            Logger.Instance.Debug(this, $"Process: DoGetUrl: {result}");

            result = await DoCheckUpdate();
            Logger.Instance.Debug(this, $"Process: DoCheckUpdate: {result}");
        }

        /// <summary>
        /// Returns false when the call yields null or Result is false, or when saving fails. On
        /// success the logo is refreshed from the new result before the settings are written.
        /// </summary>
        private async Task<bool> DoGetUrl()
        {
            Logger.Instance.Debug(this, "DoGetUrl...");

            var communication = new ApiCommunication();

            var result = await communication.GetUrl(null);

            if (result == null || !result.Result)
            {
                Logger.Instance.Error(this, "DoGetUrl: FAILED");

                new Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder()
                    .AddText("Error".GetLocalized())
                    .AddText($"{"LoadingError".GetLocalized()} (CODE 1)")
                    .Show();

                return false;
            }

            ShowIntegratorLogo(result);

            Logger.Instance.Debug(this, "DoGetUrl: OK, saving settings...");

            // The value saved under "CtiUrl" is what the Loaded handler reads on the next start.
            if (!MyUtils.AddUpdateAppSettingsObject<GetUrlResult>("CtiUrl", result))
            {
                new Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder()
                    .AddText("Error".GetLocalized())
                    .AddText($"{"LoadingError".GetLocalized()} (CODE 2)")
                    .Show();

                Logger.Instance.Error(this, "DoGetUrl: Error saving settings.");

                return false;
            }

            Logger.Instance.Debug(this, "DoGetUrl: Saving settings done.");

            return true;
        }

        private async Task<bool> DoCheckUpdate()
        {
            Logger.Instance.Debug(this, "DoCheckUpdate...");

            var communication = new ApiCommunication();

            var result = await communication.CheckUpdate();

            // A failed check returns false, but the splash still completes.
            if (!result.Result)
            {
                Logger.Instance.Error(this, "DoCheckUpdate: FAILED");
                // DO NOT EXIT
                return false;
            }

            // Both version strings pass through the same conversion so they can be compared as
            // integers. For example, if the current version converts to 120 and the server's to
            // 121, the update branch runs.
            int currentVersionInt = MyUtils.ConvertToInt(MyUtils.GetAppVersion());
            int readVersionInt = MyUtils.ConvertToInt(result.Version);

            Logger.Instance.Debug(this, $"DoCheckUpdate: currentVersionInt [{currentVersionInt}]");
            Logger.Instance.Debug(this, $"DoCheckUpdate: readVersionInt [{readVersionInt}]");

            if (currentVersionInt >= readVersionInt)
            {
                Logger.Instance.Debug(this, "DoCheckUpdate: No update");
                return true;
            }
            else if (currentVersionInt < readVersionInt)
            {
                Logger.Instance.Debug(this, "DoCheckUpdate: Update available");

                // The event is raised before the toast. The toast's "action" argument with the
                // value "ShowUpdateDialog" is what a toast activation handler can react to.
                UpdateAvailable?.Invoke(this, EventArgs.Empty);

                new Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder()
                    .AddArgument("action", "ShowUpdateDialog")
                    .AddText("ToastUpdateAvailableTitle".GetLocalized())
                    .AddText("ToastUpdateAvailableMessage".GetLocalized())
                    .Show();
                return true;
            }
            // DO NOT EXIT
            return true;
        }
    }
}
