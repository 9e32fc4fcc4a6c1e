using CommunityToolkit.Mvvm.ComponentModel;
using cti_win.Sources.Datas;
using cti_win.Sources.Logic;
using cti_win.Sources.Utils;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using WinUIEx;

namespace cti_win.Sources.Views.UI;

public sealed partial class UpdateContentDialog : ContentDialog
{
    private string _newVersion = "";

    private bool _blockClose = false;

    private bool _installMode = false;

    private ApiCommunication? _apiCommunication;

    private UpdateHashResult? _updateHashResult;
    private DownloadUpdateResult? _downloadUpdateResult;

    public UpdateContentDialog()
    {
        InitializeComponent();
        Loaded += UpdateContentDialog_Loaded;
        Opened += UpdateContentDialog_Opened;
        Closing += UpdateContentDialog_Closing;
    }

    public event EventHandler? ExitApplication;

    private void UpdateContentDialog_Closing(Microsoft.UI.Xaml.Controls.ContentDialog sender, Microsoft.UI.Xaml.Controls.ContentDialogClosingEventArgs args)
    {
        Logger.Instance.Debug(this, "UpdateContentDialog_Closing");

        if (_blockClose)
        {
            Logger.Instance.Debug(this, "UpdateContentDialog_Closing: BLOCKED");
            args.Cancel = true;
            _blockClose = false;

            return;
        }

        Logger.Instance.Debug(this, "UpdateContentDialog_Closing: ????");

        if (_apiCommunication != null)
        {
            _apiCommunication.CancelDownloadUpdate();
            
        }
    }

    private void UpdateContentDialog_Opened(Microsoft.UI.Xaml.Controls.ContentDialog sender, Microsoft.UI.Xaml.Controls.ContentDialogOpenedEventArgs args)
    {
        Logger.Instance.Debug(this, "UpdateContentDialog_Opened");
    }

    private void UpdateContentDialog_Loaded(object sender, RoutedEventArgs e)
    {
        Logger.Instance.Debug(this, "UpdateContentDialog_Loaded");
        
        Process();
    }

    private async Task SetupWebViewEnv()
    {
        Logger.Instance.Debug(this, "SetupWebViewEnv");

        CoreWebView2EnvironmentOptions options = new()
        {
            AdditionalBrowserArguments = "--disable-features=msSmartScreenProtection"
        };

        string tempPath = Path.GetTempPath() + "\\CTI\\user";
        if (!Directory.Exists(tempPath))
        {
            Directory.CreateDirectory(tempPath);
        }

        string? coreWebView2BrowserExecutableFolder = null;
        string? coreWebView2UserDataFolder = tempPath ?? "";

        var webViewEnv = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateWithOptionsAsync(
            coreWebView2BrowserExecutableFolder,
            coreWebView2UserDataFolder,
            options);
        await UpdateNoteWebView.EnsureCoreWebView2Async(webViewEnv);
    }

    private void InitializeWebView()
    {
        Logger.Instance.Debug(this, "InitializeWebView");

        this.UpdateNoteWebView.CoreWebView2Initialized += UpdateNoteWebView_CoreWebView2Initialized;
    }

    private void UpdateNoteWebView_CoreWebView2Initialized(Microsoft.UI.Xaml.Controls.WebView2 sender, Microsoft.UI.Xaml.Controls.CoreWebView2InitializedEventArgs args)
    {
        Logger.Instance.Debug(this, "UpdateNoteWebView_CoreWebView2Initialized");

        ShowNote();
    }

    private async void UpdateContentDialog_PrimaryButtonClick(Microsoft.UI.Xaml.Controls.ContentDialog sender, Microsoft.UI.Xaml.Controls.ContentDialogButtonClickEventArgs args)
    {
        Logger.Instance.Debug(this, "UpdateContentDialog_PrimaryButtonClick");
        _blockClose = true;
        this.IsPrimaryButtonEnabled = false;

        if (!_installMode)
        {
            Logger.Instance.Debug(this, "UpdateContentDialog_PrimaryButtonClick: DOWNLOADING...");
            await ProcessDownload();
        }
        else
        {
            Logger.Instance.Debug(this, "UpdateContentDialog_PrimaryButtonClick: LAUNCHING INSTALL...");
            LaunchInstall();
        }
    }

    private void UpdateContentDialog_SecondaryButtonClick(Microsoft.UI.Xaml.Controls.ContentDialog sender, Microsoft.UI.Xaml.Controls.ContentDialogButtonClickEventArgs args)
    {
        Logger.Instance.Debug(this, "UpdateContentDialog_SecondaryButtonClick");
    }

    public async Task Process()
    {
        Logger.Instance.Debug(this, "Process...");

        Logger.Instance.Debug(this, "Process: DoCheckUpdate");
        await DoCheckUpdate();
    }

    private void ShowUpdateError(string message)
    {
        CheckUpdateRelativePanel.Visibility = Visibility.Collapsed;
        UpdateAvailableRelativePanel.Visibility = Visibility.Collapsed;
        UpdateLaunchRelativePanel.Visibility = Visibility.Collapsed;
        UpdateErrorRelativePanel.Visibility = Visibility.Visible;

        UpdateErrorInfoBar.Severity = InfoBarSeverity.Error;
        UpdateErrorInfoBar.IsClosable = false;
        UpdateErrorInfoBar.Message = message;
        UpdateErrorInfoBar.IsOpen = true;

        this.IsPrimaryButtonEnabled = false;
    }

    private void ShowUpdateLaunch()
    {
        UpdateAvailableRelativePanel.Visibility = Visibility.Collapsed;
        UpdateErrorRelativePanel.Visibility = Visibility.Collapsed;
        UpdateLaunchRelativePanel.Visibility = Visibility.Visible;

        this.UpdateLaunchInfoBar.IsOpen = true;

        this.PrimaryButtonText = "UpdateLaunchUpdate".GetLocalized();
        this.IsPrimaryButtonEnabled = true;
        _installMode = true;
    }

    private async Task<bool> DoCheckUpdate()
    {
        Logger.Instance.Debug(this, "DoCheckUpdate...");

        ApiCommunication apiCommunication = new();

        CheckUpdateResult result = await apiCommunication.CheckUpdate();
        if (!result.Result)
        {
            Logger.Instance.Error(this, "DoCheckUpdate: FAILED");
            
            CheckUpdateGrid.Visibility = Visibility.Collapsed;
            this.CheckUpdateErrorInfoBar.IsOpen = true;

            this.IsPrimaryButtonEnabled = false;
            _newVersion = "";

            return false;
        }

        int currentVersionInt = MyUtils.ConvertToInt(MyUtils.GetAppVersion());
        int readVersionInt = MyUtils.ConvertToInt(result.Version);

        Logger.Instance.Debug(this, $"DoCheckUpdate: currentVersionInt [{currentVersionInt}]");
        Logger.Instance.Debug(this, $"DoCheckUpdate: readVersionInt [{readVersionInt}]");

        if (currentVersionInt >= readVersionInt)
        {
            Logger.Instance.Debug(this, "DoCheckUpdate: No update.");

            CheckUpdateGrid.Visibility = Visibility.Collapsed;
            this.NoUpdateInfoBar.IsOpen = true;
            this.IsPrimaryButtonEnabled = false;
            _newVersion = "";

            return true;
        }

        if (currentVersionInt < readVersionInt)
        {
            Logger.Instance.Debug(this, "DoCheckUpdate: Update available.");

            UpdateAvailableInfoBar.Message = "UpdateAvailableInfoBar_UpdateAvailable".GetLocalized() + " " + result.Version;
            UpdateAvailableInfoBar.IsOpen = true;

            CheckUpdateRelativePanel.Visibility = Visibility.Collapsed;
            UpdateAvailableRelativePanel.Visibility = Visibility.Visible;

            this.IsPrimaryButtonEnabled = true;            
            _newVersion = result.Version;

            InitializeWebView();

            try
            {
                await SetupWebViewEnv();
            }
            catch (Exception exception)
            {
                Logger.Instance.Error(this, nameof(SetupWebViewEnv), exception);
            }

            return true;
        }

        return true;
    }

    public async Task ShowNote()
    {
        Logger.Instance.Debug(this, "ShowNote...");

        await UpdateNoteWebView.CoreWebView2.Profile.ClearBrowsingDataAsync();

        if (!string.IsNullOrEmpty(_newVersion))     
        {
            string entryPoint = MyUtils.ReadSettingAsString("CheckUpdateEntryPoint") ?? ""; 
            string os = "windows";
            string cpu = MyUtils.getCPU();
            this.UpdateNoteWebView.Source = new Uri($"{entryPoint}/{os}/{_newVersion}/{cpu}/note.html");
        }
    }

    public async Task ProcessDownload()
    {
        Logger.Instance.Debug(this, "ProcessDownload...");
        if (string.IsNullOrEmpty(_newVersion))
        {
            Logger.Instance.Error(this, "ProcessDownload: _newVersion IS NULL OR EMPTY");
            _newVersion = "";
            _updateHashResult = null;
            _downloadUpdateResult = null;
            ShowUpdateError("UpdateDownloadError".GetLocalized());
            return;
        }

        this.DownloadProgressBar.IsIndeterminate = true;
        this.DownloadProgressionTextBlock.Text = "UpdateDownloadInProgress".GetLocalized() + " 0%    ... / ...";

        _apiCommunication = new();
        _updateHashResult = await _apiCommunication.GetUpdateHash(_newVersion);
        if (_updateHashResult.Result)
        {
            Logger.Instance.Debug(this, "ProcessDownload: GetUpdateHash OK, starting download of " + _updateHashResult.FileName);
            _apiCommunication.DownloadProgressChanged += ApiCommunication_DownloadProgressChanged;
            this.DownloadProgressBar.IsIndeterminate = false;
            DownloadProgressBar.Value = 0;
            _downloadUpdateResult = await _apiCommunication.DownloadUpdate(_newVersion!, _updateHashResult.FileName);
            if (_downloadUpdateResult.Result)
            {
                Logger.Instance.Debug(this, "ProcessDownload: DownloadUpdate FINISHED");

                if (System.IO.File.Exists(_downloadUpdateResult.FilePath))
                {
                    Logger.Instance.Debug(this, "ProcessDownload: File downloaded and exists " + _downloadUpdateResult.FilePath);
                    string md5 = MyUtils.CalculateMD5(_downloadUpdateResult.FilePath);
                    Logger.Instance.Debug(this, "ProcessDownload: FILE MD5 " + md5);
                    Logger.Instance.Debug(this, "ProcessDownload: CONTROL MD5 " + _updateHashResult.FileHash);
                    if (!md5.Equals(_updateHashResult.FileHash))
                    {
                        Logger.Instance.Debug(this, "ProcessDownload: MD5 check FAILED");
                        _newVersion = "";
                        _updateHashResult = null;
                        _downloadUpdateResult = null;
                        ShowUpdateError("UpdateMd5Error".GetLocalized());
                    }
                    else
                    {
                        ShowUpdateLaunch();
                    }
                }
                else
                {
                    Logger.Instance.Debug(this, "ProcessDownload: downloaded file not found " + _downloadUpdateResult.FilePath);
                    _newVersion = "";
                    _updateHashResult = null;
                    _downloadUpdateResult = null;
                    ShowUpdateError("UpdateDownloadError".GetLocalized());
                }
            }
            else
            {
                Logger.Instance.Debug(this, "ProcessDownload: DownloadUpdate FAILED");
                _newVersion = "";
                _updateHashResult = null;
                _downloadUpdateResult = null;
                ShowUpdateError("UpdateDownloadError".GetLocalized());
            }
        }
        else
        {
            Logger.Instance.Debug(this, "ProcessDownload: GetUpdateHash FAILED");
            _newVersion = "";
            _updateHashResult = null;
            _downloadUpdateResult = null;
            ShowUpdateError("UpdateDownloadError".GetLocalized());
        }

    }

    private void ApiCommunication_DownloadProgressChanged(object sender, long totalFileSize, long totalBytesDownloaded, double progressPercentage)
    {
        DownloadProgressBar.Value = progressPercentage;
        DownloadProgressionTextBlock.Text = $"{"UpdateDownloadInProgress".GetLocalized()} {progressPercentage}%    {MyUtils.BytesToString(totalBytesDownloaded)} / {MyUtils.BytesToString(totalFileSize)}";
    }


    private void LaunchInstall()
    {
        if (_downloadUpdateResult == null)
            return;

        this.IsPrimaryButtonEnabled = false;

        System.Diagnostics.Process process = new System.Diagnostics.Process();
        ProcessStartInfo startInfo = new ProcessStartInfo(_downloadUpdateResult.FilePath);
        try
        {
            startInfo.UseShellExecute = true;
            process.StartInfo = startInfo;
            process.EnableRaisingEvents = true;
            process.Start();

            this.ExitApplication?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex)
        {
            Logger.Instance.Error(this, "LaunchInstall:", ex);
            ShowUpdateError("UpdateLaunchError".GetLocalized());
        }
    }
}
