/*
 * Event arguments carrying one read-only flag, fixed at construction.
 */
using System;

namespace cti_win.Sources.Utils;

public class GoFullScreenArgs : EventArgs
{
    public bool GoFullScreen { get; }

    public GoFullScreenArgs(bool fullScreen)
    {
        GoFullScreen = fullScreen;
    }
}
