/*
 * Keeps named secrets in one file as a JSON list of Secret objects, encrypted with ProtectedData
 * for the current user, so only that user account can read them back. Load and Save each read and
 * decrypt the whole file under one lock. Save then changes or adds one entry and encrypts and
 * writes the whole list back.
 */
using System.Text.Json;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Persistence;
using System.Security.Cryptography;
using System.Text;
using System.Linq;

namespace Lanmeno.Beltaro.TestRunner.Api.SolutionHost.Persistence;

internal class Secret
{
	public string Name { get; set; }
	public string Value { get; set; }
}

internal class SecretPersistence : ISecretLoader, ISecretSaver
{
	public SecretPersistence(IApplicationContext context, string? secretsFilePath)
    {
        // A path that is given but does not yet exist is ignored, so secrets then go to the
        // default file in the user data folder.
        var hasValidPath = !string.IsNullOrWhiteSpace(secretsFilePath) && File.Exists(secretsFilePath);

		this.secretsFilePath = hasValidPath ? secretsFilePath! :
			Path.Combine(context.Data.UserDataPath, "IxnoTo.SolutionSecrets.config");
    }

    /// <summary>
    /// Static, so every instance shares it, even instances that point at different files.
    /// </summary>
    private static object lockObject = new();
	private string secretsFilePath;

	#region ISecretLoader Implementation

	public string Load(string name)
	{
		lock (lockObject)
		{
			var secrets = LoadSecrets();

			// Names are matched case-sensitively; with duplicate names the first entry wins, both
			// here and in Save.
			var secret = secrets.FirstOrDefault(secret => secret.Name.Equals(name));

			return secret?.Value ?? string.Empty;
		}
	}

	#endregion

	#region ISecretSaver Implementation

	public void Save(string name, string value)
	{
		lock (lockObject)
		{
			var secrets = LoadSecrets();

			var existing = secrets.FirstOrDefault(secret => secret.Name.Equals(name));

			if (existing != null)
			{
				existing.Value = value;
			}
			else
			{
				var newSecret = new Secret()
				{
					Name = name,
					Value = value
				};
				secrets.Add(newSecret);
			}

			SaveSecrets(secrets);
		}
	}

	#endregion

	#region Private Methods
	private List<Secret> LoadSecrets()
	{
		// A missing file reads as an empty list, so the first Save creates it.
		var fileExists = File.Exists(secretsFilePath);

		if (!fileExists)
		{
			return [];
		}

		try
		{
			var bytes = File.ReadAllBytes(secretsFilePath);

			// Fails for data encrypted by another user or not encrypted at all; the catch below
			// then treats the file as empty.
			var decryptedBytes = ProtectedData.Unprotect(bytes, null, DataProtectionScope.CurrentUser);

			var json = Encoding.UTF8.GetString(decryptedBytes);

			return JsonSerializer.Deserialize<List<Secret>>(json);
		}
		catch (Exception ex) when (ex is not IOException and not UnauthorizedAccessException)
		{
			// Any decrypt or parse failure counts as empty, so a following Save overwrites
			// the unreadable file.
			return [];
		}
	}

	private void SaveSecrets(List<Secret> secrets)
	{
		var json = JsonSerializer.Serialize(secrets);

		var bytes = Encoding.UTF8.GetBytes(json);

		var encryptedBytes = ProtectedData.Protect(bytes, null, DataProtectionScope.CurrentUser);

		File.WriteAllBytes(secretsFilePath, encryptedBytes);

	}
	#endregion
}
