/*
 * Decides whether a bin folder's compiled output must be rebuilt. It compares the current state
 * with a record stored as indented JSON in Checksum.json inside that folder. The record holds
 * three things: a SHA-256 of the solution archive, a SHA-256 over all top-level DLLs in the
 * folder, and the application version. Save hashes whatever files exist when it is called, and
 * ShouldRecompile later recomputes the same hashes and compares them with the saved record. A
 * missing or unreadable record, a changed value, or a hash that cannot be computed all lead to
 * recompilation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Json.Serialization;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.Beltaro.SolutionHost.Api.Helpers
{
    /// <summary>
    /// The JSON form goes through the ISerializable members, so the keys "version",
    /// "solutionChecksum" and "compiledChecksum" in GetObjectData and in the serialization
    /// constructor must stay identical.
    /// </summary>
    [Serializable]
    public class ChecksumHelper : ISerializable
    {
        private const string checksumFileName = "Checksum.json";
        private static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Shared by Save and LoadFile so that writing and reading use the same converter setup.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { WriteIndented = true };

        static ChecksumHelper()
        {
            // Registered once in the static constructor, before either static method can serialize
            // with these options.
            options.Converters.Add(new JsonISerializableConverter(null));
        }

        /// <summary>
        /// Used only by Save's object initializer; the properties have private setters, so this
        /// class alone can fill them in.
        /// </summary>
        private ChecksumHelper()
        {
        }

        /// <summary>
        /// Reads the three stored values back by the same key names GetObjectData writes; a renamed
        /// key in one place but not the other breaks the round trip.
        /// </summary>
        private ChecksumHelper(SerializationInfo info, StreamingContext context)
        {
            Version = info.GetString("version");
            SolutionChecksum = info.GetString("solutionChecksum");
            CompiledChecksum = info.GetString("compiledChecksum");
        }

        public string Version { get; private set; }
        public string SolutionChecksum { get; private set; }
        public string CompiledChecksum { get; private set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("version", Version);
            info.AddValue("solutionChecksum", SolutionChecksum);
            info.AddValue("compiledChecksum", CompiledChecksum);
        }

        /// <summary>
        /// Returns true when there is no usable record or when any of the three values differs from
        /// what is stored.
        /// </summary>
        internal static bool ShouldRecompile(string archiveFilePath, string binPath, IApplicationContext context)
        {
            logger.Log(LogLevel.Trace, "{0}. solutionFilePath: {1}, binPath: {2}", nameof(ShouldRecompile), archiveFilePath, binPath);

            var checksumFile = Path.Combine(binPath, checksumFileName);

            var recompile = false;
            var checksumHelper = LoadFile(checksumFile);
            // With no record, no hashes are computed at all.
            if (checksumHelper == null) { recompile = true; }
            else
            {
                var calculatedSolutionChecksum = CalculateSolutionChecksum(archiveFilePath);
                var calculatedCompiledChecksum = CalculateCompiledChecksum(binPath);
                // An empty computed hash counts as a change even if the saved value is also empty.
                // For example, a missing archive gives an empty hash, so the method returns true
                // on every call until the archive exists.
                var solutionChecksumChanged = string.IsNullOrEmpty(calculatedSolutionChecksum) || calculatedSolutionChecksum != checksumHelper.SolutionChecksum;
                var compiledChecksumChanged = string.IsNullOrEmpty(calculatedCompiledChecksum) || calculatedCompiledChecksum != checksumHelper.CompiledChecksum;
                // Versions are compared as their ToString text, so any difference in formatting
                // counts as a change.
                var versionChanged = context.Info.ApplicationVersion.ToString() != checksumHelper.Version;
                recompile = solutionChecksumChanged || compiledChecksumChanged || versionChanged;

                if (recompile)
                {
                    logger.Log(LogLevel.Trace, "{0}: Recompilation necessary. calculatedSolutionChecksum: {1}, savedSolutionChecksum: {2}, calculatedCompiledChecksum: {3}, savedCompiledChecksum: {4}, currentVersion: {5}, savedVersion: {6}",
                        nameof(ShouldRecompile), calculatedSolutionChecksum, checksumHelper.SolutionChecksum, calculatedCompiledChecksum,
                        checksumHelper.CompiledChecksum, context.Info.ApplicationVersion.ToString(), checksumHelper.Version);
                }
            }
            return recompile;
        }

        /// <summary>
        /// Overwrites any existing record with fresh hashes. Call it once the archive and the DLLs
        /// are in place, or the stored compiled hash will not match later checks.
        /// </summary>
        internal static void Save(string solutionFilePath, string binPath, IApplicationContext context)
        {
            var checksumFile = Path.Combine(binPath, checksumFileName);
            var solutionChecksum = CalculateSolutionChecksum(solutionFilePath);
            var compiledChecksum = CalculateCompiledChecksum(binPath);

            var checksumHelper = new ChecksumHelper
            {
                Version = context.Info.ApplicationVersion.ToString(),
                SolutionChecksum = solutionChecksum,
                CompiledChecksum = compiledChecksum
            };
            File.WriteAllText(checksumFile, JsonSerializer.Serialize(checksumHelper, options));
        }

        /// <summary>
        /// Returns an empty string for a missing file, which ShouldRecompile treats as a change.
        /// </summary>
        private static string CalculateSolutionChecksum(string solutionFilePath)
        {
            if (!File.Exists(solutionFilePath)) { return string.Empty; }
            using (var solutionFile = LoadFileStream(solutionFilePath))
            {
                // The whole archive is read into one buffer sized from the stream length and
                // hashed in a single call.
                var buffer = new byte[solutionFile.Length];
                solutionFile.Read(buffer, 0, (int)solutionFile.Length);
                return System.Convert.ToBase64String(SHA256.Create().ComputeHash(buffer));
            }
        }

        private static string CalculateCompiledChecksum(string binPath)
        {
            // Only DLLs directly in binPath are hashed; files in subfolders do not affect the
            // result.
            var dllSources = Directory.GetFiles(binPath, "*.dll", SearchOption.TopDirectoryOnly);
            // An empty folder yields an empty string, which forces recompilation in
            // ShouldRecompile.
            if (dllSources.Length == 0) { return string.Empty; }

            var dllStreams = new List<FileStream>();
            try
            {
                // Sorting by path makes the concatenation order, and so the hash, independent of
                // the order Directory.GetFiles returns.
                dllStreams = dllSources.OrderBy(file => file).Select(LoadFileStream).ToList();
                // One buffer holds all DLL contents back to back. For example, files of 100 and 50
                // bytes give a 150-byte buffer, with the second file starting at offset 100.
                var buffer = new byte[dllStreams.Sum(s => s.Length)];
                var arrayPos = 0;
                foreach (var solutionFile in dllStreams)
                {
                    solutionFile.Read(buffer, arrayPos, (int)solutionFile.Length);
                    arrayPos += (int)solutionFile.Length;
                }
                return System.Convert.ToBase64String(SHA256.Create().ComputeHash(buffer));
            }
            finally
            {
                // Every stream in the list is disposed, whether hashing succeeds or throws.
                foreach (var fl in dllStreams) { fl?.Dispose(); }
            }
        }

        private static FileStream LoadFileStream(string file)
        {
            // FileShare.ReadWrite lets the file be opened while another handle has it open for
            // reading or writing.
            return File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        private static ChecksumHelper LoadFile(string checksumFile)
        {
            // A missing record yields null, which ShouldRecompile turns into a recompile.
            if (!File.Exists(checksumFile)) { logger.Log(LogLevel.Trace, $"{nameof(LoadFile)}: File \"{checksumFile}\" does not exist."); return null; }

            // Any failure while reading or deserializing is logged at Trace level and yields null,
            // so a damaged record also leads to recompilation.
            try { return JsonSerializer.Deserialize<ChecksumHelper>(File.ReadAllText(checksumFile), options); }
            catch (Exception ex) { logger.Log(LogLevel.Trace, $"{nameof(LoadFile)}: {ex}"); }
            return null;
        }
    }
}
