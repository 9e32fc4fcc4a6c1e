using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Management.Deployment;

using static cti_win.Sources.Logic.Logger;

/// <summary>
/// Migration utilities for the MSIX package.
/// Allows detecting an old installed package and uninstalling it.
/// </summary>
public static class MsixMigration
{
    /// <summary>
    /// Checks whether an MSIX package is installed (for the current user).
    /// </summary>
    public static bool IsPackageInstalled(string packageName)
    {
        try
        {
            PackageManager pm = new();
            // An empty user security identifier makes FindPackagesForUser search the current
            // user's packages; name matching ignores case, so "App" and "app" both match.
            var package = pm.FindPackagesForUser(string.Empty)
                .FirstOrDefault(p => string.Equals(p.Id.Name, packageName, StringComparison.OrdinalIgnoreCase));

            return package != null;
        }
        catch (Exception ex)
        {
            // Any failure in the lookup is logged and reported as not installed, so callers cannot
            // tell an error from absence.
            Instance.Error("MsixMigration", "IsPackageInstalled", ex);
            return false;
        }
    }

    /// <summary>
    /// Tries to uninstall an MSIX package for the current user.
    /// Returns (true, null) if successful, (false, error) if not.
    /// </summary>
    public static async Task<(bool Success, string? Error)> TryUninstallAsync(string packageName)
    {
        try
        {
            Instance.Info("MsixMigration", $"Searching old package [{packageName}]...");
            PackageManager pm = new();
            var package = pm.FindPackagesForUser(string.Empty)
                .FirstOrDefault(p => string.Equals(p.Id.Name, packageName, StringComparison.OrdinalIgnoreCase));

            if (package is null)
            {
                Instance.Info("MsixMigration", "Old package is not installed.");
                // A missing package counts as success, so the migration can run again without
                // failing.
                return (true, null);
            }

            Instance.Info("MsixMigration", $"Old package found: {package.Id.FullName}");
            var operation = pm.RemovePackageAsync(package.Id.FullName);
            // AsTask throws if removal fails, so the catch below handles most failures; the Status
            // check covers any other outcome.
            await operation.AsTask();

            if (operation.Status == Windows.Foundation.AsyncStatus.Completed)
            {
                Instance.Info("MsixMigration", "Old package successfully uninstalled.");
                return (true, null);
            }

            string err = $"{operation.Status} - {operation.ErrorCode}";
            Instance.Error("MsixMigration", $"Unable to uninstall old package: {err}");
            return (false, err);
        }
        catch (Exception ex)
        {
            Instance.Error("MsixMigration", "TryUninstallAsync", ex);
            // Only the exception message reaches the caller; the full exception goes to the log.
            return (false, ex.Message);
        }
    }
}
