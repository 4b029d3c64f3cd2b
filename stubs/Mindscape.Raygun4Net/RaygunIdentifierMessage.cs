// Stand-in for Mindscape.Raygun4Net.Messages.RaygunIdentifierMessage (.NET Framework package): the
// user details attached to Raygun reports.

namespace Mindscape.Raygun4Net.Messages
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
