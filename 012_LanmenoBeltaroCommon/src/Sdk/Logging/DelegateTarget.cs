/*
 * Passes each NLog event to a caller-supplied delegate as a new LogEventInfo, built from the
 * rendered parameter layout and the source logger's name. The asynchronous DoInvoke appends that
 * name after the rendered parameters before handing off to the base class.
 */
using System;
using NLog;
using NLog.Common;
using NLog.Targets;

namespace Lanmeno.Beltaro.Common.Sdk.Logging
{
    /// <summary>
    /// NLog target that invokes a delegate.
    /// </summary>
    internal class DelegateTarget : MethodCallTargetBase
    {
        private readonly Action<LogEventInfo> actionDelegate;

        public DelegateTarget(Action<LogEventInfo> actionDelegate, string parameterLayout)
        {
            this.actionDelegate = actionDelegate;
            Parameters.Add(new MethodCallParameter(parameterLayout));
        }

        protected override void DoInvoke(object[] parameters, AsyncLogEventInfo logEvent)
        {
            var parametersList = new object[parameters.Length + 1];
            var index = 0;
            foreach (var parameter in parameters)
            {
                parametersList[index] = parameter;
                index++;
            }
            parametersList[index] = logEvent.LogEvent.LoggerName;
            index++;
            base.DoInvoke(parametersList, logEvent);
        }

        protected override void DoInvoke(object[] parameters)
        {
            // Index 0 holds the rendered layout added in the constructor, and index 1 holds the
            // logger name appended by the asynchronous overload.
            actionDelegate(new LogEventInfo((string)parameters[1], (string)parameters[0]));
        }
    }
}
