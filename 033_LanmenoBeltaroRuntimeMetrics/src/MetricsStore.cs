/*
 * Owns one SQLite metrics database file. It creates the schema on first use, writes batches of
 * flushed executions with their errors and input parameters, and trims the oldest executions once
 * the file passes the configured size. Create is the entry point: it makes the folder and opens
 * the file under the configured name. Writes and trims each run in one transaction, rolling back
 * on failure and rethrowing the original exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanmeno.Beltaro.Runtime.Metrics.Database;

namespace Lanmeno.Beltaro.Runtime.Metrics
{
	public sealed class MetricsStore : IDisposable
	{
		readonly MetricsDatabase database;
		readonly string filePath;

		MetricsStore(string filePath)
		{
			this.filePath = filePath;
			database = new MetricsDatabase(filePath);
			SetUpDatabase(filePath);
		}

		/// <summary>
		/// Counts the rows in the Execution table with a count query, since the SQLite build the
		/// project ships has no dbstat virtual table.
		/// </summary>
		public long DatabaseExecutionCount => (long)((IDictionary<string, object>)database.Query<dynamic>("select count(*) as totalExecutionEntries from Execution;").ToList()[0])["totalExecutionEntries"];

		/// <summary>
		/// Measures only the main file on disk; with WAL journaling, recent writes can sit in a
		/// separate file until they are checkpointed.
		/// </summary>
		private long DatabaseCurrentSize => new FileInfo(filePath).Length;

		public void Dispose()
		{
			database.Dispose();
		}

		public void AddBulk(List<Execution> executions)
		{
			// An empty batch opens no transaction.
			if (!executions.Any())
			{
				return;
			}
			database.StartTransaction();
			try
			{
				foreach (var execution in executions)
				{
					InsertExecution(execution);
				}
			}
			catch
			{
				// Rollback failures are swallowed so that the rethrow carries the insert's
				// exception.
				try
				{
					database.RollbackTransaction();
				}
				catch { }
				throw;
			}
			database.CommitTransaction();
		}

		public void ReduceDatabaseSize()
		{
			var firstExecutionOld = database.Query<DateTime>("SELECT StartDateTime FROM Execution ORDER BY StartDateTime LIMIT 1").ToArray();
			if (!firstExecutionOld.Any())
			{
				return;
			}

			// Megabytes are decimal here: the default of 100 gives 100,000,000 bytes.
			long maxDataBaseSize = (long)Configuration.MetricsMaxDBSizeMB * 1000000;
			var firstDateTime = firstExecutionOld.First().Date;
			var databaseLifespanDays = (DateTime.Today - firstDateTime).TotalDays;
			// The average growth per day since the first stored day, none while that day is today.
			// The target size is one day's growth below the maximum, to leave room before the next
			// daily run.
			var databaseSizeReductionPerDay = databaseLifespanDays > 0 ? DatabaseCurrentSize / databaseLifespanDays : 0;
			var desiredDatabaseSize = Math.Max(maxDataBaseSize - databaseSizeReductionPerDay, 0);
			// Nothing is deleted until the file exceeds the maximum.
			if (DatabaseCurrentSize <= maxDataBaseSize)
			{
				return;
			}
			
			// Example: a maximum of 100,000,000 bytes, a file of 110,000,000 bytes and a first
			// stored day ten days ago give 11,000,000 bytes per day. The desired size is then
			// 89,000,000 and the proportion about 0.19, so 190 of 1,000 rows are deleted.
			var proportion = 1 - (desiredDatabaseSize / DatabaseCurrentSize);
			var deleteExecutionCount = (long)(DatabaseExecutionCount * proportion);
			if (deleteExecutionCount > DatabaseExecutionCount)
			{
				deleteExecutionCount = DatabaseExecutionCount;
			}
			if (deleteExecutionCount <= 0) return;

			database.StartTransaction();
			try
			{
				// Takes the oldest rows by calendar day; rows within the same day are taken in no
				// set order.
				database.Execute($"DELETE FROM Execution WHERE ExecutionId IN (SELECT ExecutionId from Execution ORDER BY date(StartDateTime) limit {deleteExecutionCount})");
				// Error rows can be shared between executions, so they and input parameters are
				// removed only once no remaining execution references them.
				database.Execute("DELETE FROM Error WHERE Error.ErrorId NOT IN(SELECT DISTINCT ErrorId FROM Execution)");
				database.Execute("DELETE FROM InputParameter WHERE InputParameter.ExecutionId NOT IN(SELECT DISTINCT ExecutionId from Execution)");
			}
			catch
			{
				try
				{
					database.RollbackTransaction();
				}
				catch { }
				throw;
			}
			database.CommitTransaction();
			// VACUUM runs after the commit because SQLite refuses it inside a transaction. It
			// rewrites the file so the deleted rows actually free disk space.
			database.Execute("VACUUM");
		}

		public static MetricsStore Create(string metricsFolderPath)
		{
			if (!Directory.Exists(metricsFolderPath))
			{
				Directory.CreateDirectory(metricsFolderPath);
			}
			var metricsDatabaseFilePath = Path.Combine(metricsFolderPath, Configuration.MetricsDBFileName);
			return new MetricsStore(metricsDatabaseFilePath);
		}

		void SetVersion(int newVersion)
		{
			database.Execute($"pragma user_version = {newVersion}");
		}

		void SetUpDatabase(string dbFilePath)
		{
			// The schema is built only for a blank database, with user_version set to 0 in the
			// same transaction; an existing file is used as it is.
			if (database.IsDatabaseBlank)
			{
				try
				{
					database.StartTransaction();
					database.Execute(@"create table Error 
						(
							ErrorId VARCHAR PRIMARY KEY not null, 
							ExceptionClass VARCHAR not null, 
							Message VARCHAR not null, 
							StackTrace VARCHAR not null
						)");
					database.Execute("create index ErrorStackTrace on Error(StackTrace)");
					database.Execute(@"create table InputParameter 
						(
							InputParameterId VARCHAR PRIMARY KEY not null, 
							ExecutionId VARCHAR not null, 
							Name VARCHAR not null, 
							Value VARCHAR not null
						)");
					database.Execute("create index InputParameterExecutionId on InputParameter(ExecutionId)");
					database.Execute(@"create table Execution 
						(
							ExecutionId VARCHAR PRIMARY KEY not null, 
							ParentExecutionId VARCHAR, 
							ServiceId VARCHAR, ProcessId VARCHAR not null, 
							StartDateTime DATETIME not null, 
							Success BOOL not null, 
							ErrorId VARCHAR, 
							ErrorChildExecutionId VARCHAR, 
							MinimumDuration INTEGER not null, 
							MaximumDuration INTEGER not null, 
							AverageDuration INTEGER not null, 
							Count INTEGER not null
						)");
					database.Execute("create index ExecutionStartDateTimeProcessIdSolutionIdServiceIdErrorId on Execution(StartDateTime, ProcessId, ServiceId, ErrorId)");
					SetVersion(0);
					database.CommitTransaction();
					// Journal mode is switched after the commit because SQLite cannot change it
					// inside a transaction. WAL lets readers continue while the writer appends.
					database.Execute("pragma journal_mode = 'WAL';");
				}
				catch
				{
					// Removing the partial file means the next open starts from no file instead of
					// a half-built schema.
					if (File.Exists(dbFilePath))
					{
						File.Delete(dbFilePath);
					}
					throw;
				}
			}
		}

		void InsertExecution(Execution execution)
		{
			// Errors are shared by stack trace: an existing row's id is reused, otherwise the new
			// Error is inserted with its fresh GUID.
			if (execution.Error != null)
			{
				var error = new Error(execution.Error);
				var existingErrors = database.Query<Error>("select ErrorId from Error where StackTrace = @StackTrace", error).ToArray();
				if (existingErrors.Length > 0)
				{
					execution.ErrorId = existingErrors.First().ErrorId;
				}
				else
				{
					database.Execute("insert into [Error] (ErrorId, ExceptionClass, Message, StackTrace) values (@ErrorId, @ExceptionClass, @Message, @StackTrace)", error);
					execution.ErrorId = error.ErrorId;
				}
			}
			// Success comes from the computed property, so a row counts as successful exactly when
			// no exception was recorded.
			database.Execute(@"insert into [Execution] 
            (ExecutionId, ParentExecutionId, ServiceId, ProcessId, Success, ErrorId, ErrorChildExecutionId, StartDateTime, MinimumDuration, MaximumDuration, AverageDuration, Count)
            values (@ExecutionId, @ParentExecutionId, @ServiceId, @ProcessId, @Success, @ErrorId, @ErrorChildExecutionId, @StartDateTime, @MinimumDuration, @MaximumDuration, @AverageDuration, @Count)",
				execution);
			if (execution.InputParameters != null)
			{
				foreach (var inputParameter in execution.InputParameters)
				{
					database.Execute("insert into [InputParameter] (InputParameterId, ExecutionId, Name, Value) values (@InputParameterId, @ExecutionId, @Name, @Value)", inputParameter);
				}
			}
		}
	}
}
