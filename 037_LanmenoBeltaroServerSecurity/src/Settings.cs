using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Reflection;
using System.Security.Cryptography;

namespace Lanmeno.Beltaro.Server.Security
{
	/// <summary>
	/// This class represents the server configuration. All config info is held in a serialized, encrypted form.
	/// </summary>
	[Serializable]
	public class Settings: ISerializable
	{
		#region CONSTANTS

		public const string settingsFileName = "ServerSettings.xml";

		#endregion

		#region FIELDS

		private static readonly object lockObject = new object();
		/// <summary>
		/// Changing these bytes makes every existing settings file unreadable, since they must
		/// match on both protect and unprotect.
		/// </summary>
		private static readonly byte[] entropy = Encoding.UTF8.GetBytes("ENTROPY_PLACEHOLDER");

		#endregion

		#region PROPERTIES

		public UserCollection Users { get; private set; }

		#endregion

		#region CONSTRUCTORS & FINALIZER
		
		/// <summary>
		/// Private constructor used internally by load/create methods
		/// </summary>
		private Settings()
		{
			// Instantiate user list
			Users = new UserCollection();
		}

		/// <summary>
		/// Custom serialization constructor
		/// </summary>
		private Settings(SerializationInfo info, StreamingContext context)
		{
			Users = (UserCollection)info.GetValue("users", typeof(UserCollection));
		}

		#endregion

		#region CUSTOM SERIALIZATION

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("users", Users);
		}

		#endregion

		#region METHODS

		/// <summary>
		/// Saves the current configuration settings to the specified directory
		/// </summary>
		public void Save(string settingsDirectory)
		{
			lock (lockObject)
			{
				// FileMode.Create truncates any existing file before the new data is written.
				using (var settingsFileStream = new FileStream(ConstructSettingsFileLocation(settingsDirectory), FileMode.Create, FileAccess.Write))
				{
					// Serialization and encryption run after the file is opened, so a failure here
					// leaves an empty settings file behind.
					byte[] settingsData = ConvertFromSettings(this);
					settingsFileStream.Write(settingsData, 0, settingsData.Length);
				}
			}
		}
		
		/// <summary>
		/// Creates a new Server settings file with default configuration. Will not overwrite an existing settings file unless requested.
		/// </summary>
		public static void CreateSettingsFile(string settingsDirectory, bool overwrite, string adminUsername = null, string adminPassword = null)
		{
			// Without overwrite an existing file is left untouched and the admin arguments are
			// ignored.
			if (File.Exists(ConstructSettingsFileLocation(settingsDirectory)) && !overwrite)
			{
				return;
			}

			// A null or empty name or password falls back to the defaults, so the new settings
			// always hold one administrator.
			adminUsername = string.IsNullOrEmpty(adminUsername) ? "admin" : adminUsername;
			adminPassword = string.IsNullOrEmpty(adminPassword) ? "changethis" : adminPassword;

			var settings = new Settings();
			settings.Users.Add(adminUsername, adminPassword).Role = UserRole.Administrator;

			settings.Save(settingsDirectory);
		}

		/// <summary>
		/// Indicates whether a directory contains a settings file
		/// </summary>
		public static bool ContainsSettingsFile(string directory)
		{
			return File.Exists(Path.Combine(directory, settingsFileName));
		}

		/// <summary>
		/// Loads a Server settings file from a specified directory
		/// </summary>
		public static Settings Load(string settingsDirectory)
		{
			if (!ContainsSettingsFile(settingsDirectory))
				throw new Exception(string.Format("[{0}] does not contain a valid settings file.", settingsDirectory));

			lock (lockObject)
			{
				using (var settingsFileStream = new FileStream(ConstructSettingsFileLocation(settingsDirectory), FileMode.Open, FileAccess.Read))
				{
					return ConvertToSettings(settingsFileStream);
				}
			}
		}

		#region HELPER METHODS

		// Converts settings to raw binary data
		private static byte[] ConvertFromSettings(Settings settings)
		{
			using (var stream = new MemoryStream())
			{
				var formatter = new BinaryFormatter();
				formatter.Serialize(stream, settings);

				//encrypt the settings
				byte[] encrypted = ProtectedData.Protect(stream.ToArray(), entropy, DataProtectionScope.LocalMachine);

				return encrypted;
			}
		}

		// Converts binary data into a settings object
		private static Settings ConvertToSettings(Stream stream)
		{
			byte[] encrypted = new byte[stream.Length];
			// The whole file is read in one call; Convert.ToInt32 throws for a file longer than
			// int.MaxValue bytes.
			stream.Read(encrypted, 0, Convert.ToInt32(stream.Length));

			// Decryption only succeeds on a machine that can unprotect the data under the same
			// entropy, so a file copied from another machine fails here.
			byte[] raw = ProtectedData.Unprotect(encrypted, entropy, DataProtectionScope.LocalMachine);
			using (var deserializeStream = new MemoryStream(raw))
			{
				var formatter = new BinaryFormatter();
				formatter.Binder = new SettingsBinder();
				// A stream whose root object is not Settings yields null rather than an exception.
				var settings = formatter.Deserialize(deserializeStream) as Settings;

				return settings;
			}
		}

		// Determines the file location of the settings file
		private static string ConstructSettingsFileLocation(string settingsDirectory)
		{
			// Null is treated as an empty path so Directory.Exists reports it as missing and the
			// directory error is raised.
			settingsDirectory = settingsDirectory ?? string.Empty;

			if (!Directory.Exists(settingsDirectory))
			{
				throw new DirectoryNotFoundException(string.Format("Directory [{0}] does not exist.", settingsDirectory));
			}

			return Path.Combine(settingsDirectory, settingsFileName);
		}

		// Restricts deserialization to the types that make up the settings
		private sealed class SettingsBinder : SerializationBinder
		{
			private static readonly HashSet<Type> allowedTypes = new HashSet<Type>
			{
				typeof(System.Collections.ArrayList),
				typeof(List<string>),
				typeof(string),
				typeof(string[]),
				typeof(object[])
			};

			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(string.Format("{0}, {1}", typeName, assemblyName), false);
				// Only types from this assembly or the listed collection and string types may be
				// bound; any other type named in the stream throws before it is created.
				if (type == null || !(type.Assembly == typeof(Settings).Assembly || allowedTypes.Contains(type)))
				{
					throw new SerializationException(string.Format("Type [{0}] is not allowed in a settings file.", typeName));
				}

				return type;
			}
		}
		
		#endregion

		#endregion
	}

	public enum UserRole
	{
		Administrator = 1,
		WebUser = 2
	}

	[Serializable]
	public class User: ISerializable
	{
		#region CONSTANTS

		private const string QUALIFIEDPATH_DELIM = "→";
		private const string PBKDF2_PREFIX = "pbkdf2$";
		private const int PBKDF2_ITERATIONS = 210000;

		#endregion

		#region FIELDS

		private string password = string.Empty;

		#endregion

		#region PROPERTIES

		public string UserName { get; set; }

		public UserRole Role { get; set; }

		public List<string> AllowedProcessPaths { get; set; }

		public bool Administrator
		{
			get { return Role == UserRole.Administrator; }
		}

		#endregion

		#region CONSTRUCTORS & FINALIZER

		internal User(string name, string password)
		{
			this.UserName = name;
			this.password = EncryptPassword(password);
			AllowedProcessPaths = new List<string>();
		}

		private User(SerializationInfo info, StreamingContext context)
		{
			UserName = info.GetString("name");
			Role = (UserRole)info.GetValue("role", typeof(UserRole));
			// The stored value is already the hash and must not pass through EncryptPassword
			// again.
			password = info.GetString("password");
			AllowedProcessPaths = (List<string>)info.GetValue("allowedProcs", typeof(List<string>));
		}

		#endregion

		#region METHODS

		public bool HasAccessToProcessPath(string path)
		{
			// Administrators reach every path whatever AllowedProcessPaths holds.
			return Role == UserRole.Administrator ||
				AllowedProcessPaths.Any(p => QualifiedPathsMatch(path, p));
		}

		public void ResetPassword(string newPassword)
		{
			password = EncryptPassword(newPassword);
		}

		internal bool IsPassword(string plainTextPassword)
		{
			// A salted hash is checked with the salt stored in it; any other stored value is the
			// unsalted SHA-512 hex hash of an older settings file.
			if (password.StartsWith(PBKDF2_PREFIX))
			{
				return EncryptPassword(plainTextPassword, Convert.FromHexString(password.Split('$')[1])) == password;
			}

			return ByteArrayToHexString(SHA512.HashData(Encoding.UTF8.GetBytes(plainTextPassword))) == password;
		}

		private string EncryptPassword(string password, byte[] salt = null)
		{
			// The hash is PBKDF2 (SHA-512) of the UTF-8 bytes under a random 16-byte salt, stored
			// as "pbkdf2$<salt hex>$<hash hex>", so the same password gives a different string each time.
			salt = salt ?? RandomNumberGenerator.GetBytes(16);
			var encryptedBytes = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(password), salt, PBKDF2_ITERATIONS, HashAlgorithmName.SHA512, 64);

			return PBKDF2_PREFIX + ByteArrayToHexString(salt) + "$" + ByteArrayToHexString(encryptedBytes);
		}

		#endregion

		#region CUSTOM SERIALIZATION
		
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("name", UserName);
			info.AddValue("password", password);
			info.AddValue("role", Role);
			info.AddValue("allowedProcs", AllowedProcessPaths);
		}
		
		#endregion

		#region HELPER METHODS

		private bool QualifiedPathsMatch(string path1, string path2)
		{
			// Paths match when one is a prefix of the other and the next character of the longer
			// one is the delimiter, so "A→B" grants "A", "A→B" and "A→B→C", but not "A→Bx".
			if (!path1.StartsWith(path2) && !path2.StartsWith(path1))
			{
				return false;
			}

			if (path1 == path2)
			{
				return true;
			}

			if (path1.Length > path2.Length && path1.Substring(path2.Length, 1) == QUALIFIEDPATH_DELIM)
			{
				return true;
			}

			if (path1.Length < path2.Length && path2.Substring(path1.Length, 1) == QUALIFIEDPATH_DELIM)
			{
				return true;
			}

			return false;
		}

		private static string ByteArrayToHexString(byte[] byteArray)
		{
			StringBuilder hex = new StringBuilder(byteArray.Length * 2);
			// Each byte becomes two lowercase hex digits, e.g. 10 becomes "0a".
			foreach (byte b in byteArray) hex.AppendFormat("{0:x2}", b);
			return hex.ToString();
		}

		#endregion
	}

	[Serializable]
	public class UserCollection: System.Collections.CollectionBase, ISerializable, IDeserializationCallback
	{
		#region FIELDS

		private System.Collections.ArrayList deserializedList;

		#endregion

		#region CONSTRUCTORS & FINALIZER

		public UserCollection()
		{
		}

		/// <summary>
		/// Custom serialization constructor (CollectionBase is not serializable on .NET Core)
		/// </summary>
		private UserCollection(SerializationInfo info, StreamingContext context)
		{
			deserializedList = (System.Collections.ArrayList)info.GetValue("CollectionBase+list", typeof(System.Collections.ArrayList));
		}

		#endregion

		#region CUSTOM SERIALIZATION

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("CollectionBase+list", InnerList);
		}

		// The users in the list are only complete once the whole graph is read
		public void OnDeserialization(object sender)
		{
			InnerList.AddRange(deserializedList);
			deserializedList = null;
		}

		#endregion

		#region METHODS

		public User Add(string name, string password)
		{
			if (string.IsNullOrEmpty(name))
			{
				throw new Exception("Name cannot be null or empty.");
			}

			if (string.IsNullOrEmpty(password))
			{
				throw new Exception("Password cannot be null or empty.");
			}

			// Names are unique ignoring case, matching the lookup in the string indexer.
			if (this[name] != null)
			{
				throw new Exception(string.Format("User [{0}] already exists.", name));
			}

			User user = new User(name, password);
			List.Add(user);

			return user;
		}

		public void Remove(User user)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			List.Remove(user);
		}

		#endregion

		#region INDEXERS

		public User this[int index]
		{
			get { return ((User)List[index]); }
		}

		public User this[string name]
		{
			// Returns null when no user has the name; SingleOrDefault throws if more than one
			// matches.
			get { return this.Cast<User>().SingleOrDefault(u => u.UserName.Equals(name, StringComparison.InvariantCultureIgnoreCase)); }
		}

		public User this[string name, string password]
		{
			// Returns null both for an unknown name and for a wrong password.
			get { return this.Cast<User>().SingleOrDefault(u => u.UserName.Equals(name, StringComparison.InvariantCultureIgnoreCase) && u.IsPassword(password)); }
		}
		#endregion
	}
}
