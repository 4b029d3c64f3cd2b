using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.Utilities;

namespace Lanmeno.Beltaro.Components.Standard.UpdaterSetValue
{
    /// <summary>
    /// Brings saved set-value data to the current version.
    /// </summary>
    public class SetValueFunctionUpdater : IFunctionUpdater
    {
        public static SetValueFunctionUpdater Instance { get; } = new SetValueFunctionUpdater();

        private SetValueFunctionUpdater() { }

        public string CurrentVersion => "2017-01-01";

        /// <summary>
        /// Data of the current version needs no update, so false is returned with no data, as
        /// SetValue.TryUpdateToLatestVersion passes the result on to callers that use the data only
        /// on true. Older data keeps its Target and Source as they are and is stamped with the
        /// current version.
        /// </summary>
        public bool TryUpdate(IFunctionData data, IUpdateContext context, out IFunctionData updatedData)
        {
            if (data.Version == CurrentVersion)
            {
                updatedData = null;
                return false;
            }

            var functionData = new FunctionData { Output = data.Output, Version = CurrentVersion };
            functionData.Properties.AddRange(data.Properties.Values);
            functionData.ExecutionPaths.AddRange(data.ExecutionPaths.Values);
            updatedData = functionData;
            return true;
        }
    }
}
