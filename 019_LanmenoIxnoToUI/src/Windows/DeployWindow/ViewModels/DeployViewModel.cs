using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Microsoft.AspNetCore.SignalR.Client;
using Lanmeno.Beltaro.DataStructures;
using Lanmeno.Beltaro.DataStructures.Configuration;
using Lanmeno.IxnoTo.Api.Analytics;
using Lanmeno.IxnoTo.Api.Deployment;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Sdk.UI.Dialogs;

namespace Lanmeno.IxnoTo.UI.Windows.DeployWindow.ViewModels;

/// <summary>A custom validation class that handles a mandatory field.</summary>
public class MandatoryRule : ValidationRule
{
    /// <summary>Get or sets the name of the field being validated.</summary>
    /// <remarks>The validation criteria must not change depending on this name.</remarks>
    public string fieldName { get; set; }

    /// <summary>Runs validation on a value.</summary>
    /// <param name="value">The value we're validating.</param>
    /// <param name="cultureInfo">The culture info to use for validation.</param>
    /// <returns>True if the value is valid, otherwise false.</returns>
    public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
    {
        // Whitespace-only input counts as empty, so "   " fails as a missing mandatory value.
        return value is null || String.IsNullOrEmpty(((string)value).Trim())
            ? new ValidationResult(false, $"Mandatory field: {fieldName}")
            : new ValidationResult(true, null);
    }
}

/// <summary>
/// A custom validation class that checks if the server
/// name is unique within the data grid.
/// </summary>
public class UniqueServerNameRule : ValidationRule
{
    /// <summary>Runs validation on a value.</summary>
    /// <param name="value">The value we're validating.</param>
    /// <param name="cultureInfo">The culture info to use for validation.</param>
    /// <returns>True if the server name is valid, otherwise false</returns>
    public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
    {
        // The value is lowercased before lookup, so the check is case-insensitive only if
        // ServerNameList holds lowercase names; "Prod" and "prod" then clash. A null value throws
        // here rather than failing validation.
        return ServerConfigViewModel.ServerNameList.Contains(((string)value).ToLower())
            ? new ValidationResult(false, "Please enter a unique server name")
            : new ValidationResult(true, null);
    }
}

/// <summary>
/// A custom validation class that checks if the URL string
/// is of the correct type
/// </summary>
public class ValidURLName : ValidationRule
{
    /// <summary>Returns true if a value is a valid URL.</summary>
    /// <param name="value">The value we're validating.</param>
    /// <param name="cultureInfo">The culture info to use for validation.</param>
    /// <returns>True if the searchString starts with http:// or https://, otherwise false.</returns>
    public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
    {
        // Only absolute http or https addresses pass; a relative path or an ftp or file URI is
        // rejected even though it parses.
        bool validURL = Uri.TryCreate((string)value, UriKind.Absolute, out Uri uriResult) &&
                (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
        string message = validURL ? null : "Please enter a valid URL";
        return new ValidationResult(validURL, message);
    }
}
