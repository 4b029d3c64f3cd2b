/*
 * Base for plugin-facing contexts that tag log text with a component ID and raise it as LogMessage
 * events.
 */
using System;
using System.Linq;
using Lanmeno.Beltaro.Interfaces.Compilation.Runtime;
using Lanmeno.Beltaro.Interfaces.Plugin.Runtime;
using Lanmeno.Beltaro.Common.Sdk.Logging;

namespace Lanmeno.Beltaro.Runtime.Sdk
{
    internal abstract class PluginContext : IRunContext
    {
        protected PluginContext(string componentId)
        {
            ComponentId = componentId;
        }

        public string ComponentId { get; }

        public event EventHandler<ComponentLogMessageEventArgs> LogMessage;

        public void Log(string message, params object[] args)
        {
            // With no arguments the message is passed on unformatted, so literal braces survive;
            // otherwise each argument goes through DisplayValue before string.Format.
            var finalMessage = args.Length > 0 ? string.Format(message, args.Select(arg => arg.DisplayValue()).ToArray()) : message;
            LogMessage?.Invoke(this, new ComponentLogMessageEventArgs(ComponentId, finalMessage));
        }
    }
}
