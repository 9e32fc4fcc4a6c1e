// Replacement for the WinUIEx library (no registry here serves it): the Window extensions that cti_win
// calls, done through the Windows App SDK's own AppWindow and OverlappedPresenter.
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Windows.Graphics;

namespace WinUIEx;

public static class WindowExtensions
{
    /// <summary>A relative path is taken from the app's install folder.</summary>
    public static void SetIcon(this Window window, string iconPath)
        => window.AppWindow.SetIcon(Path.Combine(AppContext.BaseDirectory, iconPath));

    public static void Move(this Window window, int x, int y)
        => window.AppWindow.Move(new PointInt32(x, y));

    public static void MoveAndResize(this Window window, double x, double y, double width, double height)
        => window.AppWindow.MoveAndResize(new RectInt32((int)x, (int)y, (int)width, (int)height));

    public static void Maximize(this Window window)
        => (window.AppWindow.Presenter as OverlappedPresenter)?.Maximize();

    /// <summary>True when the window is hidden afterwards.</summary>
    public static bool Hide(this Window window)
    {
        window.AppWindow.Hide();
        return !window.AppWindow.IsVisible;
    }

    /// <summary>True when the window is visible afterwards.</summary>
    public static bool Show(this Window window)
    {
        window.AppWindow.Show();
        return window.AppWindow.IsVisible;
    }

    public static void SetWindowPresenter(Window window, AppWindowPresenterKind kind)
        => window.AppWindow.SetPresenter(kind);
}
