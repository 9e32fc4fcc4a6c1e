using System.Text.RegularExpressions;

namespace cti_win.Sources.Datas
{
    /// <summary>
    /// The caller of an incoming call, from the arguments the app is launched with: the 3CX client starts
    /// CtiLink with the caller's number and name, and CtiLink starts the app's alias with them, e.g.
    /// "0612345678 Jean Dupont". Both forms the app receives are read: Environment.GetCommandLineArgs(),
    /// whose first entry is the program path, and a redirected activation's argument string split on
    /// spaces (empty entries and a leading program word are skipped: a path, or the alias "gardedex-cti"
    /// that a launch through the execution alias puts first in its command line).
    /// </summary>
    public class GardedexCtiArgs
    {
        public string? callerNumber { get; set; }
        public string? callerName { get; set; }

        public GardedexCtiArgs(string[]? args)
        {
            List<string> words = (args ?? Array.Empty<string>()).Where(a => !string.IsNullOrWhiteSpace(a)).ToList();
            int program = words.FindLastIndex(w => w.Trim('"').EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                                                 || w.Trim('"').EndsWith(".dll", StringComparison.OrdinalIgnoreCase)
                                                 || w.Trim('"').Equals("gardedex-cti", StringComparison.OrdinalIgnoreCase));
            words = words.Skip(program + 1).ToList();
            callerNumber = words.FirstOrDefault();
            callerName = string.Join(" ", words.Skip(1));
        }

        /// <summary>
        /// A call needs a caller number: digits, with an optional leading +.
        /// </summary>
        public bool IsValid()
        {
            return callerNumber != null && Regex.IsMatch(callerNumber, @"^\+?\d+$");
        }

        public override string ToString()
        {
            return $"callerNumber[{callerNumber}] callerName[{callerName}]";
        }
    }

    /// <summary>
    /// The WebView page's navigation parameter, passed as JSON.
    /// </summary>
    public class WebViewParameter
    {
        public bool _updateAvailable;
        public GardedexCtiArgs? _gardedexCtiArgs;
    }
}
