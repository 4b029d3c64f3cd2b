/*
 * Translates legacy plugin ids, type names and component type names into their new equivalents,
 * using three dictionaries that the static constructor fills once before any lookup runs. Plugin
 * lookups lowercase the input and need an exact key match. Type lookups match when the name starts
 * with a key. Component lookups need an exact, case-sensitive key match. Each Get method throws
 * KeyNotFoundException when nothing matches, so callers can check HasTypeMapping before calling
 * GetTypeInfo.
 */
using System.Linq;
using System.Collections.Generic;

namespace Lanmeno.Beltaro.Convert.Api.Helpers;

/// <summary>
/// Contains maps for converting old names to new names.
/// </summary>
internal static partial class ConversionMaps {

    /// <summary>
    /// Keys are stored lowercase because GetPluginId lowercases its input before the lookup.
    /// </summary>
    private static readonly Dictionary<string, string> plugins = new();
    /// <summary>
    /// Keys act as name prefixes, not whole names; see HasTypeMapping and GetTypeInfo.
    /// </summary>
    private static readonly Dictionary<string, TypeInfo> types = new();
    public static readonly Dictionary<string, string> components = new();

    /// <summary>
    /// Initializes the <see cref="ConversionMaps"/> class.
    /// </summary>
    static ConversionMaps() {
        // Dictionary.Add throws on a duplicate key, so a repeated entry in any populate method
        // makes the type initializer fail and every later use of the class throw.
        PopulatePluginsMap();
        PopulateTypesMap();
        PopulateComponentsMap();
    }

    /// <summary>
    /// Gets the plugin Id.
    /// </summary>
    /// <param name="originalPluginId">The plugin Id prior to conversion</param>
    public static string GetPluginId(string originalPluginId) {
        // ToLower uses the current culture. For example, "Lanmeno.Beltaro.Components.S3" becomes
        // "lanmeno.beltaro.components.s3" and maps to "Lanmeno.Beltaro.Plugins.Aws.S3".
        if (plugins.TryGetValue(originalPluginId.ToLower(), out string result)) {
            return result;
        }
        throw new KeyNotFoundException($"Could not locate a plugin mapping for \"{originalPluginId}\".");
    }

    /// <summary>
    /// Gets a value indicating whether a type mapping exists.
    /// </summary>
    /// <param name="originalTypeName">The original type name.</param>
    public static bool HasTypeMapping(string originalTypeName) {
        // Uses the same case-sensitive StartsWith test as GetTypeInfo, so a true result means
        // GetTypeInfo will find a mapping instead of throwing.
        return types.Keys.Any(originalTypeName.StartsWith);
    }

    /// <summary>
    /// Gets the <see cref="TypeInfo"/>.
    /// </summary>
    /// <param name="originalTypeName">The original type name.</param>
    public static TypeInfo GetTypeInfo(string originalTypeName) {
        // The first key that is a prefix of the name wins. If two keys overlap, dictionary
        // enumeration order decides which mapping is returned.
        foreach (string item in types.Keys) {
            if (originalTypeName.StartsWith(item)) {
                return types[item];
            }
        }
        throw new KeyNotFoundException($"Could not locate a type mapping for \"{originalTypeName}\".");
    }

    /// <summary>
    /// Gets the component type fullname.
    /// </summary>
    public static string GetComponentTypeFullName(string originalComponentTypeFullName) {
        // Unlike GetPluginId, the input is not lowercased, so the casing must match the stored key
        // exactly.
        if (components.TryGetValue(originalComponentTypeFullName, out string result)) {
            return result;
        }
        throw new KeyNotFoundException($"Could not locate a component mapping for \"{originalComponentTypeFullName}\".");
    }

    /// <summary>
    /// Populates the plugins map.
    /// </summary>
    private static void PopulatePluginsMap() {
        // Standard
        plugins.Add("beltaro", "Lanmeno.Beltaro.Plugins.Standard");

        // AWS
        plugins.Add("lanmeno.beltaro.components.aws.cloudtrail", "Lanmeno.Beltaro.Plugins.CloudTrail");
        // Matching is on the whole lowercased id, so each key must list the exact legacy id.
        // Sharing the "lanmeno.beltaro.components." prefix does not make any matching happen by
        // prefix.
        plugins.Add("lanmeno.beltaro.components.ec2", "Lanmeno.Beltaro.Plugins.Aws.Ec2");
        plugins.Add("lanmeno.beltaro.components.iam", "Lanmeno.Beltaro.Plugins.Aws.Iam");
        plugins.Add("lanmeno.beltaro.components.kms", "Lanmeno.Beltaro.Plugins.Aws.Kms");
        plugins.Add("lanmeno.beltaro.components.rds", "Lanmeno.Beltaro.Plugins.Aws.Rds");
        plugins.Add("lanmeno.beltaro.components.s3", "Lanmeno.Beltaro.Plugins.Aws.S3");
        plugins.Add("lanmeno.beltaro.components.sns", "Lanmeno.Beltaro.Plugins.Aws.Sns");
        plugins.Add("lanmeno.beltaro.components.sqs", "Lanmeno.Beltaro.Plugins.Aws.Sqs");
        plugins.Add("lanmeno.beltaro.components.vpc", "Lanmeno.Beltaro.Plugins.Aws.Vpc");

        // Azure
        plugins.Add("lanmeno.beltaro.components.azure.storage", "Lanmeno.Beltaro.Plugins.Azure.Storage");

        // Others
        plugins.Add("lanmeno.beltaro.components.compression", "Lanmeno.Beltaro.Plugins.Compression");
        // Every key here must stay lowercase, since a key with capital letters could never equal a
        // lowercased input.
        plugins.Add("lanmeno.beltaro.components.cryptography", "Lanmeno.Beltaro.Plugins.Cryptography");
        plugins.Add("lanmeno.beltaro.components.csharp", "Lanmeno.Beltaro.Plugins.CSharp");
        plugins.Add("lanmeno.beltaro.components.database", "Lanmeno.Beltaro.Plugins.Database");
        plugins.Add("lanmeno.beltaro.components.email", "Lanmeno.Beltaro.Plugins.Email");
        plugins.Add("lanmeno.beltaro.components.excel", "Lanmeno.Beltaro.Plugins.Excel");
        plugins.Add("lanmeno.beltaro.components.file", "Lanmeno.Beltaro.Plugins.File");
        plugins.Add("lanmeno.beltaro.components.finswitch", "Lanmeno.Beltaro.Plugins.FinSwitch");
        plugins.Add("lanmeno.beltaro.components.ftp", "Lanmeno.Beltaro.Plugins.Ftp");
        plugins.Add("lanmeno.beltaro.components.googledrive", "Lanmeno.Beltaro.Plugins.GoogleDrive");
        plugins.Add("lanmeno.beltaro.components.googlesheets", "Lanmeno.Beltaro.Plugins.GoogleSheets");
        plugins.Add("lanmeno.beltaro.components.graphicsmagick", "Lanmeno.Beltaro.Plugins.GraphicsMagick");
        plugins.Add("lanmeno.beltaro.components.graphql", "Lanmeno.Beltaro.Plugins.GraphQL");
        plugins.Add("lanmeno.beltaro.components.json", "Lanmeno.Beltaro.Plugins.Json");
        plugins.Add("lanmeno.beltaro.components.kafka", "Lanmeno.Beltaro.Plugins.Kafka");
        plugins.Add("lanmeno.beltaro.components.pdf", "Lanmeno.Beltaro.Plugins.Pdf");
        plugins.Add("lanmeno.beltaro.components.quickbooks", "Lanmeno.Beltaro.Plugins.QuickBooks");
        plugins.Add("lanmeno.beltaro.components.rabbitmq", "Lanmeno.Beltaro.Plugins.RabbitMQ");
        plugins.Add("lanmeno.beltaro.components.rest", "Lanmeno.Beltaro.Plugins.Rest");
        plugins.Add("lanmeno.beltaro.components.signalr", "Lanmeno.Beltaro.Plugins.SignalR");
        plugins.Add("lanmeno.beltaro.components.soap", "Lanmeno.Beltaro.Plugins.Soap");
        plugins.Add("lanmeno.beltaro.components.text", "Lanmeno.Beltaro.Plugins.Text");
        plugins.Add("lanmeno.beltaro.components.utilities", "Lanmeno.Beltaro.Plugins.Utilities");
        plugins.Add("lanmeno.beltaro.components.xero", "Lanmeno.Beltaro.Plugins.Xero");
        plugins.Add("lanmeno.beltaro.components.xml", "Lanmeno.Beltaro.Plugins.Xml");
        // Adding a plugin means adding one lowercase legacy id here, and it must not repeat an
        // existing key.
        plugins.Add("lanmeno.beltaro.components.sqlserverreportingservices", "Lanmeno.Beltaro.Plugins.SqlServerReportingServices");
    }
}
