/*
 * Decides whether a solution must be recompiled by comparing a saved record against freshly
 * computed values. Save hashes the solution files, paths and contents, leaving out the test runner
 * folder. It also hashes every top-level DLL in the binaries folder, then writes both hashes and
 * the application version to a JSON file there. ShouldRecompile reloads that file and recomputes
 * both hashes. A missing or unreadable file, an empty or changed hash, or a different version each
 * mean recompile. Save captures whatever DLLs exist when it is called, so it belongs after
 * compilation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Lanmeno.Json.Serialization;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.TestRunner.Api.Folders;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Compilation
{
    /// <summary>
    /// Serialized through ISerializable. The private constructor and GetObjectData both use the
    /// three property names as keys, so renaming a property changes the keys that are read and
    /// written.
    /// </summary>
    [Serializable]
    public class Checksum : ISerializable
    {
        /// <summary>
        /// Indented output and the ISerializable converter are set up once and shared by Save and
        /// Load.
        /// </summary>
        static Checksum()
        {
            jsonSerializerOptions = new JsonSerializerOptions
            {
                WriteIndented = true
            };
            jsonSerializerOptions.Converters.Add(new JsonISerializableConverter());
        }

        /// <summary>
        /// Used only by the object initializer in Save.
        /// </summary>
        private Checksum()
        {
        }

        /// <summary>
        /// Deserialization constructor, reached through the converter registered in the static
        /// constructor.
        /// </summary>
        private Checksum(SerializationInfo serializationInfo, StreamingContext streamingContext)
        {
            Version = serializationInfo.GetString(nameof(Version));
            SolutionChecksum = serializationInfo.GetString(nameof(SolutionChecksum));
            CompiledChecksum = serializationInfo.GetString(nameof(CompiledChecksum));
        }

        public string Version { get; private set; }

        public string SolutionChecksum { get; private set; }

        public string CompiledChecksum { get; private set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(nameof(Version), Version);
            info.AddValue(nameof(SolutionChecksum), SolutionChecksum);
            info.AddValue(nameof(CompiledChecksum), CompiledChecksum);
        }

        /// <summary>
        /// Returns true when no saved checksum loads, when either recomputed hash is empty or
        /// differs from the saved one, or when the running application version differs. Each call
        /// rereads every solution file and DLL.
        /// </summary>
        internal static bool ShouldRecompile(TestRunnerFolder testRunnerFolder, IApplicationContext context)
        {
            var shouldRecompileMessage = $"{nameof(ShouldRecompile)}: {nameof(testRunnerFolder.SolutionDirectory)} = {testRunnerFolder.SolutionDirectory}.";
            logger.Log(LogLevel.Trace, shouldRecompileMessage);

            var checksum = Load(testRunnerFolder.BinariesDirectory);
            if (checksum == null)
            {
                return true;
            }

            var calculatedSolutionChecksum = CalculateSolutionChecksum(testRunnerFolder);
            var calculatedCompiledChecksum = CalculateCompiledChecksum(testRunnerFolder.BinariesDirectory);

            // An empty hash never counts as valid. A missing or empty solution folder, or a
            // binaries folder with no DLLs, therefore forces recompilation even when the saved
            // value is also empty.
            var checksumsAreValid = !string.IsNullOrEmpty(calculatedSolutionChecksum) && calculatedSolutionChecksum == checksum.SolutionChecksum &&
                                    !string.IsNullOrEmpty(calculatedCompiledChecksum) && calculatedCompiledChecksum == checksum.CompiledChecksum;

            var currentApplicationVersion = context.Info.ApplicationVersion.ToString();
            var versionIsValid = currentApplicationVersion == checksum.Version;

            var shouldRecompile = !checksumsAreValid || !versionIsValid;

            if (shouldRecompile)
            {
                var shouldRecompileInfoMessage = $"{nameof(ShouldRecompile)}: {shouldRecompile}." +
                                                 $" {nameof(calculatedSolutionChecksum)} = {calculatedSolutionChecksum}, savedSolutionChecksum = {checksum.SolutionChecksum}," +
                                                 $" {nameof(calculatedCompiledChecksum)} = {calculatedCompiledChecksum}, savedCompiledChecksum = {checksum.CompiledChecksum}," +
                                                 $" {nameof(currentApplicationVersion)} = {currentApplicationVersion}, savedVersion: {checksum.Version}.";
                logger.Log(LogLevel.Trace, shouldRecompileInfoMessage);
            }

            return shouldRecompile;
        }

        /// <summary>
        /// Hashes are taken from disk at call time, and any earlier checksum file is overwritten.
        /// </summary>
        internal static void Save(TestRunnerFolder testRunnerFolder, IApplicationContext context)
        {
            var solutionChecksum = CalculateSolutionChecksum(testRunnerFolder);
            var compiledChecksum = CalculateCompiledChecksum(testRunnerFolder.BinariesDirectory);

            var checksum = new Checksum
            {
                Version = context.Info.ApplicationVersion.ToString(),
                SolutionChecksum = solutionChecksum,
                CompiledChecksum = compiledChecksum
            };

            var checksumFilePath = GetChecksumFilePath(testRunnerFolder.BinariesDirectory);
            var checksumJson = JsonSerializer.Serialize(checksum, jsonSerializerOptions);
            File.WriteAllText(checksumFilePath, checksumJson);
        }

        private static string GetChecksumFilePath(string binariesDirectory)
        {
            return Path.Combine(binariesDirectory, checksumFileName);
        }

        /// <summary>
        /// Returns null both for a missing file and for any read or parse error, and
        /// ShouldRecompile treats either as a reason to recompile.
        /// </summary>
        private static Checksum Load(string binariesDirectory)
        {
            var checksumFilePath = GetChecksumFilePath(binariesDirectory);
            if (!File.Exists(checksumFilePath))
            {
                var loadChecksumMessage = $"Load Checksum: File \"{checksumFilePath}\" does not exist.";
                logger.Log(LogLevel.Trace, loadChecksumMessage);
                return null;
            }

            try
            {
                var checksumJson = File.ReadAllText(checksumFilePath);
                return JsonSerializer.Deserialize<Checksum>(checksumJson, jsonSerializerOptions);
            }
            catch (Exception exception)
            {
                var loadChecksumFailedMessage = $"Load Checksum: {exception}";
                logger.Log(LogLevel.Trace, loadChecksumFailedMessage);
                return null;
            }
        }

        private static string CalculateSolutionChecksum(TestRunnerFolder testRunnerFolder)
        {
            if (!Directory.Exists(testRunnerFolder.SolutionDirectory))
            {
                return string.Empty;
            }

            // Files under RootDirectory are skipped, so the runner's own Packages, Binaries and
            // Log contents, including the checksum file, do not affect the solution hash.
            var solutionFilePaths = Directory.GetFiles(testRunnerFolder.SolutionDirectory, "*.*", SearchOption.AllDirectories)
                .Where(solutionFilePath => !solutionFilePath.StartsWith(testRunnerFolder.RootDirectory));

            if (solutionFilePaths.Count() == 0)
            {
                return string.Empty;
            }

            var checksumBytes = new List<byte>();

            // Each file adds its full path as UTF-16 bytes followed by its contents, so moving or
            // renaming a file changes the hash even when its bytes do not. All the bytes are held
            // in memory before hashing.
            foreach (var solutionFilePath in solutionFilePaths)
            {
                var solutionFilePathBytes = Encoding.Unicode.GetBytes(solutionFilePath);
                checksumBytes.AddRange(solutionFilePathBytes);

                var solutionFileBytes = File.ReadAllBytes(solutionFilePath);
                checksumBytes.AddRange(solutionFileBytes);
            }

            return FormatChecksum(checksumBytes);
        }

        private static string CalculateCompiledChecksum(string binariesDirectory)
        {
            // Only DLLs directly inside the binaries folder count; the checksum JSON and any
            // subfolders are ignored.
            var binaryFilePaths = Directory.GetFiles(binariesDirectory, "*.dll", SearchOption.TopDirectoryOnly);
            if (binaryFilePaths.Length == 0)
            {
                return string.Empty;
            }

            var checksumBytes = new List<byte>();

            foreach (var binaryFilePath in binaryFilePaths)
            {
                var binaryFileBytes = File.ReadAllBytes(binaryFilePath);
                checksumBytes.AddRange(binaryFileBytes);
            }

            return FormatChecksum(checksumBytes);
        }

        /// <summary>
        /// Hashes the concatenated bytes with SHA-256 and returns the 32-byte digest as a
        /// 44-character Base64 string.
        /// </summary>
        private static string FormatChecksum(IEnumerable<byte> checksumBytes)
        {
            var sha256 = SHA256.Create();
            var checksumBytesArray = checksumBytes.ToArray();
            return Convert.ToBase64String(sha256.ComputeHash(checksumBytesArray));
        }

        /// <summary>
        /// Set by the static constructor and shared by Save and Load.
        /// </summary>
        private static JsonSerializerOptions jsonSerializerOptions;
        private static Logger logger = LogManager.Instance.GetCurrentClassLogger();
        private static readonly string checksumFileName = "Checksum.json";
    }
}
