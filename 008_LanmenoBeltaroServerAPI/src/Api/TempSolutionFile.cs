using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lanmeno.Beltaro.Persistence.ServerSupport;
using Lanmeno.Beltaro.Server.API;
using Lanmeno.Beltaro.Server.Api.Model;
using User = Lanmeno.Beltaro.Server.Api.Security.User;

namespace Lanmeno.Beltaro.Server.Api
{
    /// <summary>
    /// An uploaded solution archive kept on the server (with the comments given for it) until it
    /// is deployed or cancelled, so a deployment in several steps does not hang on the upload's
    /// connection.
    /// </summary>
    public sealed class TempSolutionFile
    {
        private const string ArchiveExtension = ".lsoz";
        private const string CommentsExtension = ".comments";

        private readonly Server server;
        private readonly string archivePath;
        private readonly string commentsPath;

        private TempSolutionFile(Server server, string uploadIdentifier)
        {
            this.server = server;
            UploadIdentifier = uploadIdentifier;
            string uploadsPath = Directory.CreateDirectory(Path.Combine(Configuration.SolutionsPath, "Uploads")).FullName;
            archivePath = Path.Combine(uploadsPath, uploadIdentifier + ArchiveExtension);
            commentsPath = Path.Combine(uploadsPath, uploadIdentifier + CommentsExtension);
        }

        public string UploadIdentifier { get; }

        public string SolutionName => new SolutionSummary(archivePath).SolutionName;

        public static TempSolutionFile Create(Server server, string comments, Stream solutionFile)
        {
            var tempSolutionFile = new TempSolutionFile(server, Guid.NewGuid().ToString("N"));
            using (var fileStream = File.Create(tempSolutionFile.archivePath))
            {
                solutionFile.CopyTo(fileStream);
            }
            File.WriteAllText(tempSolutionFile.commentsPath, comments ?? string.Empty);
            return tempSolutionFile;
        }

        public static TempSolutionFile Retrieve(Server server, string uploadIdentifier)
        {
            // Only the identifiers Create makes (32 hex digits) name a kept upload.
            if (!Guid.TryParseExact(uploadIdentifier, "N", out _))
            {
                throw new Exception($"Invalid upload identifier [{uploadIdentifier}].");
            }
            var tempSolutionFile = new TempSolutionFile(server, uploadIdentifier);
            if (!File.Exists(tempSolutionFile.archivePath))
            {
                throw new Exception($"Upload [{uploadIdentifier}] does not exist.");
            }
            return tempSolutionFile;
        }

        /// <summary>
        /// The uploaded solution's settings, with the values the server already holds for a solution
        /// of the same name.
        /// </summary>
        public IEnumerable<Setting> FetchSettings()
        {
            var existing = server.TryGetSolution(SolutionName);
            var serverSettings = existing == null ? new List<PersistenceSetting>() : ServerSettingPersistence.Load(existing.SettingsFilePath);
            return Server.CreateSettings(new SolutionSummary(archivePath).Settings, serverSettings);
        }

        /// <summary>
        /// The uploaded solution's services, active where the deployed solution of the same name has
        /// them active.
        /// </summary>
        public IEnumerable<Service> FetchServices()
        {
            var activeServices = server.TryGetSolution(SolutionName)?.ActiveServices ?? Array.Empty<string>();
            return new SolutionSummary(archivePath).Services
                .Select(service => new Service { Id = service.Id, Name = service.Name, IsActive = activeServices.Contains(service.Id), Events = Array.Empty<Event>() })
                .ToArray();
        }

        /// <summary>
        /// Deploys the upload with the settings and active services chosen on the server's pages.
        /// </summary>
        public void UploadFromServer(User user, IDictionary<string, string> settings, IList<string> services)
        {
            server.DeploySolution(SolutionName, archivePath, File.ReadAllText(commentsPath), user, settings ?? new Dictionary<string, string>(), services ?? new List<string>());
        }

        /// <summary>
        /// Deploys the upload from the designer, keeping the server's settings and active services.
        /// </summary>
        public void UploadFromDesigner(User user)
        {
            server.DeploySolution(SolutionName, archivePath, File.ReadAllText(commentsPath), user, null, null);
        }

        public void Delete()
        {
            File.Delete(archivePath);
            File.Delete(commentsPath);
        }
    }
}
