/*
 * Stores server users and settings in a temporary folder and reads them back. It checks
 * persistence, login by name and password, and that stored passwords are salted. It also checks
 * that a file whose users carry unsalted SHA-512 hashes still logs in and accepts a new password.
 * CreateWithWebUser writes the file, adds a second user, saves and reloads, so each assertion
 * reads data that came back from disk.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Lanmeno.Beltaro.Server.Security;
using Xunit;

namespace Lanmeno.Beltaro.Server.Tests;

/// <summary>
/// The server's users and settings store, written to and read back from a temporary folder.
/// </summary>
public class ServerSettingsTests : IDisposable
{
    private readonly string settingsPath = Directory.CreateTempSubdirectory("beltaro-server-").FullName;

    public void Dispose() => Directory.Delete(settingsPath, true);

    private Settings CreateWithWebUser()
    {
        // Creates the file with an administrator named "boss" whose password is "secret".
        Settings.CreateSettingsFile(settingsPath, false, "boss", "secret");
        var settings = Settings.Load(settingsPath);
        // Users.Add returns the new user, so its role can be set straight away.
        settings.Users.Add("web", "webpass").Role = UserRole.WebUser;
        settings.Save(settingsPath);
        return Settings.Load(settingsPath);
    }

    [Fact]
    public void AddedUsersArePersistedAndReadBack()
    {
        var settings = CreateWithWebUser();

        Assert.Equal(new[] { "boss", "web" }, settings.Users.Cast<User>().Select(u => u.UserName));
        Assert.True(settings.Users["boss"].Administrator);
        // Lookup by name ignores case, so "WEB" finds "web".
        Assert.Equal(UserRole.WebUser, settings.Users["WEB"].Role);
    }

    [Fact]
    public void LoginMatchesTheStoredPassword()
    {
        var settings = CreateWithWebUser();

        // The name-and-password indexer returns the stored user when the password matches, and the
        // name's case is again ignored.
        Assert.Same(settings.Users["web"], settings.Users["Web", "webpass"]);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        var settings = CreateWithWebUser();

        Assert.Null(settings.Users["web", "secret"]);
        // Passwords are compared exactly: "Secret" does not match "secret", and null means no
        // match.
        Assert.Null(settings.Users["boss", "Secret"]);
    }

    /// <summary>
    /// Unprotect succeeds only if this entropy and the scope below equal those Settings uses to
    /// protect the file.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");

    /// <summary>
    /// Gives the lowercase hex of SHA-512 over the UTF-8 bytes, the form stored when no salt is
    /// used.
    /// </summary>
    private static string UnsaltedHash(string password) => Convert.ToHexStringLower(SHA512.HashData(Encoding.UTF8.GetBytes(password)));

    [Fact]
    public void PasswordsAreStoredSalted()
    {
        CreateWithWebUser();
        var stored = Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(Path.Combine(settingsPath, Settings.settingsFileName)), Entropy, DataProtectionScope.LocalMachine));

        // The decrypted file contains neither password's unsalted hash, so a salt changes what is
        // stored.
        Assert.DoesNotContain(UnsaltedHash("secret"), stored);
        Assert.DoesNotContain(UnsaltedHash("webpass"), stored);
    }

    [Fact]
    public void AnOlderFileWithUnsaltedHashesStillLogsIn()
    {
        // Created without user details, the file gets an "admin" user whose password the test
        // expects to be "changethis".
        Settings.CreateSettingsFile(settingsPath, false);
        // The surrogate serializes each User with an unsalted hash in place of its own stored
        // password.
        var formatter = new BinaryFormatter { SurrogateSelector = new SurrogateSelector() };
        ((SurrogateSelector)formatter.SurrogateSelector).AddSurrogate(typeof(User), new StreamingContext(StreamingContextStates.All), new UnsaltedUser());
        using (var stream = new MemoryStream())
        {
            formatter.Serialize(stream, Settings.Load(settingsPath));
            // The file is rewritten in the same protected form that Settings.Load reads.
            File.WriteAllBytes(Path.Combine(settingsPath, Settings.settingsFileName), ProtectedData.Protect(stream.ToArray(), Entropy, DataProtectionScope.LocalMachine));
        }

        var settings = Settings.Load(settingsPath);
        Assert.NotNull(settings.Users["admin", "changethis"]);
        Assert.Null(settings.Users["admin", "changethat"]);

        // Resetting and saving writes the new password, which must match after reloading.
        settings.Users["admin"].ResetPassword("changethat");
        settings.Save(settingsPath);
        Assert.NotNull(Settings.Load(settingsPath).Users["admin", "changethat"]);
    }

    /// <summary>
    /// Writes a user as older versions did: the password as an unsalted SHA-512 hex hash (of the default "changethis").
    /// </summary>
    private sealed class UnsaltedUser : ISerializationSurrogate
    {
        /// <summary>
        /// The value names written here are the ones Settings must read back for the surrogate's
        /// file to load.
        /// </summary>
        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            var user = (User)obj;
            info.AddValue("name", user.UserName);
            info.AddValue("password", UnsaltedHash("changethis"));
            info.AddValue("role", user.Role);
            info.AddValue("allowedProcs", user.AllowedProcessPaths);
        }

        /// <summary>
        /// Only writing goes through the surrogate; reading is done by Settings.Load, so this side
        /// throws.
        /// </summary>
        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) => throw new NotSupportedException();
    }
}
