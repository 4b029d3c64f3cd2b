/*
 * Models a service function as a domain item with a plugin id and type references for its
 * parameters and its result. The public setters pass every change through ChangeProperty. Copy
 * goes through the private copy constructor, which fills the fields straight from the source item.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain
{
    public class ServiceFunction : DomainItem
    {
        private string pluginId;
        private ITypeReference parameters;
        private ITypeReference result;

        public ServiceFunction(string? name, string? id = null) : base(name, id)
        {
        }

        private ServiceFunction(ServiceFunction copyFrom, ref Dictionary<string, string> idMap) : base(copyFrom, ref idMap)
        {
            Name = copyFrom.Name;
            pluginId = copyFrom.pluginId;
            // The source's parameter and result type references are assigned as they are; no new
            // ITypeReference objects are built for the copy.
            parameters = copyFrom.Parameters;
            result = copyFrom.Result;
        }

        public string? PluginId
        {
            get { return pluginId; }
            set { ChangeProperty(ref pluginId, value); }
        }

        public ITypeReference? Parameters
        {
            get { return parameters; }
            set { ChangeProperty(ref parameters, value); }
        }

        public ITypeReference? Result
        {
            get { return result; }
            set { ChangeProperty(ref result, value); }
        }

        internal override DomainItem Copy(ref Dictionary<string, string> idMap, string? newId = null)
        {
            return new ServiceFunction(this, ref idMap);
        }
    }
}
