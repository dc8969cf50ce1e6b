using System.Windows.Input;

namespace GameSaveSyncerCore.Models
{
    /// <summary>
    /// <para>An entry of a context menu: a name, a command, an optional icon and a parameter for the command.</para>
    /// </summary>
    public class ContextMenuActions
    {
        public string Name { get; set; } = string.Empty;
        public ICommand? Command { get; set; }
        public System.Drawing.Brush? Icon { get; set; }
        /// <summary>
        /// This is just an object that gets passed to Command
        /// </summary>
        public object? Parameter { get; set; } = null;
        public bool IsEnabled { get; set; } = true;
    }
}
