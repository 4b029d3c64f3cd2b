/*
 * A function provider whose two CreateDesigner overloads each return a
 * RunProcessPlaceholderDesigner, passing the function data when given and only the designer
 * context otherwise.
 */
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Sdk.Core.BeltaroFunctionProvider;

namespace Lanmeno.Beltaro.Convert.Api.Functions;

internal class RunProcessPlaceholder : FunctionProvider
{
    public override IFunctionDesigner CreateDesigner(IFunctionData data, IFunctionDesignerContext context)
        => new RunProcessPlaceholderDesigner(data, context);

    public override IFunctionDesigner CreateDesigner(IFunctionDesignerContext context)
        => new RunProcessPlaceholderDesigner(context);
}
