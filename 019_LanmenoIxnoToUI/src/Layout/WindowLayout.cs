using System;
using System.IO;
using System.Text.Json;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.IxnoTo.UI.Layout
{
    /// <summary>
    /// The saved layout of the main window's dock panels, kept in the user's data folder.
    /// </summary>
    internal sealed class WindowLayout
    {
        private const string LayoutFileName = "DesignerLayout.json";

        private string filePath;

        /// <summary>
        /// Content ids of the dock panels that were hidden when the layout was saved.
        /// </summary>
        public string[] HiddenContentIds { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Reads the saved layout, or starts an empty one when none was saved yet.
        /// </summary>
        public static WindowLayout Initialize(IApplicationContext context)
        {
            string filePath = Path.Combine(context.Data.UserDataPath, LayoutFileName);
            var layout = File.Exists(filePath) ? JsonSerializer.Deserialize<WindowLayout>(File.ReadAllText(filePath)) : new WindowLayout();
            layout.filePath = filePath;
            return layout;
        }

        public void Persist()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            File.WriteAllText(filePath, JsonSerializer.Serialize(this));
        }
    }
}
