/*
 * Reads the solution name, services and settings from a zipped solution archive on demand. Each
 * public property is backed by its own Lazy, so the archive is opened only on first access, once
 * per property, through QueryArchive, which filters entries and maps them. Services are found by
 * entry path pattern and named from enclosing folders; settings come from a JSON array in a
 * .settings entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace Lanmeno.Beltaro.Persistence.ServerSupport
{
    /// <summary>
    /// Provides access to Solution archive file information.
    /// </summary>
    public sealed class SolutionSummary
    {
        private const string SolutionExtension = ".solution";
        private const string FolderExtension = ".folder";
        private const string SettingsFileExtension = ".settings";

        private readonly string archivePath;
        private readonly Lazy<PersistenceService[]> services;
        private readonly Lazy<PersistenceSetting[]> settings;
        private readonly Lazy<string> solutionName;

        public SolutionSummary(string archivePath)
        {
            this.archivePath = archivePath;
            solutionName = new Lazy<string>(GetSolutionName);
            services = new Lazy<PersistenceService[]>(() => GetServices().ToArray());
            settings = new Lazy<PersistenceSetting[]>(GetSettings);
        }

        public string SolutionName => solutionName.Value;
        public PersistenceService[] Services => services.Value;
        public PersistenceSetting[] Settings => settings.Value;

        public static string GetSolutionFile(string solutionFolder)
        {
            // Searches subfolders too and returns the first match; First throws
            // InvalidOperationException when no .solution file exists.
            return Directory.GetFiles(solutionFolder, $"*{SolutionExtension}", SearchOption.AllDirectories).First();
        }

        private IEnumerable<T> QueryArchive<T>(Func<ZipArchiveEntry, bool> filter, Func<ZipArchiveEntry, T> mapping)
        {
            using var zipArchive = ZipFile.OpenRead(archivePath);
            // ToArray runs the filter and mapping before the using disposes the archive, after
            // which entries can no longer be read.
            return zipArchive.Entries.Where(filter).Select(mapping).ToArray();
        }

        private string GetSolutionName()
        {
            // The extension is removed from the entry name, e.g. Demo.solution gives Demo; the
            // first such entry wins and none at all throws.
            return QueryArchive(
                entry => entry.Name.EndsWith(SolutionExtension),
                entry => entry.Name.Replace(SolutionExtension, string.Empty)).FirstOrDefault()
                ?? throw new Exception("No solution was found in the archive.");
        }

        private IEnumerable<PersistenceService> GetServices()
        {
            return QueryArchive(
                entry => Regex.IsMatch(entry.FullName, @"(.+)\.service[/\\]\1\.properties$"),
                ParseService);
        }

        private PersistenceSetting[] GetSettings()
        {
            // Only the first .settings entry is used and its root must be a JSON array; with no
            // such entry the result is an empty array.
            return QueryArchive(
                entry => entry.FullName.EndsWith(SettingsFileExtension),
                ConvertToJson)
                .Select(s => s.EnumerateArray().Select(ParseSetting).ToArray())
                .DefaultIfEmpty(Array.Empty<PersistenceSetting>())
                .First();
        }

        private static PersistenceService ParseService(ZipArchiveEntry entry)
        {
            string ParseId(JsonElement element)
            {
                return GetProperty<string>("Id", element);
            }

            string ParseName(JsonElement element)
            {
                // Folder segments of the entry path become a dotted prefix: for
                // Ops.folder/Billing.service/Billing.properties with Name Billing, the result is
                // Ops.Billing.
                var folders = entry.FullName.Split('/')
                    .Where(part => part.EndsWith(FolderExtension))
                    .Select(part => part.Replace(FolderExtension, string.Empty));
                var name = GetProperty<string>("Name", element);
                return string.Join(".", folders.Append(name));
            }

            var json = ConvertToJson(entry);
            return new PersistenceService(ParseId(json), ParseName(json));
        }

        private static JsonElement ConvertToJson(ZipArchiveEntry entry)
        {
            using var stream = entry.Open();
            using var reader = new StreamReader(stream);
            using var document = JsonDocument.Parse(reader.ReadToEnd());
            // Clone copies the root out of the document, which the using disposes before the
            // caller reads the element.
            return document.RootElement.Clone();
        }

        private static PersistenceSetting ParseSetting(JsonElement element)
        {
            var id = GetProperty<string>("Id", element);
            var name = GetProperty<string>("Name", element);
            var fileTypeId = GetProperty<string>("Type", element);
            // Value or Secret may be absent, since Setting writes only one of them; GetProperty
            // then yields null or false.
            var value = GetProperty<string>("Value", element);
            var secret = GetProperty<bool>("Secret", element);
            return PersistenceSettingFactory.Create(fileTypeId, id, name, value, secret);
        }

        private static T GetProperty<T>(string propertyName, JsonElement element)
        {
            if (!element.TryGetProperty(propertyName, out var property))
            {
                // A missing property gives default(T), null for strings and false for bool, rather
                // than an error.
                return default;
            }

            return JsonSerializer.Deserialize<T>(property);
        }
    }
}
