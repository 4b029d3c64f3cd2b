/*
 * Decides whether a solution must be recompiled by comparing fingerprints saved in an XML file in
 * the bin folder with freshly computed ones, and writes that file after a compile. The class is
 * also the serialized record: its four public properties hold the executing assembly's version, a
 * Base64 SHA-256 hash of the solution file, a hash over every top-level DLL in the bin folder, and
 * a checksum supplied by the caller. Save should run once compilation output is in place, because
 * the compiled hash covers whatever DLLs exist at that moment. A missing or unreadable record, a
 * missing solution file or a bin folder with no DLLs all lead to a recompile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using Lanmeno.Beltaro.Common.SDK.Logging;
using System.IO;

namespace Lanmeno.Beltaro.SolutionHost.API.Helpers
{
    /// <summary>
    /// Represents a checksum helper class
    /// </summary>
    public class ChecksumHelper
    {
        #region Constants

        /// <summary>
        /// Combined with binPath in both ShouldRecompile and Save, so the record sits beside the
        /// DLLs it describes.
        /// </summary>
        private const string ChecksumFileName = "Checksum.xml";

        #endregion

        #region Static Variables

        /// <summary>
        /// Captured once per process; a host with a different assembly version forces a recompile
        /// even when every hash matches.
        /// </summary>
        private static string currentVersion;
        private static readonly Logger logger;

        #endregion

        #region Constructors

        static ChecksumHelper()
        {
            logger = LogManager.Instance.GetCurrentClassLogger();
            currentVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// These public get/set properties are what XmlSerializer writes in Save and reads back in
        /// LoadFile.
        /// </summary>
        public string Version { get; set; }
        public string SolutionChecksum { get; set; }
        public string CompiledChecksum { get; set; }
        public string PackageRepositoryChecksum { get; set; }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Determines if solution recompilation is necessary
        /// </summary>
        internal static bool ShouldRecompile(string solutionFilePath, string binPath, string packageRepositoryChecksum)
        {
            logger.Log(LogLevel.Info, "ShouldRecompile. solutionFilePath: {0}, binPath: {1}, packageRepositoryChecksum: {2}", new object[] { solutionFilePath, binPath, packageRepositoryChecksum });

            // LoadFile turns an absent, unreadable or wrongly shaped file into null, so a first
            // run always recompiles.
            var checksum = LoadFile(Path.Combine(binPath, ChecksumFileName));
            if (checksum == null)
                return true;

            var calculatedSolutionChecksum = CalculateSolutionChecksum(solutionFilePath);
            var calculatedCompiledChecksum = CalculateCompiledChecksum(binPath);
            // An empty hash counts as changed even if the saved value is also empty: with no
            // solution file, Save stores an empty string, yet this test still yields true on every
            // later call.
            var solutionChecksumChanged = string.IsNullOrEmpty(calculatedSolutionChecksum) || calculatedSolutionChecksum != checksum.SolutionChecksum;
            var compiledChecksumChanged = string.IsNullOrEmpty(calculatedCompiledChecksum) || calculatedCompiledChecksum != checksum.CompiledChecksum;
            // A null or empty checksum from the caller likewise always forces a recompile.
            var packageRepositoryChecksumChanged = string.IsNullOrEmpty(packageRepositoryChecksum) || packageRepositoryChecksum != checksum.PackageRepositoryChecksum;
			// Compares the full version strings, so a change in any of the four version parts
			// counts.
			var versionChanged = currentVersion != checksum.Version;
            var shouldRecompile = solutionChecksumChanged || compiledChecksumChanged || packageRepositoryChecksumChanged || versionChanged;

            if (shouldRecompile)
            {
                logger.Log(LogLevel.Info, "ShouldRecompile: Recompilation necessary. calculatedSolutionChecksum: {0}, savedSolutionChecksum: {1}, calculatedCompiledChecksum: {2}, savedCompiledChecksum: {3}, packageRepositoryChecksum: {4}, savedPackageRepositoryChecksum: {5}, currentVersion: {6}, savedVersion: {7}", new object[] { calculatedSolutionChecksum, checksum.SolutionChecksum, calculatedCompiledChecksum, checksum.CompiledChecksum, packageRepositoryChecksum, checksum.PackageRepositoryChecksum, currentVersion, checksum.Version });
            }

			return shouldRecompile;
        }

        /// <summary>
        /// Saves solution compilation results to a checksum file
        /// </summary>
        internal static void Save(string solutionFilePath, string binPath, string packageRepositoryChecksum)
        {
            // Hashes are recomputed here rather than reused from ShouldRecompile, so they reflect
            // the DLLs produced by the compile.
            var checksumFile = Path.Combine(binPath, ChecksumFileName);
            var solutionChecksum = CalculateSolutionChecksum(solutionFilePath);
            var compiledChecksum = CalculateCompiledChecksum(binPath);
            var checksum = new ChecksumHelper
            {
                Version = currentVersion,
                SolutionChecksum = solutionChecksum,
                CompiledChecksum = compiledChecksum,
                PackageRepositoryChecksum = packageRepositoryChecksum
            };
            var serializer = new XmlSerializer(typeof(ChecksumHelper));

            // FileMode.Create truncates any existing record; FileShare.Read lets other readers
            // open it while it is written.
            using (var stream = new FileStream(checksumFile, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                serializer.Serialize(stream, checksum);
            }
        }

        #endregion

        #region Private Methods

        private static string CalculateSolutionChecksum(string solutionFilePath)
        {
            // The empty result is treated as changed by ShouldRecompile.
            if(!File.Exists(solutionFilePath))
                return string.Empty;

            FileStream readSolutionXMLFile = null;

            try
            {
                readSolutionXMLFile = LoadFileStream(solutionFilePath);

                // The whole file is read into one buffer and hashed in a single call.
                var fileData = new byte[readSolutionXMLFile.Length];
                readSolutionXMLFile.Read(fileData, 0, (int)readSolutionXMLFile.Length);

                return Convert.ToBase64String(new SHA256Managed().ComputeHash(fileData));
            }
            finally
            {
                if (readSolutionXMLFile != null)
                    readSolutionXMLFile.Dispose();
            }
        }

        private static string CalculateCompiledChecksum(string binPath)
        {
            var fileStreams = new List<FileStream>();

            // Only DLLs directly in binPath count; subfolders and other file types never affect
            // the hash.
            var files = Directory.GetFiles(binPath, "*.dll", SearchOption.TopDirectoryOnly);
            if (files.Length == 0)
                return string.Empty;

            try
            {
                // Sorting by path fixes the concatenation order, so the same set of files always
                // gives the same hash, e.g. a.dll's bytes then b.dll's.
                fileStreams = files.OrderBy(file => file).Select(LoadFileStream).ToList();

                // The buffer holds all DLL contents back to back; position advances by each file's
                // length so each one lands after the previous.
                var fileData = new byte[fileStreams.Sum(s => s.Length)];
                var position = 0;

                foreach (var fileStream in fileStreams)
                {
                    fileStream.Read(fileData, position, (int)fileStream.Length);
                    position += (int)fileStream.Length;
                }

                return Convert.ToBase64String(new SHA256Managed().ComputeHash(fileData));
            }
            finally
            {
                // Closes every stream in the list whether hashing succeeds or throws.
                foreach (var fileStream in fileStreams)
                {
                    if (fileStream != null)
                        fileStream.Dispose();
                }
            }
        }

        private static FileStream LoadFileStream(string file)
        {
            return File.OpenRead(file);
        }

        /// <summary>
        /// Any exception, including the FileNotFoundException raised below, is logged at Info level
        /// and becomes null.
        /// </summary>
        private static ChecksumHelper LoadFile(string checksumFile)
        {
            try
            {
                if (!File.Exists(checksumFile))
                    throw new FileNotFoundException(string.Format("File [{0}] does not exist.", checksumFile));

                using (var fileStream = File.OpenRead(checksumFile))
                {
                    // With no resolver, the reader does not fetch external resources such as DTDs.
                    XmlReader reader = new XmlTextReader(fileStream) { XmlResolver = null };
                    var serializer = new XmlSerializer(typeof(ChecksumHelper));
                    // CanDeserialize checks the root element; a file of another shape gives null,
                    // the same as a missing file.
                    return serializer.CanDeserialize(reader) ? (ChecksumHelper)serializer.Deserialize(reader) : null;
                }
            }
            catch (Exception ex)
            {
                logger.Log(LogLevel.Info, "LoadFile: " + ex.ToString());
                return null;
            }
        }

        #endregion
    }
}
