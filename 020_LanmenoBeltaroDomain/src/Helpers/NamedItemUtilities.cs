/*
 * Builds and parses the qualified paths that locate domain items in a tree of folders, services
 * and processes. A path comes from walking from an item up through its parents and joining the
 * levels with "→", optionally prefixing each name with a two-letter type code and a colon, as in
 * "FL:Orders→PC:Import". The web form joins plain names with dots and brackets any name containing
 * a dot, which GetDisplayQualifiedPath undoes. The parse methods read coded paths back into
 * folder, service and process names.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Lanmeno.Beltaro.Domain.Extensions;

namespace Lanmeno.Beltaro.Domain.Helpers
{
    public static class NamedItemUtilities
    {
        public const string QualifiedPathDelimiter = "→";
        public const string WebQualifiedPathDelimiter = ".";
        /// <summary>
        /// Formats one coded segment as type code, colon and name, e.g. "PC:Import".
        /// </summary>
        private const string QualifiedPathIdentifierFormat = "{0}:{1}";

        /// <summary>
        /// Holds the result of ParseServiceQualifiedPath; the defaults are empty, so an empty path
        /// yields empty strings and no folders rather than nulls.
        /// </summary>
        public class ServiceInfo
        {
            public ServiceInfo()
            {
                FolderNames = new string[0];
                ServiceName = string.Empty;
                ServiceQualifiedPath = string.Empty;
            }

            public string[] FolderNames { get; set; }

            public string ServiceName { get; set; }

            public string ServiceQualifiedPath { get; set; }
        }

        /// <summary>
        /// Holds the result of ParseProcessQualifiedPath; the service fields are filled only when
        /// the path passes through a service segment.
        /// </summary>
        public class ProcessInfo
        {
            public ProcessInfo()
            {
                FolderNames = new string[0];
                ProcessName = string.Empty;
                ProcessQualifiedPath = string.Empty;
                IsServiceProcess = false;
                ServiceName = string.Empty;
                ServiceQualifiedPath = string.Empty;
            }

            public string[] FolderNames { get; set; }

            public string ProcessName { get; set; }

            public string ProcessQualifiedPath { get; set; }

            public bool IsServiceProcess { get; set; }

            public string ServiceName { get; set; }

            public string ServiceQualifiedPath { get; set; }
        }

        /// <summary>
        /// Any exception from ValidateName counts as an invalid name, and its message is discarded.
        /// </summary>
        public static bool IsNameValid(this DomainItem item, string name)
        {
            try
            {
                item.ValidateName(name);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Gives the coded path from the outermost item below the solution down to this item, e.g.
        /// "FL:Orders→PC:Import"; the solution itself is left out.
        /// </summary>
        public static string GetQualifiedPath(this DomainItem item)
        {
            var qualifiedPath = string.Empty;
            item.GetQualifiedPath(true, false, ref qualifiedPath);
            return qualifiedPath;
        }

        /// <summary>
        /// Accepts either a coded path with arrows or a web path with dots, strips the type code
        /// from every segment and rejoins the names with the given delimiter, so
        /// "FL:Orders→PC:Import" becomes "Orders→Import" by default.
        /// </summary>
        public static string GetDisplayQualifiedPath(this string qualifiedPath, string delimiter = QualifiedPathDelimiter)
        {
            var isWebQualifiedPath = false;

            string[] qualifiedPathParts = null;
            // The arrow alone decides the format, so a single segment with no arrow takes the web
            // branch.
            if (qualifiedPath.Contains(QualifiedPathDelimiter))
            {
                qualifiedPathParts = qualifiedPath.GetQualifiedPathPartsWithoutTypeIdentifier().ToArray();
            }
            else
            {
                // Splits only at a dot outside square brackets. This keeps each bracketed
                // segment together, e.g. "[a.b].Svc" splits into "[a.b]" and "Svc".
                var webQualifiedPathDelimiterRegex = new Regex($@"\{WebQualifiedPathDelimiter}(?![^\[]*\])", RegexOptions.Compiled);
                // Type codes are stripped here too, so a lone coded segment such as "PC:Import"
                // still yields "Import".
                qualifiedPathParts = webQualifiedPathDelimiterRegex.Split(qualifiedPath).Select(StripTypeIdentifier).ToArray();
                isWebQualifiedPath = true;
            }

            if (!qualifiedPathParts.Any())
            {
                return string.Empty;
            }

            // Every segment containing a dot was wrapped in brackets, so each one is unwrapped.
            if (isWebQualifiedPath)
            {
                for (var i = 0; i < qualifiedPathParts.Length; i++)
                {
                    if (qualifiedPathParts[i].Contains(WebQualifiedPathDelimiter))
                    {
                        // Strip the surrounding square brackers
                        qualifiedPathParts[i] = qualifiedPathParts[i][1..^1];
                    }
                }
            }

            return string.Join(delimiter, qualifiedPathParts);
        }

        public static string GetWebQualifiedPath(this ProcessBase item)
        {
            return item.GetDomainItemWebQualifiedPath();
        }

        public static string GetWebQualifiedPath(this Service item)
        {
            return item.GetDomainItemWebQualifiedPath();
        }

        /// <summary>
        /// Walks the coded segments in order: folders collect names, a service records its name and
        /// the path so far, and the first process or event ends the walk, while any other code, or
        /// a segment without one, throws. E.g. "FL:A→SV:S→EV:E" gives folders ["A"], service "S" at
        /// "FL:A→SV:S" and process "E" at the full path.
        /// </summary>
        public static ProcessInfo ParseProcessQualifiedPath(string qualifiedPath)
        {
            var result = new ProcessInfo();

            // Empty segments are dropped, so a null or blank path returns the default empty
            // ProcessInfo without error.
            var parts = (qualifiedPath ?? string.Empty).Trim().Split(new[] { QualifiedPathDelimiter }, StringSplitOptions.RemoveEmptyEntries);
            var folderTypeIdentifier = GetTypeIdentifier(typeof(Folder));
            var processTypeIdentifier = GetTypeIdentifier(typeof(Process));
            var eventTypeIdentifier = GetTypeIdentifier(typeof(ServiceEvent));
            var serviceTypeIdentifier = GetTypeIdentifier(typeof(Service));

            var folderNames = new System.Collections.Generic.List<string>();

            for (var i = 0; i < parts.Length;)
            {
                // i is advanced before the checks, so parts.Take(i) includes the current segment.
                StripTypeIdentifier(parts[i++], out string identifier, out string name);

                if (identifier == folderTypeIdentifier)
                {
                    folderNames.Add(name);
                    continue;
                }

                if (identifier == serviceTypeIdentifier)
                {
                    result.IsServiceProcess = true;
                    result.ServiceName = name;
                    result.ServiceQualifiedPath = string.Join(QualifiedPathDelimiter, parts.Take(i));
                    continue;
                }

                if (identifier == processTypeIdentifier || identifier == eventTypeIdentifier)
                {
                    // Folder names are published only when a process or event is reached, so a
                    // path ending at a folder or service leaves FolderNames empty; folders after a
                    // service are included too.
                    result.FolderNames = folderNames.ToArray();
                    result.ProcessName = name;
                    result.ProcessQualifiedPath = string.Join(QualifiedPathDelimiter, parts.Take(i));
                    break;
                }

                throw new Exception($"Unexpected identifier [{identifier}] found in qualified path [{qualifiedPath}].");
            }

            return result;
        }


        /// <summary>
        /// Runs the same walk as ParseProcessQualifiedPath but stops at the first service, so
        /// "FL:A→FL:B→SV:S→PC:P" gives folders ["A","B"] and path "FL:A→FL:B→SV:S" without reaching
        /// the process segment.
        /// </summary>
        public static ServiceInfo ParseServiceQualifiedPath(string qualifiedPath)
        {
            var result = new ServiceInfo();

            var parts = (qualifiedPath ?? string.Empty).Trim().Split(new[] { QualifiedPathDelimiter }, StringSplitOptions.RemoveEmptyEntries);
            var folderTypeIdentifier = GetTypeIdentifier(typeof(Folder));
            var serviceTypeIdentifier = GetTypeIdentifier(typeof(Service));

            var folderNames = new System.Collections.Generic.List<string>();

            for (var i = 0; i < parts.Length;)
            {
                StripTypeIdentifier(parts[i++], out string identifier, out string name);

                if (identifier == folderTypeIdentifier)
                {
                    folderNames.Add(name);
                    continue;
                }

                if (identifier == serviceTypeIdentifier)
                {
                    result.FolderNames = folderNames.ToArray();
                    result.ServiceName = name;
                    result.ServiceQualifiedPath = string.Join(QualifiedPathDelimiter, parts.Take(i));
                    break;
                }

                throw new Exception($"Unexpected identifier [{identifier}] found in qualified path [{qualifiedPath}].");
            }

            return result;
        }

        /// <summary>
        /// A validation collection identifier is a type code with an empty name, e.g. "PC:", so it
        /// is recognised only by its trailing colon.
        /// </summary>
        public static bool IsValidationCollectionTypeIdentifier(string value)
        {
            return value.EndsWith(':');
        }

        public static string GetValidationCollectionTypeIdentifier(Type modelType)
        {
            return GetTypeIdentifier(modelType) + ":";
        }

        private static string GetQualifiedPathIdentifier(this DomainItem item)
        {
            return string.Format(QualifiedPathIdentifierFormat, GetTypeIdentifier(item.GetType()), item.Name);
        }

        /// <summary>
        /// Matches the exact runtime type by equality, so a subclass of a listed type finds no code
        /// and throws.
        /// </summary>
        private static string GetTypeIdentifier(Type modelType)
        {
            if (modelType == typeof(ServiceEvent))
                return "EV";
            if (modelType == typeof(ExecutionPath))
                return "EP";
            if (modelType == typeof(TestProject))
                return "TP";
            if (modelType == typeof(Folder))
                return "FL";
            if (modelType == typeof(Function))
                return "FD";
            if (modelType == typeof(CustomType))
                return "CT";
            if (modelType == typeof(CustomTypeProperty))
                return "CP";
            if (modelType == typeof(Process))
                return "PC";
            if (modelType == typeof(Service))
                return "SV";
            if (modelType == typeof(ServiceFunction))
                return "SF";
            if (modelType == typeof(Solution))
                return "SL";
            if (modelType == typeof(Settings))
                return "SS";
            if (modelType == typeof(Setting))
                return "SE";
            throw new Exception($"Cannot determine identifier for type [{modelType.FullName}].");
        }

        /// <summary>
        /// Recurses toward the root and prepends each item's segment, so the text reads from
        /// outermost to innermost: Import gives "PC:Import", then its folder makes it
        /// "FL:Orders→PC:Import". It stops at a null parent or, unless allowSolution is set, at the
        /// solution.
        /// </summary>
        private static void GetQualifiedPath(this DomainItem item, bool includeIdentifier, bool allowSolution, ref string qualifiedPath)
        {
            if (item == null || (item is Solution && !allowSolution))
            {
                return;
            }

            // The delimiter is added only when something has already been accumulated, so the
            // result never ends with an arrow.
            qualifiedPath = $"{(includeIdentifier ? item.GetQualifiedPathIdentifier() : item.Name)}{(string.IsNullOrEmpty(qualifiedPath) ? string.Empty : QualifiedPathDelimiter)}{qualifiedPath}";
            item.Parent.GetQualifiedPath(includeIdentifier, allowSolution, ref qualifiedPath);
        }

        private static string StripTypeIdentifier(string qualifiedPathIdentifier)
        {
            StripTypeIdentifier(qualifiedPathIdentifier, out _, out var qualifiedPathPart);
            return qualifiedPathPart;
        }

        /// <summary>
        /// Splits at the first colon only, so "PC:a:b" gives code "PC" and name "a:b"; a segment
        /// without a colon has a null code and is returned whole.
        /// </summary>
        private static void StripTypeIdentifier(string qualifiedPathIdentifier, out string identifier, out string qualifiedPathPart)
        {
            var qualifiedPathIdentifierSeparatorIndex = qualifiedPathIdentifier.IndexOf(":");
            if (qualifiedPathIdentifierSeparatorIndex == -1)
            {
                identifier = null;
                qualifiedPathPart = qualifiedPathIdentifier;
                return;
            }

            identifier = qualifiedPathIdentifier[..qualifiedPathIdentifierSeparatorIndex];
            qualifiedPathPart = qualifiedPathIdentifier[(qualifiedPathIdentifierSeparatorIndex + 1)..];
        }

        private static System.Collections.Generic.IEnumerable<string> GetQualifiedPathPartsWithoutTypeIdentifier(this string qualifiedPath)
        {
            if (string.IsNullOrEmpty(qualifiedPath))
            {
                return Enumerable.Empty<string>();
            }

            // The arrow has no special meaning in a regular expression, so Regex.Split splits on
            // it literally.
            return Regex.Split(qualifiedPath, QualifiedPathDelimiter).Select(StripTypeIdentifier);
        }

        /// <summary>
        /// Builds the plain path including the solution, splits it on the arrow and joins the names
        /// with dots, bracketing any name that contains a dot so it can be split back later;
        /// "Main", "a.b" and "Svc" give "Main.[a.b].Svc".
        /// </summary>
        private static string GetDomainItemWebQualifiedPath(this DomainItem item)
        {
            var qualifiedPath = string.Empty;
            item.GetQualifiedPath(false, true, ref qualifiedPath);
            var pathParts = qualifiedPath.Split(new[] { QualifiedPathDelimiter }, StringSplitOptions.RemoveEmptyEntries);
            if (!pathParts.Any())
            {
                return string.Empty;
            }

            return string.Join(WebQualifiedPathDelimiter, pathParts.Select(s => s.Contains(WebQualifiedPathDelimiter) ? $"[{s}]" : s));
        }
    }
}
