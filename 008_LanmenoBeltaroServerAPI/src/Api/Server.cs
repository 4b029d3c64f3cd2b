/*
 * Runs the server behind the web API. Each deployed solution, found through
 * SolutionDirectoryHelper, gets a SolutionRuntime in a case-insensitive dictionary. The runtime
 * keeps the solution's in-process host, logging level, active and known services and last start
 * error across stops and starts. StartHost and StopHost each lock on the runtime, so two calls
 * never set or dispose its host at once. User reads and changes share one lock and are saved after
 * each change. Solution state comes from the running host, or from the archive and settings files
 * while stopped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanmeno.Beltaro.Common.Sdk.Logging;
using Lanmeno.Beltaro.Installation;
using Lanmeno.Beltaro.Packages.Api.Client;
using Lanmeno.Beltaro.Persistence.ServerSupport;
using Lanmeno.Beltaro.Server.API;
using Lanmeno.Beltaro.Server.API.Helpers;
using Lanmeno.Beltaro.Server.API.Manager;
using Lanmeno.Beltaro.Server.Api.Helpers;
using Lanmeno.Beltaro.Server.Api.Interfaces;
using Lanmeno.Beltaro.Server.Api.Manager;
using Lanmeno.Beltaro.Server.Api.Model;
using HostModel = Lanmeno.Beltaro.SolutionHost.Api.Model;
using InProcessSolutionHost = Lanmeno.Beltaro.SolutionHost.Api.SolutionHost;
using SettingHelper = Lanmeno.Beltaro.SolutionHost.Api.Helpers.SettingHelper;
using StoredSettings = Lanmeno.Beltaro.Server.Security.Settings;
using User = Lanmeno.Beltaro.Server.Api.Security.User;

namespace Lanmeno.Beltaro.Server.Api
{
    /// <summary>
    /// The server behind the web API: its users (kept in the server's settings file), its licence,
    /// and the solutions deployed to its data folder, each run by a solution host in this process.
    /// </summary>
    public sealed class Server : IDisposable
    {
        /// <summary>
        /// A format string with one placeholder for the feature's name, for example "Application
        /// update is not available on this server."
        /// </summary>
        private const string NotAvailableOnThisServer = "{0} is not available on this server.";

        private static readonly Logger logger = LogManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Guards storedSettings.Users and its saves. Every user method takes this lock, so a read
        /// never sees another request's add or remove half applied.
        /// </summary>
        private readonly object usersLock = new object();
        private readonly string serverDataPath;
        private readonly StoredSettings storedSettings;
        /// <summary>
        /// One provider is shared by every solution host this server creates. Dispose releases it
        /// only after Stop has disposed all hosts.
        /// </summary>
        private readonly PackageLoadContextProvider packageLoadContextProvider = new PackageLoadContextProvider();
        /// <summary>
        /// Names are compared ignoring case, so "Orders" and "orders" share one runtime. Entries
        /// are added on first use by GetRuntime and removed only by RemoveSolution.
        /// </summary>
        private readonly ConcurrentDictionary<string, SolutionRuntime> runtimes = new ConcurrentDictionary<string, SolutionRuntime>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// The monitor gets a callback rather than a list, so each time it asks it sees the
        /// runtimes that have a host then. Every solution runs in this process, which is why each
        /// identifier uses Environment.ProcessId.
        /// </summary>
        private readonly ResourceMonitor resourceMonitor;

        /// <summary>
        /// Raised when a command the server runs for a user changes status, with the solution name
        /// and, for service commands, the service id as additional information.
        /// </summary>
        public event Action<ICommand, IDictionary<string, object>> CommandStatusChange;

        /// <summary>
        /// A null context throws before any static state is touched. Otherwise CurrentServer and
        /// Configuration.Context are pointed at this server and context, so a second Server
        /// replaces both.
        /// </summary>
        public Server(IApplicationContext context)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            CurrentServer = this;
            Configuration.Context = context;
            serverDataPath = new Lanmeno.Beltaro.Common.Sdk.Configuration(context).ServerDataPath;
            StoredSettings.CreateSettingsFile(serverDataPath, false);
            storedSettings = StoredSettings.Load(serverDataPath);
            resourceMonitor = new ResourceMonitor(() => runtimes.Values.Where(runtime => runtime.Host != null)
                .Select(runtime => new SolutionIdentifier(runtime.Name, Environment.ProcessId)));
        }

        /// <summary>
        /// The server last created in this process, for the parts of the web host that are not
        /// given it.
        /// </summary>
        public static Server CurrentServer { get; private set; }

        public IApplicationContext Context { get; }

        /// <summary>
        /// This server signs users in itself; no portal serves it.
        /// </summary>
        public bool UsingPortal => false;

        public bool IsVNext => Context.Info.IsVNext;

        public string ServerPortalUrl => null;

        /// <summary>
        /// The state of every deployed solution is rebuilt on each read. A solution that failed to
        /// start is still listed, carrying its stored error message.
        /// </summary>
        public Solution[] Solutions => SolutionDirectoryHelper.GetActiveSolutions().Select(info => GetSolutionState(info.SolutionName)).ToArray();

        public IEnumerable<User> Users
        {
            get
            {
                lock (usersLock)
                {
                    // The API users are built and copied with ToArray inside the lock, so callers
                    // enumerate a snapshot after the lock is released.
                    return storedSettings.Users.Cast<Lanmeno.Beltaro.Server.Security.User>().Select(user => new User(user)).ToArray();
                }
            }
        }

        public object ResourceStatistics => resourceMonitor.ResourceStatistics;

        #region Start and stop

        /// <summary>
        /// Starts every deployed solution; one that fails keeps its error message and the rest
        /// still start.
        /// </summary>
        public void Start()
        {
            // StartHost returns at once for a solution already running, so calling Start twice
            // leaves running hosts alone.
            foreach (var info in SolutionDirectoryHelper.GetActiveSolutions())
            {
                try
                {
                    StartHost(GetRuntime(info.SolutionName));
                }
                catch (Exception exception)
                {
                    // The exception is only logged here. StartHost has already stored its message
                    // on the runtime, where GetSolutionState reports it.
                    logger.Log(LogLevel.Error, "Solution [{0}] could not start: {1}", info.SolutionName, exception);
                }
            }
        }

        public void Stop()
        {
            // Every runtime in the dictionary is stopped, stopped ones included; for those,
            // StopHost only sets Host to null again.
            foreach (var runtime in runtimes.Values)
            {
                StopHost(runtime);
            }
        }

        public void Dispose()
        {
            // Hosts are stopped before the shared package load context provider is disposed.
            Stop();
            packageLoadContextProvider.Dispose();
        }

        #endregion

        #region Users

        /// <summary>
        /// Returns the user with the given name and password, or null when none matches.
        /// </summary>
        public User Login(string userName, string password)
        {
            lock (usersLock)
            {
                // This indexer takes the name and the password. A null result means no match, and
                // the caller gets null rather than an exception.
                var storedUser = storedSettings.Users[userName, password];
                return storedUser == null ? null : new User(storedUser);
            }
        }

        public User GetUserByUsername(string userName)
        {
            lock (usersLock)
            {
                // The user is looked up by name only, with no password check.
                var storedUser = storedSettings.Users[userName];
                return storedUser == null ? null : new User(storedUser);
            }
        }

        public void AddUser(string name, string password, User currentUser)
        {
            lock (usersLock)
            {
                // The administrator check runs inside the lock against the same store. If it
                // throws, nothing is added or saved.
                RequireAdministrator(currentUser);
                // Each change is saved to the server data folder at once, still under the lock.
                storedSettings.Users.Add(name, password);
                storedSettings.Save(serverDataPath);
            }
        }

        public void ChangeUser(string name, User currentUser)
        {
            lock (usersLock)
            {
                RequireAdministrator(currentUser);
                // GetStoredUser throws for an unknown name before anything is saved.
                GetStoredUser(name);
                storedSettings.Save(serverDataPath);
            }
        }

        /// <summary>
        /// An administrator may reset any password; other users only their own.
        /// </summary>
        public void ResetPassword(string name, string password, User currentUser)
        {
            lock (usersLock)
            {
                // Names are compared ignoring case, so a user may reset their own password
                // whatever its casing. For a non-null name, a null currentUser never matches and
                // falls to RequireAdministrator, which refuses it.
                if (!string.Equals(name, currentUser?.UserName, StringComparison.InvariantCultureIgnoreCase))
                {
                    RequireAdministrator(currentUser);
                }
                // This throws if the user doesn't exist. Otherwise the stored user's password is
                // changed and the whole settings file is saved.
                GetStoredUser(name).ResetPassword(password);
                storedSettings.Save(serverDataPath);
            }
        }

        public void RemoveUser(string name, User currentUser)
        {
            lock (usersLock)
            {
                RequireAdministrator(currentUser);
                // GetStoredUser throws for an unknown name, so Remove only ever receives a user
                // that exists.
                storedSettings.Users.Remove(GetStoredUser(name));
                storedSettings.Save(serverDataPath);
            }
        }

        private Lanmeno.Beltaro.Server.Security.User GetStoredUser(string name)
        {
            // The single-key indexer returns null for an unknown name; this turns that null into
            // an exception that names the user.
            return storedSettings.Users[name] ?? throw new Exception($"User [{name}] does not exist.");
        }

        private void RequireAdministrator(User currentUser)
        {
            // The administrator flag is read from the store by the caller's name, because the API
            // User carries only a name. A user removed or demoted since sign-in fails this check.
            var storedUser = currentUser == null ? null : storedSettings.Users[currentUser.UserName];
            if (storedUser == null || !storedUser.Administrator)
            {
                throw new UnauthorizedAccessException("Only an administrator can change users.");
            }
        }

        #endregion

        #region Licence and application updates

        public void UpdateLicense(string licenseData, User user)
        {
            logger.Log(LogLevel.Information, "UpdateLicense. user: {0}", user?.UserName);
            // The licence data goes straight to the context's licence manager; the user is only
            // logged.
            Context.LicenseManager.UpdateLicense(licenseData);
        }

        /// <summary>
        /// Remote licence management needs the vendor's licence server, which this server cannot
        /// reach: the request is refused.
        /// </summary>
        public object GetRemoteLicenseManagementUrls()
        {
            throw new NotSupportedException(string.Format(NotAvailableOnThisServer, "Remote licence management"));
        }

        public ApplicationUpdateSummary GetApplicationUpdateInfo(User user)
        {
            // Returns an error summary instead of throwing. Callers get Status Error, the
            // "Application update is not available on this server." message, and the current time
            // as the check time.
            return ApplicationUpdateSummary.CreateError(string.Format(NotAvailableOnThisServer, "Application update"));
        }

        public void StartApplicationUpdate(User user)
        {
            throw new NotSupportedException(string.Format(NotAvailableOnThisServer, "Application update"));
        }

        #endregion

        #region Solutions

        /// <summary>
        /// Returns the deployed solution with the given name, or null when there is none.
        /// </summary>
        public Solution TryGetSolution(string solutionName)
        {
            // Names are matched ignoring case, but the directory's own spelling of the name is
            // passed on.
            var info = SolutionDirectoryHelper.GetActiveSolutions()
                .FirstOrDefault(s => s.SolutionName.Equals(solutionName, StringComparison.InvariantCultureIgnoreCase));
            return info == null ? null : GetSolutionState(info.SolutionName);
        }

        /// <summary>
        /// Returns the command still in progress for the solution, if any.
        /// </summary>
        public bool TryGetExecutingCommand(string solutionName, User user, out (ICommand, IDictionary<string, object>) command)
        {
            command = default;
            // TryGetValue is used instead of GetRuntime, so asking about an unknown name adds no
            // runtime. An ExecutingCommand whose first item is null means no command is running.
            if (!runtimes.TryGetValue(solutionName, out var runtime) || runtime.ExecutingCommand.Item1 == null)
            {
                return false;
            }
            command = runtime.ExecutingCommand;
            return true;
        }

        public void StartSolution(string solutionName, User user)
        {
            logger.Log(LogLevel.Information, "StartSolution. solutionName: {0}, user: {1}", solutionName, user?.UserName);
            // StartHost returns at once if the solution is already running.
            StartHost(GetRuntime(solutionName));
        }

        public void StopSolution(string solutionName, User user)
        {
            logger.Log(LogLevel.Information, "StopSolution. solutionName: {0}, user: {1}", solutionName, user?.UserName);
            StopHost(GetRuntime(solutionName));
        }

        public void RestartSolution(string solutionName, User user)
        {
            // The new host is given the runtime's remembered logging level and its active and
            // known services.
            StopSolution(solutionName, user);
            StartSolution(solutionName, user);
        }

        public void RemoveSolution(string solutionName, User user)
        {
            logger.Log(LogLevel.Information, "RemoveSolution. solutionName: {0}, user: {1}", solutionName, user?.UserName);
            // The host is stopped before the files are removed, and the runtime is dropped last. A
            // later call for the same name therefore starts from a fresh runtime with the default
            // level.
            StopHost(GetRuntime(solutionName));
            SolutionDirectoryHelper.RemoveSolutionStructure(solutionName);
            runtimes.TryRemove(solutionName, out _);
        }

        public bool CanRollbackSolution(string solutionName, User user)
        {
            return SolutionDirectoryHelper.CanRollbackSolution(solutionName);
        }

        /// <summary>
        /// Returns the solution to its previous version; a running solution is restarted on it.
        /// </summary>
        public void RollbackSolution(string solutionName, string comments, User user)
        {
            var runtime = GetRuntime(solutionName);
            // This is read before stopping, because StopHost sets Host to null.
            bool wasRunning = runtime.Host != null;
            StopHost(runtime);
            // The rollback runs with the host stopped; the comments and the user name are passed
            // to the directory helper.
            SolutionDirectoryHelper.RollbackSolutionStructure(solutionName, comments, user?.UserName);
            if (wasRunning)
            {
                // The restarted host loads whatever version is current after the rollback, with
                // the runtime's remembered services and level.
                StartHost(runtime);
            }
        }

        public SolutionUpdateHistory[] GetSolutionUpdateHistory(string solutionName)
        {
            return SolutionDirectoryHelper.GetSolutionUpdateHistory(solutionName);
        }

        public void DownloadSolution(string solutionName, User user, out string filePath, out string contentType)
        {
            SolutionDirectoryHelper.DownloadSolution(solutionName, out filePath, out contentType);
        }

        /// <summary>
        /// Stores an uploaded solution as a new version (or a new solution), saves the given server
        /// settings and active services over those of the previous version, and starts it.
        /// </summary>
        internal void DeploySolution(string solutionName, string archivePath, string comments, User user,
            IDictionary<string, string> settings, IList<string> services)
        {
            logger.Log(LogLevel.Information, "DeploySolution. solutionName: {0}, user: {1}", solutionName, user?.UserName);
            var runtime = GetRuntime(solutionName);
            // This is checked before the upload is stored. For an existing solution, validation
            // gets its name and the archive is stored as a new version. For a new one, the name
            // argument is null and a new structure is created.
            bool exists = SolutionDirectoryHelper.GetActiveSolutions()
                .Any(s => s.SolutionName.Equals(solutionName, StringComparison.InvariantCultureIgnoreCase));
            // The stored archive name is the solution name plus a fixed extension, whatever the
            // uploaded file was called.
            string fileName = solutionName + ".lsoz";
            // The host is stopped before its files are replaced. It is started again at the end on
            // the new version, even if it was not running before. If storing throws, the solution
            // is left stopped.
            StopHost(runtime);
            using (var stream = File.OpenRead(archivePath))
            {
                SolutionDirectoryHelper.ValidateInputFileParameters(exists ? solutionName : null, fileName, stream);
                if (exists)
                {
                    SolutionDirectoryHelper.UpdateSolutionStructure(solutionName, fileName, stream, comments, user?.UserName, out _);
                }
                else
                {
                    SolutionDirectoryHelper.CreateNewSolutionStructure(fileName, stream, comments, user?.UserName, out _);
                }
            }
            if (settings != null)
            {
                // Settings are written after the new version is stored, so WriteServerSettings
                // reads the new archive's setting list.
                WriteServerSettings(solutionName, settings);
            }
            // When services is null, the runtime keeps its active and known services from the last
            // start. Services new in this version then start with the solution.
            if (services != null)
            {
                // Only the chosen services start: none of the version's services counts as new.
                runtime.ActiveServices = services.ToArray();
                runtime.KnownServices = new SolutionSummary(archivePath).Services.Select(service => service.Id).ToArray();
            }
            StartHost(runtime);
        }

        #endregion

        #region Services and processes

        public void StartService(string solutionName, string serviceId, User user)
        {
            // The action's bool result decides whether the command is reported as Completed or
            // CompletedWithErrors.
            RunServiceCommand(CommandType.StartService, solutionName, serviceId, user, host => host.StartService(serviceId));
        }

        public void StopService(string solutionName, string serviceId, User user)
        {
            RunServiceCommand(CommandType.StopService, solutionName, serviceId, user, host => host.StopService(serviceId));
        }

        /// <summary>
        /// The solution host in this process does not report when a failed service retries, so no
        /// retry time is known.
        /// </summary>
        public DateTimeOffset? RetryingDateTime(string serviceId)
        {
            return null;
        }

        public Process GetProcess(string solutionName, string processId)
        {
            // For a stopped solution, Processes is empty and its services have no events, so only
            // a running solution can yield a process.
            var solution = TryGetSolution(solutionName) ?? throw new Exception($"Cannot locate solution with name [{solutionName}].");
            // Top-level processes are searched first, then the process behind each service event.
            // The first process whose Id equals processId is returned.
            return solution.Processes.Concat(solution.Services.SelectMany(service => service.Events).Select(e => e.Process))
                .FirstOrDefault(process => process.Id == processId)
                ?? throw new Exception($"Cannot locate process with id [{processId}] in solution [{solutionName}].");
        }

        public ProcessOutcome ExecuteProcess(string solutionName, string processId, IDictionary<string, string> inputParameters, User user)
        {
            logger.Log(LogLevel.Information, "ExecuteProcess. solutionName: {0}, processId: {1}, user: {2}", solutionName, processId, user?.UserName);
            // GetRunningHost throws when the solution is not running. The host's outcome is copied
            // into the API records, and FailureInfo stays null when the host gives none.
            var outcome = GetRunningHost(solutionName).ExecuteProcess(processId, inputParameters);
            var failureInfo = outcome.FailureInfo;
            return new ProcessOutcome(outcome.DidSucceed, outcome.Result,
                failureInfo == null ? null : new FailureInfo(failureInfo.FunctionName, failureInfo.ErrorMessage, failureInfo.ErrorDetail));
        }

        private void RunServiceCommand(CommandType type, string solutionName, string serviceId, User user, Func<InProcessSolutionHost, bool> action)
        {
            var runtime = GetRuntime(solutionName);
            // This throws before any status change is raised, so a command on a stopped solution
            // produces no events.
            var host = GetRunningHost(solutionName);
            var additionalCommandInfo = new Dictionary<string, object>
            {
                [CommandInfoHelpers.SolutionNameKey] = solutionName,
                [CommandInfoHelpers.ServiceIdKey] = serviceId
            };
            // Each command raises two events: InProgress before the action, and Completed or
            // CompletedWithErrors afterwards.
            var command = new Command(type, user?.UserName, CommandStatus.InProgress, null);
            bool succeeded = false;
            try
            {
                // The pair is set for the action's duration so TryGetExecutingCommand can report
                // it. The finally block clears it even when the action or an event handler throws.
                runtime.ExecutingCommand = (command, additionalCommandInfo);
                CommandStatusChange?.Invoke(command, additionalCommandInfo);
                succeeded = action(host);
            }
            finally
            {
                runtime.ExecutingCommand = default;
                // On failure, Message is the service's error message from the host's current view,
                // which may be null. If the action throws, succeeded stays false, so
                // CompletedWithErrors is raised before the exception propagates.
                var service = host.GetSolution()?.Services.FirstOrDefault(s => s.Id == serviceId);
                CommandStatusChange?.Invoke(succeeded
                    ? new Command(type, user?.UserName, CommandStatus.Completed, null)
                    : new Command(type, user?.UserName, CommandStatus.CompletedWithErrors, service?.ErrorMessage), additionalCommandInfo);
            }
            // Reached only when nothing threw. The runtime records the host's active services so
            // the next start restores them; a null from the host keeps the old list.
            runtime.ActiveServices = host.GetSolution()?.ActiveServices ?? runtime.ActiveServices;
        }

        #endregion

        #region Settings

        /// <summary>
        /// Saves the given setting values (by setting name) as the server's values for the solution;
        /// a running solution reads them at once.
        /// </summary>
        public void SaveServerSettings(string solutionName, IDictionary<string, string> settings, User user)
        {
            logger.Log(LogLevel.Information, "SaveServerSettings. solutionName: {0}, user: {1}", solutionName, user?.UserName);
            // The values are written to the settings file first. Only a running host is refreshed;
            // a stopped solution gets the file when StartHost next passes it to a host.
            WriteServerSettings(solutionName, settings);
            GetRuntime(solutionName).Host?.RefreshSettingValues();
        }

        private static void WriteServerSettings(string solutionName, IDictionary<string, string> settings)
        {
            // The current version's archive supplies the list of settings, and the given
            // dictionary is looked up by each setting's name. For example, {"Url": "x", "Old":
            // "y"} against an archive that defines only Url saves just Url, with value x.
            SolutionDirectoryHelper.GetCurrentFiles(solutionName, out var solutionFilePath, out var settingsFilePath);
            var solutionSettings = new SolutionSummary(solutionFilePath).Settings;
            ServerSettingPersistence.Save(settingsFilePath, solutionSettings
                .Where(setting => settings.ContainsKey(setting.Name))
                .Select(setting => setting.WithValue(settings[setting.Name])));
        }

        #endregion

        #region Logs and metrics

        public LogLevel GetSolutionLoggingLevel(string solutionName)
        {
            // The level is read from the runtime, so it is known even while the solution is
            // stopped; it starts as Information.
            return GetRuntime(solutionName).Level;
        }

        public void SetSolutionLoggingLevel(string solutionName, LogLevel level, User user)
        {
            var runtime = GetRuntime(solutionName);
            // The level is stored on the runtime first, so the next host starts with it; a running
            // host is also updated at once.
            runtime.Level = level;
            runtime.Host?.SetSolutionLoggingLevel(level);
        }

        public IEnumerable<LogEntry> GetSolutionLogEntries(string solutionName, DateTime fromDate, DateTime toDate)
        {
            // The callback maps a date to the solution's log for that day; LogUtilities calls it
            // over the requested range.
            return LogUtilities.GetLogEntries(fromDate, toDate, date => SolutionDirectoryHelper.GetSolutionLog(solutionName, date));
        }

        public string GetSolutionLogZipFile(string solutionName, DateTimeOffset fromDate, DateTimeOffset toDate)
        {
            return LogUtilities.GetLogZipFile(fromDate, toDate, date => SolutionDirectoryHelper.GetSolutionLogFilePath(solutionName, date));
        }

        public IEnumerable<LogEntry> GetServerLogEntries(DateTime fromDate, DateTime toDate)
        {
            // The same pattern as the solution methods, reading the server's own log target
            // instead.
            return LogUtilities.GetLogEntries(fromDate, toDate, date => LogManager.Instance.GetLogReader(LogManager.ServerLogTargetName, date));
        }

        public string GetServerLogZipFile(DateTimeOffset fromDate, DateTimeOffset toDate)
        {
            return LogUtilities.GetLogZipFile(fromDate, toDate, date => LogManager.Instance.GetLogFilePath(LogManager.ServerLogTargetName, date));
        }

        public IEnumerable<LogEntry> GetHostLogEntries(DateTime fromDate, DateTime toDate)
        {
            return LogUtilities.GetLogEntries(fromDate, toDate, date => LogManager.Instance.GetLogReader(LogManager.HostLogTargetName, date));
        }

        public string GetHostLogZipFile(DateTimeOffset fromDate, DateTimeOffset toDate)
        {
            return LogUtilities.GetLogZipFile(fromDate, toDate, date => LogManager.Instance.GetLogFilePath(LogManager.HostLogTargetName, date));
        }

        public string GetSolutionMetricsFolderPath(string solutionName)
        {
            // Directory.CreateDirectory makes the folder if it is missing and returns it either
            // way, so this both ensures the folder exists and gives its full path.
            return Directory.CreateDirectory(Path.Combine(Configuration.MetricsDBPath, solutionName)).FullName;
        }

        #endregion

        #region Solution hosts

        private SolutionRuntime GetRuntime(string solutionName)
        {
            // GetOrAdd creates a runtime for any name asked for, known solution or not.
            return runtimes.GetOrAdd(solutionName, name => new SolutionRuntime(name));
        }

        private InProcessSolutionHost GetRunningHost(string solutionName)
        {
            // A runtime without a host is stopped or failed to start; callers that need a live
            // host get an exception naming the solution.
            return GetRuntime(solutionName).Host ?? throw new Exception($"Solution [{solutionName}] is not running.");
        }

        /// <summary>
        /// Starts the solution's current version in a solution host. A host that had to compile
        /// the solution first is replaced by one that loads the compiled solution.
        /// </summary>
        private void StartHost(SolutionRuntime runtime)
        {
            // Locking the runtime object serialises StartHost and StopHost for the same solution
            // without blocking other solutions.
            lock (runtime)
            {
                if (runtime.Host != null)
                {
                    return;
                }
                // The previous failure's message is cleared before trying again.
                runtime.ErrorMessage = null;
                try
                {
                    SolutionDirectoryHelper.GetCurrentFiles(runtime.Name, out var solutionFilePath, out var settingsFilePath);
                    // If the first host reports that it recompiled, it is disposed and a second
                    // host is started from the same files. The second start's recompiled flag is
                    // ignored.
                    var host = StartHost(runtime, solutionFilePath, settingsFilePath, out bool recompiled);
                    if (recompiled)
                    {
                        host.Dispose();
                        host = StartHost(runtime, solutionFilePath, settingsFilePath, out _);
                    }
                    var solution = host.GetSolution();
                    // The runtime records the active services and every service id this version
                    // has; these are passed to the host on the next start.
                    runtime.ActiveServices = solution.ActiveServices;
                    runtime.KnownServices = solution.Services.Select(service => service.Id).ToArray();
                    // Host is set last, so any failure above leaves the runtime stopped, and
                    // GetSolutionState then reports the stored error.
                    runtime.Host = host;
                }
                catch (Exception exception)
                {
                    // The inner exception's message is stored when there is one, otherwise the
                    // exception's own; the exception is still rethrown.
                    runtime.ErrorMessage = (exception.InnerException ?? exception).Message;
                    throw;
                }
            }
        }

        private InProcessSolutionHost StartHost(SolutionRuntime runtime, string solutionFilePath, string settingsFilePath, out bool recompiled)
        {
            // Each host gets the server's context and the shared package load context provider.
            var host = new InProcessSolutionHost(Context, packageLoadContextProvider);
            try
            {
                // Services new to this version start when the solution starts; the others keep
                // the state they had.
                host.StartSolution(solutionFilePath, settingsFilePath, SolutionDirectoryHelper.GetBinPathFromName(runtime.Name),
                    SolutionDirectoryHelper.GetLogPathFromName(runtime.Name), GetSolutionMetricsFolderPath(runtime.Name),
                    Path.Combine(serverDataPath, "Packages"), runtime.Level, runtime.ActiveServices ?? Array.Empty<string>(), true,
                    runtime.KnownServices ?? Array.Empty<string>(), out recompiled);
                return host;
            }
            catch
            {
                // A host whose start throws is disposed here, so a failed start leaves no host
                // behind.
                host.Dispose();
                throw;
            }
        }

        private static void StopHost(SolutionRuntime runtime)
        {
            lock (runtime)
            {
                // Dispose and clear happen under the same lock as StartHost, so a concurrent start
                // waits until Host is null and then starts a fresh host.
                runtime.Host?.Dispose();
                runtime.Host = null;
            }
        }

        /// <summary>
        /// The running host's view of the solution, or, while it is stopped, what its archive and
        /// server settings tell.
        /// </summary>
        private Solution GetSolutionState(string solutionName)
        {
            var runtime = GetRuntime(solutionName);
            // If the host returns null, the stopped-state view below is built even though a host
            // exists.
            var hostSolution = runtime.Host?.GetSolution();
            if (hostSolution != null)
            {
                return ToModel(hostSolution);
            }

            // While stopped, the archive supplies the settings and the service ids and names.
            // Folders, processes and events are not read, so those arrays are empty.
            SolutionDirectoryHelper.GetCurrentFiles(solutionName, out var solutionFilePath, out var settingsFilePath);
            var summary = new SolutionSummary(solutionFilePath);
            return new Solution
            {
                Name = solutionName,
                FilePath = solutionFilePath,
                SettingsFilePath = settingsFilePath,
                Settings = CreateSettings(summary.Settings, ServerSettingPersistence.Load(settingsFilePath)),
                Folders = Array.Empty<Folder>(),
                Processes = Array.Empty<Process>(),
                Services = summary.Services.Select(service => new Service { Id = service.Id, Name = service.Name, Events = Array.Empty<Event>() }).ToArray(),
                ActiveServices = runtime.ActiveServices ?? Array.Empty<string>(),
                ErrorMessage = runtime.ErrorMessage,
                Warnings = Array.Empty<string>()
            };
        }

        /// <summary>
        /// The solution's settings with the server's values over the solution's, by setting name.
        /// </summary>
        internal static Setting[] CreateSettings(IEnumerable<PersistenceSetting> solutionSettings, IEnumerable<PersistenceSetting> serverSettings)
        {
            // SettingHelper.Create merges the two lists; each merged setting is then copied into
            // an API Setting.
            return SettingHelper.Create(solutionSettings, serverSettings).Select(ToModel).ToArray();
        }

        private static Setting ToModel(HostModel.Setting setting)
        {
            return new Setting { Name = setting.Name, Type = setting.Type, Value = setting.Value, Secret = setting.Secret, SolutionValue = setting.SolutionValue, Overridden = setting.Overridden };
        }

        private static Solution ToModel(HostModel.Solution solution)
        {
            // Nested lists are copied through ?., so a null list from the host stays null.
            // ActiveServices and Warnings are assigned the host's arrays themselves, not copies.
            return new Solution
            {
                Name = solution.Name,
                FilePath = solution.FilePath,
                SettingsFilePath = solution.SettingsFilePath,
                Settings = solution.Settings?.Select(ToModel).ToArray(),
                Folders = solution.Folders?.Select(f => new Folder { Id = f.Id, FolderId = f.FolderId, Name = f.Name }).ToArray(),
                Processes = solution.Processes?.Select(ToModel).ToArray(),
                Services = solution.Services?.Select(s => new Service
                {
                    Id = s.Id,
                    FolderId = s.FolderId,
                    Name = s.Name,
                    WebQualifiedPath = s.WebQualifiedPath,
                    ProviderName = s.ProviderName,
                    IsActive = s.IsActive,
                    IsRunning = s.IsRunning,
                    ErrorMessage = s.ErrorMessage,
                    Events = s.Events?.Select(e => new Event { Id = e.Id, Name = e.Name, Process = ToModel(e.Process) }).ToArray()
                }).ToArray(),
                ActiveServices = solution.ActiveServices,
                IsActive = solution.IsActive,
                IsRunning = solution.IsRunning,
                ErrorMessage = solution.ErrorMessage,
                Warnings = solution.Warnings
            };
        }

        private static Process ToModel(HostModel.Process process)
        {
            // Null maps to null, so an event without a process gets a null Process.
            return process == null ? null : new Process
            {
                Id = process.Id,
                FolderId = process.FolderId,
                Name = process.Name,
                WebQualifiedPath = process.WebQualifiedPath,
                InputParameters = process.InputParameters?.Select(ToModel).ToArray(),
                OutputParameters = process.OutputParameters?.Select(ToModel).ToArray()
            };
        }

        private static Parameter ToModel(HostModel.Parameter parameter)
        {
            return new Parameter { Name = parameter.Name, TypeName = parameter.TypeName, IsComplex = parameter.IsComplex, IsCollection = parameter.IsCollection };
        }

        /// <summary>
        /// A deployed solution: the host running it (null while stopped) and what is kept between
        /// its starts.
        /// </summary>
        private sealed class SolutionRuntime
        {
            /// <summary>
            /// Runtimes are created only by GetRuntime. The other properties start empty and are
            /// filled by StartHost, DeploySolution, RunServiceCommand and SetSolutionLoggingLevel.
            /// </summary>
            public SolutionRuntime(string name)
            {
                Name = name;
            }

            public string Name { get; }

            /// <summary>
            /// Null while stopped. Host is set only by StartHost and cleared only by StopHost, both
            /// under a lock on this object.
            /// </summary>
            public InProcessSolutionHost Host { get; set; }

            public LogLevel Level { get; set; } = LogLevel.Information;

            /// <summary>
            /// Null until the first start or deploy; in its place, StartHost passes an empty array
            /// to the host.
            /// </summary>
            public string[] ActiveServices { get; set; }

            /// <summary>
            /// The service ids of the version last started or deployed, passed to each new host.
            /// </summary>
            public string[] KnownServices { get; set; }

            /// <summary>
            /// The message of the last failed start, cleared at the start of each attempt.
            /// </summary>
            public string ErrorMessage { get; set; }

            /// <summary>
            /// default means no command is running; TryGetExecutingCommand tests whether the first
            /// item is null.
            /// </summary>
            public (ICommand, IDictionary<string, object>) ExecutingCommand { get; set; }
        }

        /// <summary>
        /// An immutable snapshot of one status change. RunServiceCommand creates a new instance for
        /// each event rather than changing the first.
        /// </summary>
        private sealed class Command : ICommand
        {
            public Command(CommandType type, string user, CommandStatus status, string message)
            {
                Type = type;
                User = user;
                Status = status;
                Message = message;
            }

            public CommandType Type { get; }
            public string User { get; }
            public CommandStatus Status { get; }
            public string Message { get; }
        }

        #endregion
    }
}
