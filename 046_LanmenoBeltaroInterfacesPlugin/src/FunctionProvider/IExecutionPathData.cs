using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider
{
    /// <summary>
    /// The persisted state of one execution path of a function.
    /// </summary>
    public interface IExecutionPathData
    {
        string Id { get; }

        string Name { get; }

        ITypeReference Result { get; }

        int Order { get; }

        IterationHint IterationHint { get; }

        bool ConstitutesControlFlow { get; }
    }
}
