/*
 * Stores a project's items in a SQLite database reached through IDatabase, implementing
 * IBeltaroFile by mapping each Get method to a select and each Add method to one parameterised
 * insert per item. Settings pass through a Cryptographer: adding them encrypts values and writes
 * secret parts to SecretSettingValue through a callback, and reading them decrypts with every
 * stored secret value. BackupOldAndCreateNew rebuilds the file. It requires no open transaction,
 * keeps the existing secret values in a field, closes the connection, renames the file to .bak,
 * and creates an empty schema stamped with the application version. AddSettings reads that field,
 * so it relies on BackupOldAndCreateNew having run first on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Lanmeno.Beltaro.Persistence.Database;
using Lanmeno.Beltaro.Persistence.Helpers;
using Lanmeno.Beltaro.Persistence.Model;
using Lanmeno.Beltaro.Persistence.Updater;
using Lanmeno.Beltaro.Installation;

namespace Lanmeno.Beltaro.Persistence
{
	// The previous major version's file rows, which share their names with the folder format's models.
	using Lanmeno.Beltaro.Persistence.Model.Beltaro5;

	public class SqlBeltaroFile : IBeltaroFile
	{
		/// <summary>
		/// Path of the database file on disk, used only to rename it to a backup; queries go
		/// through Database.
		/// </summary>
		private readonly string filePath;

		/// <summary>
		/// Stays null until LoadExistingSecretSettingValues runs. It then holds the secret rows
		/// read from the old file, so AddSettings can pass the ones for re-added settings to the
		/// Cryptographer.
		/// </summary>
		private SecretSettingValue[] existingSecretSettingValues = null;

		public SqlBeltaroFile(string filePath, IDatabase database)
		{
			this.filePath = filePath;
			Database = database;
		}

		internal IDatabase Database { get; }

		IEnumerable<Package> IBeltaroFile.Packages => Query<Package>("SELECT Id, Version FROM [Package]");

		IEnumerable<Project> IBeltaroFile.Projects => Query<Project>("select * from Project");

		IEnumerable<Setting> IBeltaroFile.Settings
		{
			get
			{
				// The Cryptographer is disposed when the getter returns. Select is lazy, so
				// the result is materialised here so Decrypt runs before disposal.
				using (var c = new Cryptographer(SecretSettingValues))
				{
					IEnumerable<Setting> projects = Query<Setting>("select * from Setting");
					return projects.Select(c.Decrypt).ToArray();
				}
			}
		}

		/// <summary>
		/// Each value comes from one Name/Value row; FirstOrDefault yields null when that row is
		/// absent, for example in a file written before AddMetadata ran.
		/// </summary>
		Metadata IBeltaroFile.Metadata =>
			new Metadata
			{
				BeltaroVersion = Query<string>($"SELECT Value FROM [Metadata] WHERE Name = 'BeltaroVersion'").FirstOrDefault(),
				BeltaroPluginVersion = Query<string>($"SELECT Value FROM [Metadata] WHERE Name = 'BeltaroPluginVersion'").FirstOrDefault()
			};

		public void Dispose()
		{
			Database?.Dispose();
		}

		public int GetVersion()
		{
			return Database.Query<int>("pragma user_version", null).Single();
		}

		public void SetVersion(int newVersion)
		{
			Database.Execute($"pragma user_version = {newVersion}", null);
		}

		public void StartTransaction()
		{
			Database.StartTransaction();
		}

		public void CommitTransaction()
		{
			Database.CommitTransaction();
		}

		public void BackupOldAndCreateNew()
		{
			// Rebuilding may only start with no open transaction; otherwise a plain Exception is
			// thrown before anything is touched.
			if (Database.IsTransactionOpen)
			{
				throw new Exception("Transaction still open");
			}

			// Secret values are read while the old file is still in place, before the connection
			// closes and the file is moved.
			LoadExistingSecretSettingValues();

			Database.CloseConnection();

			if (File.Exists(filePath))
			{
				var backupPath = filePath + ".bak";

				// File.Move throws when the destination exists, so an older .bak is deleted first;
				// only one backup is ever kept.
				if (File.Exists(backupPath))
				{
					File.Delete(backupPath);
				}

				File.Move(filePath, backupPath);
			}

			// Runs whether or not a file existed, so a missing file still gets a fresh schema.
			SetupNewDatabase();
		}

		object IBeltaroFile.GetItem(string id)
		{
			throw new NotImplementedException();
		}

		void IBeltaroFile.AddProject(params Project[] items)
		{
			string sql = "insert into [Project] (Id, Name) values (@Id, @Name)";

			Execute(sql, items);
		}

		IEnumerable<Service> IBeltaroFile.GetServices(string parentId)
		{
			// A null or empty parentId returns every row; otherwise rows are filtered by ParentId.
			// The parameter object is passed either way and is unused in the unfiltered case.
			var sql = "select * from Service";

			if (!string.IsNullOrEmpty(parentId))
			{
				sql = $"{sql} where ParentId = @ParentId";
			}

			return Query<Service>(sql, new { ParentId = parentId });
		}

		void IBeltaroFile.AddService(params Service[] items)
		{
			const string sql = "insert into [Service] (Id, Name, ParentId, ServiceData, ServiceType) values (@Id, @Name, @ParentId, @ServiceData, @ServiceType)";
			Execute(sql, items);
		}

		IEnumerable<ServiceEvent> IBeltaroFile.GetServiceEvents(string parentId)
		{
			var sql = "select * from ServiceEvent";

			if (!string.IsNullOrEmpty(parentId))
			{
				sql = $"{sql} where ParentId = @ParentId";
			}

			return Query<ServiceEvent>(sql, new { ParentId = parentId });
		}

		void IBeltaroFile.AddServiceEvent(params ServiceEvent[] items)
		{
			const string sql = "insert into [ServiceEvent] (Id, Name, ParentId, Key) values (@Id, @Name, @ParentId, @Key)";
			Execute(sql, items);
		}

		IEnumerable<CustomType> IBeltaroFile.GetCustomTypes(string parentId)
		{
			var sql = "select * from CustomType";

			if (!string.IsNullOrEmpty(parentId))
			{
				sql = $"{sql} where ParentId = @ParentId";
			}

			return Query<CustomType>(sql, new { ParentId = parentId });
		}

		void IBeltaroFile.AddCustomType(params CustomType[] items)
		{
			const string sql = "insert into [CustomType] (Id, Name, ParentId) values (@Id, @Name, @ParentId)";
			Execute(sql, items);

		}

		IEnumerable<CustomTypeProperty> IBeltaroFile.GetCustomTypeProperties(string customTypeId)
		{
			var sql = "select * from CustomTypeProperty";

			if (!string.IsNullOrEmpty(customTypeId))
			{
				sql = $"{sql} where CustomTypeId = @CustomTypeId";
			}

			return Query<CustomTypeProperty>(sql, new { CustomTypeId = customTypeId });
		}

		void IBeltaroFile.AddCustomTypeProperty(params CustomTypeProperty[] items)
		{
			// SQLite matches table names case-insensitively, so [CustomTypeproperty] reaches the
			// CustomTypeProperty table.
			const string sql = "insert into [CustomTypeproperty] (Id, Name, CustomTypeId, TypeReference, DefaultValue) values (@Id, @Name, @CustomTypeId, @TypeReference, @DefaultValue)";

			Execute(sql, items);
		}

		IEnumerable<Process> IBeltaroFile.GetProcesses(string parentId)
		{
			var sql = "select * from Process";

			if (!string.IsNullOrEmpty(parentId))
			{
				sql = $"{sql} where ParentId = @ParentId";
			}

			return Query<Process>(sql, new { ParentId = parentId });
		}

		void IBeltaroFile.AddProcess(params Process[] items)
		{
			const string sql = "insert into [Process] (Id, Name, ParentId, SingleInstance) values (@Id, @Name, @ParentId, @SingleInstance)";
			Execute(sql, items);
		}

		IEnumerable<Folder> IBeltaroFile.GetFolders(string parentId)
		{
			var sql = "select * from Folder";

			if (!string.IsNullOrEmpty(parentId))
			{
				sql = $"{sql} where ParentId = @ParentId";
			}

			return Query<Folder>(sql, new { ParentId = parentId });
		}

		void IBeltaroFile.AddFolder(params Folder[] items)
		{
			const string sql = "insert into [Folder] (Id, Name, ParentId) values (@Id, @Name, @ParentId)";
			Execute(sql, items);
		}

		IEnumerable<Function> IBeltaroFile.GetFunctions(string parentId)
		{
			var sql = "select * from Function";

			if (!string.IsNullOrEmpty(parentId))
			{
				sql = $"{sql} where ParentId = @ParentId";
			}

			return Query<Function>(sql, new { ParentId = parentId });
		}

		void IBeltaroFile.AddFunction(params Function[] items)
		{
			const string sql = "insert into [Function] (Id, Name, ParentId, FunctionData, Sequence, FunctionType) values (@Id, @Name, @ParentId, @FunctionData, @Sequence, @FunctionType)";
			Execute(sql, items);
		}

		IEnumerable<ExecutionPath> IBeltaroFile.GetExecutionPaths(string parentId)
		{
			var sql = "select * from ExecutionPath";

			if (!string.IsNullOrEmpty(parentId))
			{
				sql = $"{sql} where ParentId = @ParentId";
			}

			return Query<ExecutionPath>(sql, new { ParentId = parentId });
		}

		void IBeltaroFile.AddExecutionPath(params ExecutionPath[] items)
		{
			const string sql = "insert into [ExecutionPath] (Id, Name, ParentId, DefinitionId, Sequence) values (@Id, @Name, @ParentId, @DefinitionId, @Sequence)";
			Execute(sql, items);
		}

		/// <summary>
		/// Reads the whole table unfiltered; used both by the Settings getter and when loading
		/// values before a rebuild.
		/// </summary>
		private IEnumerable<SecretSettingValue> SecretSettingValues => Query<SecretSettingValue>("select * from SecretSettingValue");

		void IBeltaroFile.AddSettings(params Setting[] items)
		{
			// Setting ids in this batch, so only their earlier secret values go to the
			// Cryptographer. For example, if old rows exist for settings A and C and items hold A
			// and B, only A's rows pass.
			var settingIds = items.Select(item => item.Id).ToArray();

			// The callback writes secret rows the Cryptographer produces; Encrypt runs inside the
			// using block and ToArray forces it before disposal.
			using (var c = new Cryptographer(
				secrets => AddSecretSettingValue(secrets),
				existingSecretSettingValues.Where(ssv => settingIds.Contains(ssv.SettingId))))
			{
				const string sql = "insert into [Setting] (Id, Name, TypeReference, Value, Secret) values (@Id, @Name, @TypeReference, @Value, @Secret)";

				Execute(sql, items.Select(c.Encrypt).ToArray());
			}
		}

		private void AddSecretSettingValue(params SecretSettingValue[] items)
		{
			const string sql = "insert into [SecretSettingValue] (CheckSum, SettingId, Value) values (@CheckSum, @SettingId, @Value)";

			Execute(sql, items);
		}

		Package IBeltaroFile.GetPackageForPackageId(string packageId)
		{
			// Id is the primary key, so at most one row matches; null is returned when none does.
			return Query<Package>("select * from Package where Id = @Id", new { Id = packageId }).SingleOrDefault();
		}

		void IBeltaroFile.AddPackages(params Package[] items)
		{
			const string sql = "INSERT INTO [Package] (Id, Version) VALUES (@Id, @Version)";
			Execute(sql, items);
		}

		void IBeltaroFile.ClearPackages()
		{
			// Removes every package row but keeps the table, so AddPackages can refill it.
			Execute("DELETE FROM [Package]");
		}

		void IBeltaroFile.AddMetadata(IApplicationContext context)
		{
			if (context == null)
				throw new ArgumentNullException(nameof(context));

			var versionMetadata = new
			{
				Name = "BeltaroVersion",
				Value = context.Info.ApplicationVersion.ToString()
			};

			var pluginVersionMetadata = new
			{
				Name = "BeltaroPluginVersion",
				Value = context.Info.PluginVersion.ToString()
			};

			// Name is the primary key, so REPLACE overwrites an earlier row and repeated calls
			// keep exactly one row per name.
			Execute("REPLACE INTO [Metadata] (Name, Value) VALUES (@Name, @Value)", new object[]{ versionMetadata, pluginVersionMetadata });
		}

		string IBeltaroFile.GetPackageIdForComponentType(string componentType)
		{
			// ComponentType is the primary key, so SingleOrDefault sees zero or one row and
			// returns null for an unknown type.
			return Query<string>("SELECT PackageId FROM ComponentTypePackage WHERE ComponentType = @ComponentType", new { ComponentType = componentType }).SingleOrDefault();
		}

		void IBeltaroFile.AddComponentTypePackage(params ComponentTypePackage[] items)
		{
			const string sql = "insert into [ComponentTypePackage] (ComponentType, PackageId) values (@ComponentType, @PackageId)";

			Execute(sql, items);
		}

		private void SetupNewDatabase()
		{
			// Schema creation and the version stamp share one transaction; if any statement
			// throws, the commit below is never reached.
			Database.StartTransaction();

			Execute("CREATE TABLE Setting (Id VARCHAR(255) PRIMARY KEY, Name VARCHAR(255), TypeReference TEXT, Value TEXT, Secret BIT)");
			// This table has no primary key, so a setting may own several secret rows; SettingId
			// references Setting.Id.
			Execute("CREATE TABLE SecretSettingValue (SettingId VARCHAR(255), CheckSum INT, Value TEXT, FOREIGN KEY (SettingId) REFERENCES Setting(Id))");
			Execute("CREATE TABLE Project (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255))");
			Execute("CREATE TABLE Service (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255), ParentId VARCHAR(255), ServiceData TEXT, ServiceType VARCHAR(255))");
			Execute("CREATE TABLE ServiceEvent (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255), ParentId VARCHAR(255), Key VARCHAR(255))");
			Execute("CREATE TABLE CustomType (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255), ParentId VARCHAR(255))");
			Execute("CREATE TABLE CustomTypeProperty (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255), CustomTypeId VARCHAR(255), TypeReference TEXT, DefaultValue TEXT)");
			// AddProcess does not write ExposeAsWebService, so inserted processes get the default
			// 0.
			Execute("CREATE TABLE Process (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255), ParentId VARCHAR(255), SingleInstance BIT, ExposeAsWebService BIT NOT NULL DEFAULT 0)");
			Execute("CREATE TABLE Folder (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255), ParentId VARCHAR(255))");
			Execute("CREATE TABLE Function (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255), ParentId VARCHAR(255), Sequence INT, FunctionData TEXT, FunctionType VARCHAR(255))");
			Execute("CREATE TABLE ExecutionPath (Id VARCHAR(255) PRIMARY KEY NOT NULL, Name VARCHAR(255), ParentId VARCHAR(255), DefinitionId VARCHAR(255), Sequence INT)");
			Execute("CREATE TABLE Package (Id VARCHAR(255) PRIMARY KEY NOT NULL, Version VARCHAR(20) NOT NULL)");
			Execute("CREATE TABLE ComponentTypePackage (ComponentType VARCHAR(255) PRIMARY KEY NOT NULL, PackageId VARCHAR(255) NOT NULL)");
			Execute("CREATE TABLE Metadata (Name VARCHAR(255) PRIMARY KEY NOT NULL, Value VARCHAR(255) NOT NULL)");

			// Stamping the application version lets GetVersion report the schema this method just
			// built.
			SetVersion(VersionManager.Instance.ApplicationVersion);

			Database.CommitTransaction();
		}

		private void Execute(string sql)
		{
			Database.Execute(sql, null);
		}

		/// <summary>
		/// One statement per item with the item as its parameter object; an empty array executes
		/// nothing.
		/// </summary>
		private void Execute(string sql, object[] items)
		{
			foreach (var item in items)
			{
				Database.Execute(sql, item);
			}
		}

		private IEnumerable<T> Query<T>(string sql)
		{
			return Database.Query<T>(sql, null);
		}

		private IEnumerable<T> Query<T>(string sql, object parameters)
		{
			return Database.Query<T>(sql, parameters);
		}

		private void LoadExistingSecretSettingValues()
		{
			try
			{
				// A file without the table yields an empty array, so AddSettings finds no earlier
				// values instead of null.
				existingSecretSettingValues = TableExists("SecretSettingValue") ? SecretSettingValues.ToArray() : Enumerable.Empty<SecretSettingValue>().ToArray();
			}
			catch
			{
				// Any failure while reading also falls back to an empty array, so the rebuild
				// continues without earlier secret values.
				existingSecretSettingValues = Enumerable.Empty<SecretSettingValue>().ToArray();
			}
		}

		private bool TableExists(string tableName)
		{
			// The name is interpolated into the query; it is called here only with a fixed table
			// name. Any matching sqlite_master row means the table exists.
			return Query<string>($"SELECT name FROM sqlite_master WHERE type='table' AND name='{tableName}'").Any();
		}
	}
}
