// Stand-in for Mindscape.Raygun4Net.RaygunIdentifierMessage (Mindscape.Raygun4Net.NetCore): the user
// details attached to Raygun reports.

namespace Mindscape.Raygun4Net
{
    public class RaygunIdentifierMessage
    {
        public RaygunIdentifierMessage(string user)
        {
        }

        public string UUID { get; set; }

        public string FirstName { get; set; }

        public string FullName { get; set; }
    }
}
