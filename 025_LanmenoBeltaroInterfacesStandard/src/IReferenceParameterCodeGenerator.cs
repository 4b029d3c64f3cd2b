/*
 * Contract that turns function data into a sequence of property id strings, leaving the choice to
 * each implementation.
 */
using System.Collections.Generic;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;

namespace Lanmeno.Beltaro.Interfaces.StandardComponent
{
    public interface IReferenceParameterCodeGenerator
    {
        IEnumerable<string> ReferencePropertyIds(IFunctionData data);
    }
}
