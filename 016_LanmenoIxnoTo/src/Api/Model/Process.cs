/*
 * Wraps a domain process for the designer and exposes its process type and single-instance flag.
 * Each setter ignores a value equal to the current one and otherwise writes it to the domain
 * process inside the controller's Do.
 */
using Lanmeno.Beltaro.Domain;
using Lanmeno.IxnoTo.Icons;

namespace Lanmeno.IxnoTo.Api.Model;

/// <summary>
/// UI item for a domain process, called a function in the designer.
/// </summary>
public class Process : ProcessBase, IInPlaceNameEditorItem
{
    internal Process(Domain.Process domainItem, UIController controller)
        : base(domainItem, controller, AppIcon.Process)
    {
    }

    /// <summary>
    /// The cast holds because the constructor receives a Domain.Process.
    /// </summary>
    private Domain.Process DomainProcess => (Domain.Process)DomainItem;

    public ProcessType ProcessType
    {
        get => DomainProcess.ProcessType;
        set
        {
            // An unchanged value returns here, so Do is not called.
            if (DomainProcess.ProcessType == value)
                return;

            Controller.Do(() => DomainProcess.ProcessType = value);
        }
    }

    public bool SingleInstance
    {
        get => DomainProcess.SingleInstance;
        set
        {
            if (DomainProcess.SingleInstance == value)
                return;

            Controller.Do(() => DomainProcess.SingleInstance = value);
        }
    }
}
