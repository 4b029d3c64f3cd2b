namespace Lanmeno.Beltaro.Server.Api.Model
{
    /// <summary>
    /// A solution as the server reports it; the same shape as the solution host's model.
    /// </summary>
    public class Solution
    {
        public string Name { get; set; }

        public string FilePath { get; set; }

        public string SettingsFilePath { get; set; }

        public Setting[] Settings { get; set; }

        public Folder[] Folders { get; set; }

        public Process[] Processes { get; set; }

        public Service[] Services { get; set; }

        public string[] ActiveServices { get; set; }

        public bool IsActive { get; set; }

        public bool IsRunning { get; set; }

        public string ErrorMessage { get; set; }

        public string[] Warnings { get; set; }
    }
}
