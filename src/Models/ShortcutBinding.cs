using System.Collections.Generic;
using System.Windows.Input;

namespace Rando.Models
{
    /// <summary>
    /// A key and the modifiers held with it. The constructor's parameters match the property
    /// names, so System.Text.Json reads it back through the constructor.
    /// </summary>
    public class ShortcutBinding
    {
        public Key Key { get; }
        public ModifierKeys Modifiers { get; }

        public ShortcutBinding(Key key, ModifierKeys modifiers)
        {
            Key = key;
            Modifiers = modifiers;
        }

        /// <summary>
        /// Display text such as "Ctrl+F" or "Space"; "None" when no key is bound.
        /// </summary>
        public string Description
        {
            get
            {
                if (Key == Key.None) return "None";

                var parts = new List<string>();
                if (Modifiers.HasFlag(ModifierKeys.Control)) parts.Add("Ctrl");
                if (Modifiers.HasFlag(ModifierKeys.Alt)) parts.Add("Alt");
                if (Modifiers.HasFlag(ModifierKeys.Shift)) parts.Add("Shift");
                if (Modifiers.HasFlag(ModifierKeys.Windows)) parts.Add("Win");
                parts.Add(Key.ToString());
                return string.Join("+", parts);
            }
        }
    }
}
