using System;

namespace Lanmeno.IxnoTo.UI.Configuration
{
    /// <summary>
    /// A server the designer deploys solutions to, as saved in the designer configuration.
    /// </summary>
    public class Server : ICloneable
    {
        public string Name { get; set; }

        public string Address { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        public object Clone() => MemberwiseClone();
    }
}
