// Stand-in for Mindscape.Raygun4Net.RaygunClient (.NET Framework package), the client of the Raygun
// error service, which is not here. The user details are kept; SendInBackground drops the report.

using System;
using System.Collections.Generic;
using Mindscape.Raygun4Net.Messages;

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

        public void SendInBackground(Exception exception, IList<string> tags)
        {
        }
    }
}
