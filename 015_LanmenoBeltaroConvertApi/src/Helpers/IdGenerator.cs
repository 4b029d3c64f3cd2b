using System;
using System.Collections.Generic;
using System.Text;

namespace Lanmeno.Beltaro.Convert.Api.Helpers;

/// <summary>
/// Generates unique ids.
/// </summary>
public static class IdGenerator
{
    // Alphanumeric char set.
    const string SelectionChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
    const int IdLength = 4;

    /// <summary>
    /// This set only grows and is shared by every caller with no locking, so concurrent calls to
    /// Generate or Register are unsafe. Ids stay unique only for the lifetime of the process.
    /// </summary>
    static readonly HashSet<string> issuedIds = new HashSet<string>(); 
    static readonly Random random = new Random();
    /// <summary>
    /// The builder is reused for each id and starts as IdLength spaces so that every index up to
    /// IdLength minus 1 can be assigned.
    /// </summary>
    static readonly StringBuilder idBuilder = new StringBuilder(new String(' ', IdLength), IdLength);

    /// <summary>
    /// Generate a new id.
    /// </summary>
    /// <returns>The newly generated id.</returns>
    public static string Generate()
    {
        string id;
        // The id should not have been issued before.
        do
        {
            // With 62 characters and length 4 there are 62^4 = 14,776,336 possible ids, and the
            // loop retries until Add succeeds. Once every id is issued, it never ends.
            for (var i = 0; i < IdLength; i++) idBuilder[i] = SelectionChars[random.Next(SelectionChars.Length)];
            id = idBuilder.ToString();
        }
        while (!issuedIds.Add(id));
        return id;
    }

    /// <summary>
    /// Register an existing id that was not yet issued.
    /// </summary>
    /// <param name="id">The id not yet issued.</param>
    /// <exception cref="ArgumentNullException">Thrown when <paramref name="id"/> is <see langword="null"/>.</exception>
    public static void Register(string id)
    {
        if (id == null) throw new ArgumentNullException(nameof(id));
        // Only the length is checked. Characters outside SelectionChars are accepted, and
        // registering a duplicate is silently ignored.
        if (id.Length != IdLength) throw new Exception($"Id \"{id}\" has an invalid length. Expected {IdLength} but was {id.Length}.");
        issuedIds.Add(id);
    }
}
