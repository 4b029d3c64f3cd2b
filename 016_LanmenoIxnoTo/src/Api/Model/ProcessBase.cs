using System.ComponentModel;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.IxnoTo.Icons;

namespace Lanmeno.IxnoTo.Api.Model;

/// <summary>
/// UI item for a process or a service event: a function sequence with parameters and a result.
/// </summary>
public abstract class ProcessBase : FunctionContainer<Domain.ProcessBase>
{
    protected ProcessBase(Domain.ProcessBase domainItem, UIController controller, AppIcon icon)
        : base(domainItem, controller, icon)
    {
        Parameters = new ProcessBaseParameter(this, false);
        Result = new ProcessBaseParameter(this, true);
    }

    /// <summary>
    /// The parameters, selected and edited from the process control's header.
    /// </summary>
    [Browsable(false)]
    public ProcessBaseParameter Parameters { get; }

    /// <summary>
    /// The result, selected and edited from the process control's header.
    /// </summary>
    [Browsable(false)]
    public ProcessBaseParameter Result { get; }

    [Browsable(false)]
    public string WebQualifiedPath => DomainItem.GetWebQualifiedPath();

    /// <summary>
    /// All functions, including those within the execution paths of other functions.
    /// </summary>
    [Browsable(false)]
    public IEnumerable<Function> AllFunctions => DomainItem.AllFunctions.Select(f => Controller.Get<Function>(f));
}
