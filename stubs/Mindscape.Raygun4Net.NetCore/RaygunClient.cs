// Stand-in for Mindscape.Raygun4Net.RaygunClient (Mindscape.Raygun4Net.NetCore), the client of the
// Raygun error service, which is not here. The user details are kept; SendInBackground drops the
// report and returns a completed task.

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mindscape.Raygun4Net
{
    public class RaygunClient
    {
        public RaygunClient(string apiKey)
        {
        }

        public string User { get; set; }

        public string ApplicationVersion { get; set; }

        public RaygunIdentifierMessage UserInfo { get; set; }

        public Task SendInBackground(Exception exception, IList<string> tags) => Task.CompletedTask;
    }
}
