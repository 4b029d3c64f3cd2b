/*
 * Declares a designer for the run-process placeholder function that adds nothing to the base
 * FunctionDesigner and only forwards its two constructors.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Sdk.Core;

namespace Lanmeno.Beltaro.Convert.Api.Functions
{
    #region Designer

    internal class RunProcessPlaceholderDesigner : Sdk.Core.BeltaroFunctionProvider.FunctionDesigner
    {
        /// <summary>
        /// Builds a designer from the context alone, with no function data.
        /// </summary>
        public RunProcessPlaceholderDesigner(IFunctionDesignerContext context)
            : base(context) { }

        /// <summary>
        /// Takes existing function data with the context and hands both to the base unchanged.
        /// </summary>
        public RunProcessPlaceholderDesigner(IFunctionData data, IFunctionDesignerContext context)
            : base(data, context) { }
    }

    #endregion
}
