/*
 * Defines a function provider whose full type name is the one the converter tests expect a
 * converted command line function to report. It adds nothing of its own: both CreateDesigner
 * overloads hand straight to the SDK's FunctionDesigner constructors, one for a new function and
 * one for saved data.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Sdk.Core.BeltaroFunctionProvider;

namespace Lanmeno.Beltaro.Plugins.Utilities.CommandLine
{
    /// <summary>
    /// Stands in for the current Utilities plugin's command line function, which replaces the
    /// Beltaro 5 component "Lanmeno.Beltaro.Components.Utilities.CommandLine".
    /// </summary>
    public sealed class Provider : FunctionProvider
    {
        public override IFunctionDesigner CreateDesigner(IFunctionDesignerContext context) => new Designer(context);

        /// <summary>
        /// Used when a saved function is read back, so the designer takes everything from the data
        /// it is given.
        /// </summary>
        public override IFunctionDesigner CreateDesigner(IFunctionData data, IFunctionDesignerContext context) => new Designer(data, context);

        private sealed class Designer : FunctionDesigner
        {
            public Designer(IFunctionDesignerContext context) : base(context) { }

            public Designer(IFunctionData data, IFunctionDesignerContext context) : base(data, context) { }
        }
    }
}
