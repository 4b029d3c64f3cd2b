/*
 * Defines a service event as a ProcessBase item with a plugin id. Copy clones it through an id map
 * by calling the private copy constructor.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Lanmeno.Beltaro.Domain
{
    public class ServiceEvent : ProcessBase
    {
        private string pluginId;

        public ServiceEvent() : this("ServiceEvent")
        {
        }

        public ServiceEvent(string? name, string? id = null) : base(name, id)
        {
        }

        /// <summary>
        /// Reached only from Copy. It sets the pluginId field directly, so ChangeProperty is not
        /// called while cloning.
        /// </summary>
        private ServiceEvent(ServiceEvent copyFrom, ref Dictionary<string, string> idMap) : base(copyFrom, ref idMap)
        {
            Name = copyFrom.Name;
            pluginId = copyFrom.pluginId;
        }

        public string? PluginId
        {
            get { return pluginId; }
            set { ChangeProperty(ref pluginId, value); }
        }

        internal override DomainItem Copy(ref Dictionary<string, string> idMap, string? newId = null)
        {
            return new ServiceEvent(this, ref idMap);
        }
    }
}
