/*
 * Persists metric executions in a SQLite file and runs report queries against it. The constructor
 * opens the database and, only when it is blank, creates the Error, InputParameter and Execution
 * tables and their indexes in one transaction. Add writes one execution, its deduplicated error
 * and its input parameters as a single unit. RunReport runs a report runner's queries inside a
 * transaction. Disposing the store disposes the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Transactions;

using Lanmeno.Beltaro.Persistence.Database;
using Lanmeno.Beltaro.Server.API.Metrics.Reports;
using Lanmeno.Beltaro.Common.SDK.Metrics;


namespace Lanmeno.Beltaro.Server.API.Metrics {
	public class MetricsStore : IDisposable {
		private IDatabase database;

		internal MetricsStore(string filePath) {
			
			this.database = new SQLiteDatabase(filePath);

			SetUpDatabase(filePath);
		}

		private void SetUpDatabase(string filePath) {
			// A non-blank file is opened as it is; no tables are created or checked here.
			if (database.IsDatabaseBlank) {
				try {
					database.StartTransaction();

					database.Execute("create table Error (ErrorId VARCHAR PRIMARY KEY not null, ExceptionClass VARCHAR not null, Message VARCHAR not null, StackTrace VARCHAR not null)");
					// This index serves the stack-trace lookup that Add uses to reuse Error rows.
					database.Execute("create index ErrorStackTrace on Error(StackTrace)");

					database.Execute("create table InputParameter (InputParameterId VARCHAR PRIMARY KEY not null, ExecutionId VARCHAR not null, Name VARCHAR not null, Value VARCHAR not null)");
					database.Execute("create index InputParameterExecutionId on InputParameter(ExecutionId)");

					database.Execute("create table Execution (ExecutionId VARCHAR PRIMARY KEY not null, ParentExecutionId VARCHAR, SolutionId VARCHAR not null, ServiceId VARCHAR, ProcessId VARCHAR not null, StartDateTime DATETIME not null, Success BOOL not null, ErrorId VARCHAR, ErrorChildExecutionId VARCHAR, MinimumDuration INTEGER not null, MaximumDuration INTEGER not null, AverageDuration INTEGER not null, Count INTEGER not null)");
					database.Execute("create index ExecutionProcessId on Execution(ProcessId)");
					database.Execute("create index ExecutionServiceId on Execution(ServiceId)");
					database.Execute("create index ExecutionStartDateTime on Execution(StartDateTime)");

					database.CommitTransaction();
				} catch {
					// Deletes the partly built file so a half-created schema is not kept, then
					// rethrows the original exception.
					if (File.Exists(filePath)) File.Delete(filePath);
					throw;
				}
			}
		}

		public void Dispose() {
			database.Dispose();
		}

		public void Add(Execution execution) {

			database.StartTransaction();

			try {
				if (execution.Error != null) {
					Error error = new Error(execution.Error);
					// Errors are deduplicated by StackTrace alone, so an error with a stored stack
					// trace reuses that ErrorId, and the stored class and message are those of the
					// first one seen.
					var errors = database.Query<Error>("select ErrorId from Error where StackTrace = @StackTrace", error);
					if (errors.Any()) {
						execution.ErrorId = errors.First().ErrorId;
					} else {
						database.Execute("insert into [Error] (ErrorId, ExceptionClass, Message, StackTrace) values (@ErrorId, @ExceptionClass, @Message, @StackTrace)", error);
						// The ErrorId is set on the execution before its insert so that the
						// Execution row references the Error row.
						execution.ErrorId = error.ErrorId;
					}
				}

				database.Execute(@"insert into [Execution] 
					(ExecutionId, ParentExecutionId, SolutionId, ServiceId, ProcessId, Success, ErrorId, ErrorChildExecutionId, StartDateTime, MinimumDuration, MaximumDuration, AverageDuration, Count)
					values (@ExecutionId, @ParentExecutionId, @SolutionId, @ServiceId, @ProcessId, @Success, @ErrorId, @ErrorChildExecutionId, @StartDateTime, @MinimumDuration, @MaximumDuration, @AverageDuration, @Count)",
					execution);

				// Each input parameter becomes its own row, bound from its own InputParameterId
				// and ExecutionId.
				if (execution.InputParameters != null) {
					foreach (var inputParameter in execution.InputParameters) {
						database.Execute("insert into [InputParameter] (InputParameterId, ExecutionId, Name, Value) values (@InputParameterId, @ExecutionId, @Name, @Value)", inputParameter);
					}
				}
				
				database.CommitTransaction();

			} catch {
				// Any failure rolls back the error, execution and parameter inserts together,
				// leaving no partial record, then rethrows.
				database.RollbackTransaction();
				throw;
			}
		}

		public List<ReportResultType> RunReport<ReportType, ReportResultType>(ReportRunner<ReportType, ReportResultType> runner)
			where ReportResultType: ReportResult
			where ReportType: Report {

			database.StartTransaction();

			try {
				// ToList reads every row before the finally commits; runners whose results run
				// further queries lazily inside Select get those queries done within this
				// transaction.
				return runner.Run(database).ToList();
			} finally {
				database.CommitTransaction();
			}
		}

	}
}
