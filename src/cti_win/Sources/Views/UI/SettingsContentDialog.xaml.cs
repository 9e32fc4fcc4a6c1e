/*
 * Code-behind for a settings dialog that reads stored app settings and the Windows startup task
 * into its controls when it loads, and writes the user's changes back. Launch at startup goes
 * through StartupTask, start minimized and client origin go through MyUtils settings, and keyboard
 * shortcuts go through ShortcutUtils. A client origin change is first checked with
 * ApiCommunication.GetUrl and is saved only when that succeeds. Shortcut text boxes capture keys
 * in PreviewKeyDown, build a Shortcut, reject combinations already used by another action and save
 * the whole set held in _shortcutsData, which RefreshShortcuts loads. Clearing the cache, a client
 * origin change and the dev tools click are raised as events for the owner of the dialog to act
 * on.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.System;
using Windows.UI.Core;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml.Input;
using cti_win.Sources.Logic;
using cti_win.Sources.Datas;
using System.Diagnostics;
using cti_win.Sources.Utils;

namespace cti_win.Sources.Views.UI;

public sealed partial class SettingsContentDialog : ContentDialog
{
    public bool clearCache = false;

    /// <summary>
    /// In-memory copy of the stored shortcut set. RefreshShortcuts loads it, HandleKeyBoardEvent
    /// and ShortcutTextBox_TextChanged change it, and each change writes the whole object back. It
    /// stays null when nothing is stored or loading failed.
    /// </summary>
    private ShortcutsData _shortcutsData = null;

    public SettingsContentDialog()
    {
        this.InitializeComponent();
        // Every control is filled in Loaded rather than in the constructor, so each load of the
        // dialog reads the current stored values again.
        this.Loaded += SettingsContentDialog_Loaded;
        this.Opened += SettingsContentDialog_Opened;
        this.Closing += SettingsContentDialog_Closing;
    }

    private void SettingsContentDialog_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
    {
        Logger.Instance.Debug(this,"SettingsContentDialog_Closing");
   
    }

    private void SettingsContentDialog_Opened(ContentDialog sender, ContentDialogOpenedEventArgs args)
    {
        Logger.Instance.Debug(this,"SettingsContentDialog_Opened");

    }

    private void SettingsContentDialog_Loaded(object sender, RoutedEventArgs e)
    {
        Logger.Instance.Debug(this,"SettingsContentDialog_Loaded");

        // This is async void and is not awaited, so the refreshes below run while the startup task
        // query is still pending.
        CheckLaunchAtStartup();

        RefreshStartMinimized();
        RefreshClientOrigin();
        RefreshEnableDevTools();
        RefreshShortcuts();
    }

    // CheckLaunchAtStartup
    private async void CheckLaunchAtStartup()
    {   
        // The id passed here must match a startup task declared for the app package, and
        // SetLaunchAtStartup uses the same id.
        var startupTask = await StartupTask.GetAsync("StartupTaskID");
        Logger.Instance.Debug(this,$"CheckLaunchAtStartup: startupTask.State: {startupTask.State}");
        // No case matches states such as EnabledByPolicy, so the checkbox keeps its previous value
        // for them but is still re-enabled below.
        switch (startupTask.State)
        {
            case StartupTaskState.Disabled:
                // Task is disabled but can be enabled.
                Logger.Instance.Debug(this,"CheckLaunchAtStartup: Disabled");
                StartupCheckBox.IsChecked = false;
                break;
            case StartupTaskState.DisabledByUser:
                // Task is disabled and user must enable it manually.
                Logger.Instance.Debug(this,"CheckLaunchAtStartup: Task is disabled and user must enable it manually.");
                StartupCheckBox.IsChecked = false;
                break;
            case StartupTaskState.DisabledByPolicy:
                Logger.Instance.Debug(this,"CheckLaunchAtStartup: Startup disabled by group policy, or not supported on this device.");
                StartupCheckBox.IsChecked = false;
                break;
            case StartupTaskState.Enabled:
                Logger.Instance.Debug(this,"CheckLaunchAtStartup: Startup is enabled.");
                StartupCheckBox.IsChecked = true;
                break;
        }

        // Re-enabling the box here undoes the disable in SetLaunchAtStartup, which ends by calling
        // this method.
        StartupCheckBox.IsEnabled = true;

    }

    private void RefreshStartMinimized()
    {
        // A missing or unreadable setting gives null and is shown as off.
        bool value = MyUtils.ReadSettingAsBool("StartMinimized") ?? false;

        StartMinimizedToggle.IsOn = value;
    }

    //RefreshClientOrigin
    private void RefreshClientOrigin()
    {
        string clientOrigin = MyUtils.ReadSettingAsString("ClientOrigin") ?? "";
        // The stored origin is matched against the string items. If none match, for example when
        // the stored origin is empty, SelectedIndex is left as it was.
        for (int i = 0; i < ClientOriginComboBox.Items.Count; i++)
        {
            var item = ClientOriginComboBox.Items[i] as string;
            if (item != null && item == clientOrigin)
            {
                // The new selection equals the stored setting, so ComboBox_SelectionChanged takes
                // its no-change branch for it and starts no GetUrl request.
                ClientOriginComboBox.SelectedIndex = i;
                break;
            }
        }
    }

    // RefreshShortcuts
    private void RefreshShortcuts()
    {
        // The field is reset first, so an exception below leaves null rather than data from an
        // earlier load.
        _shortcutsData = null;
        try
        {
            UserInfosEvent userInfosEvent = UserInfos_Singleton.Instance.GetUserInfosEvent();
            // V20 users never see the import bar. For everyone else its IsOpen stays as the markup
            // set it.
            if (userInfosEvent != null && userInfosEvent.is3CXV20())
            {
                ImportShortcutInfoBar.IsOpen = false;
            }
            _shortcutsData = ShortcutUtils.ReadShortcutDataFromSettings();
            if (_shortcutsData != null && _shortcutsData.Shortcuts != null)
            {
                // Entries are matched to text boxes by Id. HandleKeyBoardEvent and
                // ShortcutTextBox_TextChanged use textBox.Name as the Id, so each box's name must
                // equal its case label. Unknown Ids are ignored, and boxes without an entry keep
                // their text.
                foreach (var shortcut in _shortcutsData.Shortcuts)
                {
                    switch (shortcut.Id)
                    {
                        case "openDialer":
                            openDialer.Text = shortcut.ToStringForTextBox();
                            break;
                        case "copyFromClipBoard":
                            copyFromClipBoard.Text = shortcut.ToStringForTextBox();
                            break;
                        case "answerCall":
                            answerCall.Text = shortcut.ToStringForTextBox();
                            break;
                        case "blindTransfer":
                            blindTransfer.Text = shortcut.ToStringForTextBox();
                            break;
                        case "attendedTransfer":
                            attendedTransfer.Text = shortcut.ToStringForTextBox();
                            break;
                        case "holdResume":
                            holdResume.Text = shortcut.ToStringForTextBox();
                            break;
                        case "divertToVoiceMail":
                            divertToVoiceMail.Text = shortcut.ToStringForTextBox();
                            break;
                        case "dropCall":
                            dropCall.Text = shortcut.ToStringForTextBox();
                            break;
                    }
                }
            }

        }
        catch (Exception ex)
        {
            // Failures are only logged, and the boxes show whatever was filled before the
            // exception.
            Logger.Instance.Error(this, "RefreshShortcuts:", ex);
        }
    }

    // SetLaunchAtStartup
    private async void SetLaunchAtStartup(bool enable)
    {
        Logger.Instance.Debug(this,"SetLaunchAtStartup");
        ErrorInfoBar.IsOpen = false;
        // The checkbox stays disabled during the asynchronous request so repeated clicks cannot
        // start overlapping changes. CheckLaunchAtStartup at the end enables it again.
        StartupCheckBox.IsEnabled = false;

        var startupTask = await StartupTask.GetAsync("StartupTaskID");
        Logger.Instance.Debug(this,$"SetLaunchAtStartup: startupTask.State: {startupTask.State}");
        switch (startupTask.State)
        {
            case StartupTaskState.Enabled:
                if (enable == false)
                {
                    Logger.Instance.Debug(this,"SetLaunchAtStartup: Disabling...");
                    // Disable is called without awaiting anything, and the state is then read back
                    // by the CheckLaunchAtStartup call at the end.
                    startupTask.Disable();
                }
                else
                {
                    Logger.Instance.Debug(this,"SetLaunchAtStartup: Nothing to do...");
                }

                break;
            case StartupTaskState.Disabled:
                if (enable == true)
                {
                    Logger.Instance.Debug(this,"SetLaunchAtStartup: Enabling...");
                    // The outcome of RequestEnableAsync is not inspected. The checkbox gets its
                    // real state from the following CheckLaunchAtStartup call.
                    await startupTask.RequestEnableAsync();
                }
                else
                {
                    Logger.Instance.Debug(this,"SetLaunchAtStartup: Nothing to do...");
                }

                break;
            // Only the user can turn a user-disabled task back on, so the app shows an error
            // instead of trying.
            case StartupTaskState.DisabledByUser:
                if (enable == true)
                {
                    Logger.Instance.Debug(this,"SetLaunchAtStartup: Unable to change state of startup task via the application.");
                    ErrorInfoBar.Message = Utils.ResourceExtensions.GetLocalized("StartUpErrorDisabledByUser");
                    ErrorInfoBar.Severity = InfoBarSeverity.Error;
                    ErrorInfoBar.IsClosable = true;
                    ErrorInfoBar.IsOpen = true;
                }
                else
                {
                    Logger.Instance.Debug(this,"SetLaunchAtStartup: Unable to change state of startup task.");
                    ErrorInfoBar.Message = Utils.ResourceExtensions.GetLocalized("StartUpErrorDefault");
                    ErrorInfoBar.Severity = InfoBarSeverity.Error;
                    ErrorInfoBar.IsClosable = true;
                    ErrorInfoBar.IsOpen = true;
                }
                break;
            // Policy-disabled tasks get the same two messages as the user-disabled case, chosen by
            // whether enabling or disabling was requested.
            case StartupTaskState.DisabledByPolicy:
                if (enable == true)
                {
                    Logger.Instance.Debug(this,"SetLaunchAtStartup: Unable to change state of startup task via the application.");
                    ErrorInfoBar.Message = Utils.ResourceExtensions.GetLocalized("StartUpErrorDisabledByUser");
                    ErrorInfoBar.Severity = InfoBarSeverity.Error;
                    ErrorInfoBar.IsClosable = true;
                    ErrorInfoBar.IsOpen = true;
                }
                else
                {
                    Logger.Instance.Debug(this,"SetLaunchAtStartup: Unable to change state of startup task.");
                    ErrorInfoBar.Message = Utils.ResourceExtensions.GetLocalized("StartUpErrorDefault");
                    ErrorInfoBar.Severity = InfoBarSeverity.Error;
                    ErrorInfoBar.IsClosable = true;
                    ErrorInfoBar.IsOpen = true;
                }
                break;
            // This covers any other state, for example EnabledByPolicy, with the generic error
            // message.
            default:
                Logger.Instance.Debug(this,"SetLaunchAtStartup: Unable to change state of startup task.");
                ErrorInfoBar.Message = Utils.ResourceExtensions.GetLocalized("StartUpErrorDefault");
                ErrorInfoBar.Severity = InfoBarSeverity.Error;
                ErrorInfoBar.IsClosable = true;
                ErrorInfoBar.IsOpen = true;
                break;
        }
        // Triple-check it's done.
        CheckLaunchAtStartup();

    }

    // RefreshEnableDevTools
    private void RefreshEnableDevTools()
    {
        bool value = MyUtils.ReadSettingAsBool("EnableDevTools") ?? false;
        // A missing setting counts as false, so the box is unchecked.
        if (value == true)
        {
            DevToolsCheckBox.IsChecked = true;
        }
        else
        {
            DevToolsCheckBox.IsChecked = false;
        }
    }

    public event EventHandler ClearCache;

    private void ClearCacheButton_Click(object sender, RoutedEventArgs e)
    {
        // The dialog only raises the event, and subscribers do the clearing.
        ClearCache?.Invoke(this, EventArgs.Empty);
    }

    private void CreateShortCutButton_Click(object sender, RoutedEventArgs e)
    {
        MyUtils.CreateShortcut(true);
    }

    public event EventHandler ClientOriginChanged;

    private void StartupCheckBox_Click(object sender, RoutedEventArgs e)
    {
        // IsChecked is a nullable bool that already holds the new value at click time. Comparing
        // with true turns an indeterminate null into a disable request.
        SetLaunchAtStartup(StartupCheckBox.IsChecked == true);
    }

    private void StartMinimizedToggle_Toggled(object sender, RoutedEventArgs e)
    {
        // Toggled also fires when RefreshStartMinimized sets IsOn. Comparing with the stored value
        // makes that second call do nothing. For example, if the stored value is true and the user
        // turns the toggle off, false differs from true, so false is written.
        bool value = MyUtils.ReadSettingAsBool("StartMinimized") ?? false;
        if (StartMinimizedToggle.IsOn != value)
        {
            if (MyUtils.AddUpdateAppSettings("StartMinimized", StartMinimizedToggle.IsOn) == false)
            {
                ErrorInfoBar.Message = "Error while saving settings (CODE 3).";
                ErrorInfoBar.Severity = InfoBarSeverity.Error;
                ErrorInfoBar.IsClosable = true;
                ErrorInfoBar.IsOpen = true;
            }
            // The toggle is re-read from storage. After a failed write it returns to the stored
            // value, and the Toggled event that this raises then finds no difference.
            RefreshStartMinimized();
        }
    }

    private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        string oldValue = MyUtils.ReadSettingAsString("ClientOrigin") ?? "";
        // A null or non-string selection becomes an empty string, so it is compared like an empty
        // stored origin.
        string currentValue = ClientOriginComboBox.SelectedValue as string ?? "";

        if (oldValue.Equals(currentValue) == false)
        {
            ClientOriginProgressBar.Visibility = Visibility.Visible;
            ErrorInfoBar.IsOpen = false;
            // The returned task is discarded, so the progress bar stays visible until DoGetUrl
            // hides it on either outcome.
            _ = DoGetUrl(currentValue);
        }
        else
        {
            ClientOriginProgressBar.Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// A null or failed result from GetUrl is treated as failure. On success, the origin is saved and
    /// then the CtiUrl result, in that order.
    /// ClientOriginChanged fires only if both writes succeed.
    /// </summary>
    private async Task<bool> DoGetUrl(string newClientOrigin)
    {
        Logger.Instance.Debug(this,"DoGetUrl...");
        ApiCommunication api = new ApiCommunication();
        var result = await api.GetUrl(newClientOrigin);
        if (result == null || result.Result == false)
        {
            Logger.Instance.Error(this,"DoGetUrl: FAILED");
            ClientOriginProgressBar.Visibility = Visibility.Collapsed;
            ErrorInfoBar.Message = "Error while changing the client origin.";
            ErrorInfoBar.Severity = InfoBarSeverity.Error;
            ErrorInfoBar.IsClosable = true;
            ErrorInfoBar.IsOpen = true;
            // The combo box is reset to the origin still stored, so the rejected choice is not
            // left selected.
            RefreshClientOrigin();
            return false;
        }
        else
        {
            Logger.Instance.Debug(this,"DoGetUrl: OK, saving settings...");
            ClientOriginProgressBar.Visibility = Visibility.Collapsed;
            ErrorInfoBar.IsOpen = false;
            if (MyUtils.AddUpdateAppSettings("ClientOrigin", newClientOrigin) == false)
            {
                ErrorInfoBar.Message = "Error while saving settings (CODE 1).";
                ErrorInfoBar.Severity = InfoBarSeverity.Error;
                ErrorInfoBar.IsClosable = true;
                ErrorInfoBar.IsOpen = true;
                // When the origin cannot be saved, CtiUrl is not written, no event is raised and
                // the combo box keeps the user's selection.
                return false;
            }

            // If this write fails, ClientOrigin already holds the new value while CtiUrl keeps the
            // earlier result.
            if (MyUtils.AddUpdateAppSettingsObject<GetUrlResult>("CtiUrl", result) == false)
            {
                ErrorInfoBar.Message = "Error while saving settings (CODE 2).";
                ErrorInfoBar.Severity = InfoBarSeverity.Error;
                ErrorInfoBar.IsClosable = true;
                ErrorInfoBar.IsOpen = true;
                return false;
            }
            Logger.Instance.Debug(this,"DoGetUrl: Saving settings done.");
            ClientOriginChanged?.Invoke(this, EventArgs.Empty);
            // The combo box is reselected from the just-saved origin.
            RefreshClientOrigin();
            return true;
        }
    }

    private void DevKeyboardAccelerator_Invoked(KeyboardAccelerator sender,
        KeyboardAcceleratorInvokedEventArgs args)
    {
        Logger.Instance.Debug(this, "DevKeyboardAccelerator_Invoked");

        // Each press of the accelerator toggles the developer section between visible and
        // collapsed.
        if (DevBorder.Visibility == Visibility.Collapsed)
        {
            DevBorder.Visibility = Visibility.Visible;
        }
        else
        {
            DevBorder.Visibility = Visibility.Collapsed;
        }

        // Marking the accelerator handled stops the same key combination from being processed
        // further.
        args.Handled = true;
    }

    private void OpenLogButton_Click(object sender, RoutedEventArgs e)
    {
        OpenLog(true);
    }

    private void OpenLogFolderButton_Click(object sender, RoutedEventArgs e)
    {
        OpenLog(false);
    }

    private void OpenLog(bool file)
    {
        Process proc = new Process();
        // A true argument opens the log file itself, and false opens the folder that holds the
        // logs.
        var path = file ? Logger.GetLogFilePath() : Logger.GetLogPath();
        Debug.Print(path);
        System.Diagnostics.ProcessStartInfo info = new ProcessStartInfo(path);
        try
        {
            // Shell execution hands the path to the system, which opens a file with its associated
            // app and a folder in the file browser.
            info.UseShellExecute = true;
            proc.StartInfo = info;
            proc.EnableRaisingEvents = true;
            proc.Start();
        }
        catch (Exception e)
        {
            // Start failures, for example a path that does not exist, are logged and shown in the
            // error bar instead of being thrown.
            Logger.Instance.Error(this, "OpenLogFile:", e);
            ErrorInfoBar.Message = "Error opening the log: " + e.Message;
            ErrorInfoBar.Severity = InfoBarSeverity.Error;
            ErrorInfoBar.IsClosable = true;
            ErrorInfoBar.IsOpen = true;
        }
    }

    public event EventHandler EnableDevToolsChanged;

    private void DevToolsCheckBox_Click(object sender, RoutedEventArgs e)
    {
        // This handler does not write the EnableDevTools setting, so subscribers must read the
        // checkbox or store the value themselves.
        EnableDevToolsChanged?.Invoke(this, EventArgs.Empty);
    }

    private void ShortcutTextBox_KeyUp(object sender, KeyRoutedEventArgs e)
    {
        // Key events on the shortcut boxes are marked handled so they do not bubble further, and
        // PreviewKeyDown does the actual capture.
        e.Handled = true;
    }

    private void ShortcutTextBox_PreviewKeyUp(object sender, KeyRoutedEventArgs e)
    {
        e.Handled = true;
    }

    private void ShortcutTextBox_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        e.Handled = true;
    }

    private void ShortcutTextBox_PreviewKeyDown(object sender, KeyRoutedEventArgs e)
    {

        // Capture runs in the preview phase, before the TextBox handles the key itself. The
        // sender's name identifies which action is being assigned.
        HandleKeyBoardEvent(sender as TextBox, e);

        e.Handled = true;
    }

    private void ShortcutTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        Logger.Instance.Debug(this, "ShortcutTextBox_TextChanged");
        var textBox = (TextBox)sender;
        // Only an emptied box acts here. A non-empty change, including the text set by
        // HandleKeyBoardEvent, is just logged.
        if (string.IsNullOrEmpty(textBox.Text))
        {
            Logger.Instance.Debug(this, $"ShortcutTextBox_TextChanged : value was cleared for [{textBox.Name}] removing shortcut from settings.");
            //we need to remove it from the settings
            var removedShortcut = new Shortcut();
            // The box name serves as the shortcut Id, the same convention that RefreshShortcuts
            // uses when it fills the boxes.
            removedShortcut.Id = textBox.Name;
            removedShortcut.Enabled = false;
            removedShortcut.IsRegistered = false;
            removedShortcut.From3CX = false;
            if (_shortcutsData != null && _shortcutsData.Shortcuts != null)
            {
               
     
                // The first entry with the same Id is removed and the loop then breaks, which it
                // must do because changing a List inside foreach throws on the next step.
                foreach (var shortcut in _shortcutsData.Shortcuts)
                {
                    
                    if (shortcut.Id == removedShortcut.Id)
                    {
                        _shortcutsData.Shortcuts.Remove(shortcut);
                        break;
                    }
                }

                _shortcutsData.ModifiedByCTI = true;
                // A disabled entry with the same Id is stored in place of the old one, so the
                // cleared action is recorded instead of just disappearing.
                _shortcutsData.Shortcuts.Add(removedShortcut);

            }
            
            //save.
            ShortcutUtils.WriteShortcutDataIntoSettings(_shortcutsData);
            
        }
        
    }

    private void HandleKeyBoardEvent(TextBox textBox, KeyRoutedEventArgs e)
    {
        if (textBox != null)
        {

            var shortcut = new Shortcut();

            // Modifier state is read from the live keyboard state, not from the event, so
            // modifiers pressed before this key are counted.
            if (InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Control).HasFlag(CoreVirtualKeyStates.Down))
            {
                shortcut.CommandOrControl = true;
            }

            if (InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Menu).HasFlag(CoreVirtualKeyStates.Down))
            {
                shortcut.Alt = true;
            }

            if (InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.Shift).HasFlag(CoreVirtualKeyStates.Down))
            {
                shortcut.Shift = true;
            }

            // Any combination that includes a Windows key is ignored and the box is left
            // unchanged.
            if (InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.LeftWindows).HasFlag(CoreVirtualKeyStates.Down) || InputKeyboardSource.GetKeyStateForCurrentThread(VirtualKey.RightWindows).HasFlag(CoreVirtualKeyStates.Down))
            {
                e.Handled = true;
                return;
            }


            // Pressing a modifier on its own is ignored, so capture waits for the main key. For
            // example, Ctrl then K records Ctrl+K.
            if (e.Key == VirtualKey.Control || e.Key == VirtualKey.Shift || e.Key == VirtualKey.Menu)
            {
                e.Handled = true;
                return;
            }

            // Without a modifier only function keys are accepted, using the contiguous F1 to F24
            // range of VirtualKey. Plain A is rejected, while F5 and Ctrl+A are accepted.
            if (!shortcut.CommandOrControl && !shortcut.Shift && !shortcut.Alt)
            {
                if (e.Key < VirtualKey.F1 || e.Key > VirtualKey.F24)
                {
                    e.Handled = true;
                    return;
                }
            }

            // The key is stored by its enum name, for example F5.
            shortcut.InputKey = e.Key.ToString();
            shortcut.Id = textBox.Name;

            shortcut.Enabled = true;
            shortcut.IsRegistered = true;
            shortcut.From3CX = false;
            // check if already exist
            try
            {
                if (_shortcutsData != null && _shortcutsData.Shortcuts != null)
                {
                    foreach (var s in _shortcutsData.Shortcuts)
                    {


                        // If another action already has a shortcut that CompareTo reports as
                        // equal, the key is silently ignored. Reassigning the same combination to
                        // the same Id passes this check.
                        if (s.CompareTo(shortcut) == 0 && s.Id != shortcut.Id)
                        {

                            e.Handled = true;
                            return;
                        }
                    }
                }

                // The first shortcut ever saved creates the container and marks it as changed by
                // this app.
                if (_shortcutsData == null)
                {
                    _shortcutsData = new ShortcutsData();
                    _shortcutsData.ModifiedByCTI = true;
                    _shortcutsData.Shortcuts = new List<Shortcut>();
                    _shortcutsData.Shortcuts.Add(shortcut);
                }
                else
                {
                    if(_shortcutsData.Shortcuts == null)
                    {
                        _shortcutsData.Shortcuts = new List<Shortcut>();
                    }
                    
                    //remove if it exist
                    foreach (var s in _shortcutsData.Shortcuts)
                    {
                        if (s.Id == shortcut.Id)
                        {
                            _shortcutsData.Shortcuts.Remove(s);
                            break;
                        }
                    }
                    _shortcutsData.ModifiedByCTI = true;
                    _shortcutsData.Shortcuts.Add(shortcut);
                }

                // The box text is updated only after a successful write. On failure,
                // _shortcutsData still holds the change in memory while the box shows the old
                // value.
                var written = ShortcutUtils.WriteShortcutDataIntoSettings(_shortcutsData);
                if (written)
                {
                    textBox.Text = shortcut.ToStringForTextBox();
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error(this, "HandleKeyBoardEvent", ex);
            }
        }

        // The event is marked handled even when the sender was not a TextBox.
        e.Handled = true;
    }

    private void ImportShortcutInfoBarButton_Click(object sender, RoutedEventArgs e)
    {
        // The task is discarded, and DoParse3CXAndStoreShortcutDataAsync catches its own
        // exceptions and hides the progress indicator in finally.
        _ = DoParse3CXAndStoreShortcutDataAsync();
    }

    private async Task DoParse3CXAndStoreShortcutDataAsync()
    {
        try
        {
            ShortcutProgress.Visibility = Visibility.Visible;
            // Any earlier result is cleared before the import starts, so a stale message is not
            // shown next to the new one.
            this.ErrorShortcutInfoBar.Message="";
            this.ErrorShortcutInfoBar.IsOpen = false;

            var res = await ShortcutUtils.Parse3CXLogAndStoreShortcutDataAsync();
            switch (res)
            {
                case ShortcutUtils.Parse3CXLogAndStoreShortcutResultEnum.SHORTCUT_SAVED:
                {
                    this.ErrorShortcutInfoBar.Message=Utils.ResourceExtensions.GetLocalized("ShortcutsImportLogSuccess");
                    this.ErrorShortcutInfoBar.Severity = InfoBarSeverity.Success;
                    this.ErrorShortcutInfoBar.IsClosable = true;
                    this.ErrorShortcutInfoBar.IsOpen = true;
                    break;
                }

                // A missing log and an empty log both show the same apps-not-installed message.
                case ShortcutUtils.Parse3CXLogAndStoreShortcutResultEnum.SHORTCUT_LOG_NOT_FOUND:
                case ShortcutUtils.Parse3CXLogAndStoreShortcutResultEnum.SHORTCUT_LOG_EMPTY:
                {
                    this.ErrorShortcutInfoBar.Message=Utils.ResourceExtensions.GetLocalized("ShortcutsImportAppsNotInstalled");
                    this.ErrorShortcutInfoBar.Severity = InfoBarSeverity.Error;
                    this.ErrorShortcutInfoBar.IsClosable = true;
                    this.ErrorShortcutInfoBar.IsOpen = true;
                    break;
                }
                
                // This case shows the message stored under the ShortcutsImportLogEmpty key.
                case ShortcutUtils.Parse3CXLogAndStoreShortcutResultEnum.SHORTCUT_DATA_NOT_FOUND:
                {
                    this.ErrorShortcutInfoBar.Message=Utils.ResourceExtensions.GetLocalized("ShortcutsImportLogEmpty");
                    this.ErrorShortcutInfoBar.Severity = InfoBarSeverity.Error;
                    this.ErrorShortcutInfoBar.IsClosable = true;
                    this.ErrorShortcutInfoBar.IsOpen = true;
                    break;
                }

                // The default branch also covers enum values not listed here, and shows the
                // generic import error.
                case ShortcutUtils.Parse3CXLogAndStoreShortcutResultEnum.SHORTCUT_UNKNOWN_ERROR:
                default:
                {
                    this.ErrorShortcutInfoBar.Message=Utils.ResourceExtensions.GetLocalized("ShortcutsImportError");
                    this.ErrorShortcutInfoBar.Severity = InfoBarSeverity.Error;
                    this.ErrorShortcutInfoBar.IsClosable = true;
                    this.ErrorShortcutInfoBar.IsOpen = true;
                    break;
                }
                        
            }
        }catch (Exception e)
        {
            Logger.Instance.Error(this, "DoParse3CXAndStoreShortcutDataAsync", e);
        }
        finally
        {
            // Whatever the outcome, the progress indicator is hidden and the boxes are reloaded
            // from settings, so they show what the import stored.
            ShortcutProgress.Visibility = Visibility.Collapsed;
            RefreshShortcuts();
        }
       
    }
}
