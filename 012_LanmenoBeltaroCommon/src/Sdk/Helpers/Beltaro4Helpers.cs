namespace Lanmeno.Beltaro.Common.SDK.Helpers
{
    using global::System;
    using global::System.Diagnostics;
    using global::System.IO;
    using global::System.IO.Compression;

    /// <summary>
    /// Helpers for dealing with Beltaro 4 related stuff.
    /// </summary>
    public static class Beltaro4Helpers
    {
        /// <summary>
        /// A Beltaro 4 solution is a zip holding an entry with this exact name.
        /// </summary>
        private const string beltaro4SolutionZipEntryName = @"lso";
        private static readonly string beltaro4DevelopmentExe;

        static Beltaro4Helpers()
        {
            // On a 64-bit system the 32-bit Program Files folder is used.
            beltaro4DevelopmentExe = Path.Combine((Environment.Is64BitOperatingSystem ? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) : Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)), @"Lanmeno Beltaro 4\bin\BeltaroDevelopment.exe");
        }

        /// <summary>
        /// Checks if the argument solution file is a Beltaro 4 file.
        /// </summary>
        public static bool CheckIsBeltaro4Solution(string solutionFile, bool throwException = false)
        {
            // A missing file counts as not Beltaro 4, even when throwException is set.
            if (!File.Exists(solutionFile))
                return false;

            using (var stream = File.OpenRead(solutionFile))
            {
                return CheckIsBeltaro4Solution(solutionFile, stream, throwException);
            }
        }

        /// <summary>
        /// Checks if the argument solution file stream is a Beltaro 4 file.
        /// </summary>
        public static bool CheckIsBeltaro4Solution(string solutionFile, Stream solutionFileStream, bool throwException = false)
        {
            if (solutionFileStream is null)
                return false;

            // The stream must be seekable; it is rewound before each read and left open
            // afterwards.
            solutionFileStream.Position = 0;
            if (IsZipFile(solutionFileStream))
            {
                solutionFileStream.Position = 0;
                using (var archive = new ZipArchive(solutionFileStream, ZipArchiveMode.Read, true))
                {
                    var isLso = archive.GetEntry(beltaro4SolutionZipEntryName) != null;
                    if (isLso && throwException)
                        throw new Exception(GetErrorText(solutionFile));
                    return isLso;
                }
            }
            else
                return false;
        }

        /// <summary>
        /// Checks whether or not a version of Beltaro 4 is installed that can be launched for the purpose of converting a Beltaro 4 solution.
        /// </summary>
        public static bool CanLaunchBeltaro4 => File.Exists(beltaro4DevelopmentExe);

        /// <summary>
        /// Launches the installed version of Beltaro 4 to convert a Beltaro 4 solution.
        /// </summary>
        public static void LaunchBeltaro4(string solutionFile)
        {
            new Process()
            {
                StartInfo =
                {
                    FileName = beltaro4DevelopmentExe,
                    Arguments = "\"" + solutionFile + "\"",
                    UseShellExecute = false,
                    WindowStyle = ProcessWindowStyle.Hidden
                }
            }.Start();
        }

        /// <summary>
        /// Gets the text to show if a given solution is a Beltaro 4 solution.
        /// </summary>
        public static string GetErrorText(string solutionFile)
        {
            return $"[{Path.GetFileName(solutionFile)}] is a Beltaro 4 file.";
        }

        private static bool IsZipFile(Stream solutionFileStream)
        {
            try
            {
                // Opening the archive reads its central directory, so non-zip content throws here.
                // The archive is not disposed, so the caller's stream stays open.
                new ZipArchive(solutionFileStream, ZipArchiveMode.Read);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
