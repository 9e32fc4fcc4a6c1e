// Replacement for H.NotifyIcon.WinUI (no registry here serves it): the TaskbarIcon element that
// MainWindow.xaml places. The tray work is handed on to the served core package H.NotifyIcon: its
// TrayIconWithContextMenu shows the icon, a left or double click runs the matching command, and each
// MenuFlyoutItem of the ContextFlyout becomes a menu entry running the item's command. The core package
// runs its message window and menu on a thread of its own, so each click is handed to the element's
// DispatcherQueue (taken on the UI thread), where the item's Command and CommandParameter are read.
using System.Runtime.InteropServices;
using System.Windows.Input;
using H.NotifyIcon.Core;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;

namespace H.NotifyIcon;

public partial class TaskbarIcon : Control, IDisposable
{
    private TrayIconWithContextMenu? _trayIcon;
    private DispatcherQueue? _dispatcherQueue;

    public ImageSource? IconSource { get; set; }
    public ICommand? LeftClickCommand { get; set; }
    public ICommand? DoubleClickCommand { get; set; }

    public TaskbarIcon()
    {
        Visibility = Visibility.Collapsed;
        Loaded += (_, _) => Create();
    }

    private void Create()
    {
        if (_trayIcon != null)
        {
            return;
        }

        _dispatcherQueue = DispatcherQueue;
        var menu = new PopupMenu();
        if (ContextFlyout is MenuFlyout flyout)
        {
            foreach (var item in flyout.Items.OfType<MenuFlyoutItem>())
            {
                menu.Items.Add(new PopupMenuItem(item.Text, (_, _) => Run(() => (item.Command, item.CommandParameter))));
            }
        }

        _trayIcon = new TrayIconWithContextMenu { Icon = LoadIcon(), ContextMenu = menu };
        _trayIcon.MessageWindow.MouseEventReceived += (_, e) =>
        {
            if (e.MouseEvent == MouseEvent.IconLeftMouseUp)
            {
                Run(() => (LeftClickCommand, null));
            }
            else if (e.MouseEvent == MouseEvent.IconLeftDoubleClick)
            {
                Run(() => (DoubleClickCommand, null));
            }
        };
        _trayIcon.Create();
    }

    private void Run(Func<(ICommand? Command, object? Parameter)> read)
    {
        _dispatcherQueue?.TryEnqueue(() =>
        {
            (ICommand? command, object? parameter) = read();
            if (command?.CanExecute(parameter) == true)
            {
                command.Execute(parameter);
            }
        });
    }

    /// <summary>Loads the .ico file that IconSource names (ms-appx:/// is the install folder).</summary>
    private nint LoadIcon()
    {
        Uri? uri = (IconSource as BitmapImage)?.UriSource;
        if (uri == null)
        {
            return 0;
        }

        string path = uri.Scheme == "ms-appx" ? Path.Combine(AppContext.BaseDirectory, uri.AbsolutePath.TrimStart('/')) : uri.LocalPath;
        return LoadImage(0, path, IMAGE_ICON, 0, 0, LR_LOADFROMFILE | LR_DEFAULTSIZE);
    }

    /// <summary>Removes the icon from the notification area.</summary>
    public void Dispose()
    {
        _trayIcon?.Dispose();
        _trayIcon = null;
    }

    private const uint IMAGE_ICON = 1, LR_LOADFROMFILE = 0x10, LR_DEFAULTSIZE = 0x40;

    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern nint LoadImage(nint hInst, string name, uint type, int cx, int cy, uint fuLoad);
}
