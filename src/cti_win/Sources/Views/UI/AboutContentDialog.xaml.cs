/*
 * Shows an About dialog whose version line joins a localized label, a space and the app version.
 */
using cti_win.Sources.Utils;
using Microsoft.UI.Xaml.Controls;

namespace cti_win.Sources.Views.UI
{
    public sealed partial class AboutContentDialog : ContentDialog
    {
        public AboutContentDialog()
        {
            this.InitializeComponent();
            // Must follow InitializeComponent, which creates VersionTextBlock.
            VersionTextBlock.Text = ResourceExtensions.GetLocalized("AboutVersion") + " " + MyUtils.GetAppVersion();
        }
    }
}
