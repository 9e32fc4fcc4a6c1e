using System.Collections.Generic;

namespace cti_win.Sources.Datas
{
    /// <summary>
    /// The shortcut configuration, read from the 3CX log or recorded in the settings dialog, stored as
    /// JSON in the settings ("3cx_shortcuts").
    /// </summary>
    public class ShortcutsData
    {
        public List<Shortcut>? Shortcuts { get; set; }

        /// <summary>
        /// Set once the user changed the shortcuts in the app; the 3CX log is then no longer imported at
        /// start.
        /// </summary>
        public bool ModifiedByCTI { get; set; }
    }

    public class Shortcut
    {
        public string? Id { get; set; }

        /// <summary>
        /// The 3CX log has no such key, so an imported shortcut is enabled; a cleared one is stored as
        /// disabled.
        /// </summary>
        public bool Enabled { get; set; } = true;
        public bool IsRegistered { get; set; }
        public bool From3CX { get; set; }
        public bool CommandOrControl { get; set; }
        public bool Alt { get; set; }
        public bool Shift { get; set; }
        public string? InputKey { get; set; }

        /// <summary>
        /// The 3CX log gives the keys of each shortcut per system ("Windows", "OSX"); the Windows ones
        /// become this shortcut's own keys. Nothing is kept under this name.
        /// </summary>
        public Shortcut? Windows
        {
            get => null;
            set
            {
                if (value != null)
                {
                    CommandOrControl = value.CommandOrControl;
                    Alt = value.Alt;
                    Shift = value.Shift;
                    InputKey = value.InputKey;
                }
            }
        }

        /// <summary>
        /// The key combination as the settings dialog shows it, for example "Ctrl + Shift + F5".
        /// </summary>
        public string ToStringForTextBox()
        {
            List<string> keys = new List<string>();
            if (CommandOrControl)
                keys.Add("Ctrl");
            if (Alt)
                keys.Add("Alt");
            if (Shift)
                keys.Add("Shift");
            if (!string.IsNullOrEmpty(InputKey))
                keys.Add(InputKey);
            return string.Join(" + ", keys);
        }

        /// <summary>
        /// Compares the key combinations only, whatever the action (Id): 0 when both use the same keys.
        /// </summary>
        public int CompareTo(Shortcut other)
        {
            return string.Compare(ToStringForTextBox(), other.ToStringForTextBox(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
