/*
 * Shows an error screen with details from the navigation parameter and keeps trying to get back to
 * the web view. OnNavigatedTo takes the target address and details from an ErrorNavParam. When the
 * page loads, it picks a logo to match the theme and may show an integrator logo read from the
 * stored "CtiUrl" setting. While the page is loaded, a one-minute timer navigates to WebView with
 * the stored target. Retry, Back and ClientOriginChanged also leave the page.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Timers;
using cti_win.Sources.Logic;
using cti_win.Sources.Utils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Navigation;

namespace cti_win.Sources.Views;

public sealed partial class ErrorPage : Page, IComponentConnector
{
    /// <summary>
    /// A DispatcherTimer ticks on the UI thread, so Tick can call Frame.Navigate directly; Loaded
    /// starts it and Unloaded stops it, so it only fires while the page is shown.
    /// </summary>
    private readonly DispatcherTimer _retryTimer = new();
    private Uri _target;
    private bool _retryInProgress;

    public ErrorPage()
    {
        InitializeComponent();

        _retryTimer.Interval = TimeSpan.FromMinutes(1);
        _retryTimer.Tick += async (_, _) =>
        {
            _retryInProgress = true;
            Frame.Navigate(typeof(WebView), _target);
        };

        Loaded += (_, _) =>
        {
            if (ActualTheme == ElementTheme.Dark)
                LogoImage.Source = new BitmapImage(new Uri("ms-appx:///Assets/logo_white.png"));
            else
                LogoImage.Source = new BitmapImage(new Uri("ms-appx:///Assets/logo_dark.png"));

            var getUrlResult = MyUtils.ReadSettingAs<Datas.GetUrlResult>("CtiUrl");
            ShowIntegratorLogo(getUrlResult);
            _retryTimer.Start();
        };

        Unloaded += (_, _) => { _retryTimer.Stop(); };
    }


    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // Any other parameter, including null, keeps the previous _target and clears the details
        // text.
        if (e.Parameter is ErrorNavParam p)
        {
            _target = p.Target;
            DetailsText.Text = p.Details ?? "";
        }
        else
        {
            DetailsText.Text = "";
        }
    }

    private void ShowIntegratorLogo(Datas.GetUrlResult getUrlResult)
    {
        string logoPath = null;
        // Null settings or a blank path for the current theme leave logoPath null, which collapses
        // the integrator panel.
        if (ActualTheme == ElementTheme.Dark)
        {
            if (getUrlResult != null && !string.IsNullOrWhiteSpace(getUrlResult.IntegratorLogoDarkLocalPath))
                logoPath = getUrlResult.IntegratorLogoDarkLocalPath;
        }
        else
        {
            if (getUrlResult != null && !string.IsNullOrWhiteSpace(getUrlResult.IntegratorLogoWhiteLocalPath))
                logoPath = getUrlResult.IntegratorLogoWhiteLocalPath;
        }

        // A stored path whose file no longer exists also hides the panel.
        if (!string.IsNullOrWhiteSpace(logoPath) && File.Exists(logoPath))
        {
            IntegratorPanel.Visibility = Visibility.Visible;
            IntegratorLogo.Source = new BitmapImage(new Uri(logoPath));
        }
        else
        {
            IntegratorPanel.Visibility = Visibility.Collapsed;
        }
    }


    public void ClientOriginChanged()
    {
        Logger.Instance.Debug(this, "ClientOriginChanged");
        _retryInProgress = true;
        Frame.Navigate(typeof(WebView), _target);
    }

    private void Retry_Click(object sender, RoutedEventArgs e)
    {
        // Without a target from navigation, a manual retry does nothing.
        if (_target == null) return;
        Frame.Navigate(typeof(WebView), _target);
    }

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        // With an empty back stack, the click does nothing.
        if (Frame.CanGoBack) Frame.GoBack();
    }
}

public sealed record ErrorNavParam(Uri Target, string Details);
