using System.ComponentModel;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.IxnoTo.Api.Editors.ProcessParameterEditor;
using Lanmeno.Wpf.PropertyGrid.Metadata;

namespace Lanmeno.IxnoTo.Api.Model;

/// <summary>
/// UI item for the parameters or the result of a process or service event: its type, edited in the
/// process parameter editor. It wraps the process's domain item, so it shares the process's Id.
/// </summary>
public class ProcessBaseParameter : UIItem<Domain.ProcessBase>
{
    private readonly bool isResult;

    internal ProcessBaseParameter(ProcessBase processBase, bool isResult)
        : base(processBase.DomainItem, processBase.Controller)
    {
        ProcessBase = processBase;
        this.isResult = isResult;
    }

    [Browsable(false)]
    public ProcessBase ProcessBase { get; }

    [ReadOnly(true)]
    public override string Name => isResult ? "Result" : "Parameters";

    [Browsable(false)]
    public override UIItem Parent => ProcessBase;

    /// <summary>
    /// The ID by which data references refer to the parameters or the result.
    /// </summary>
    [Browsable(false)]
    public string ReferenceId => isResult ? DomainItem.ResultId : DomainItem.ParametersId;

    /// <summary>
    /// A result may be of one specific type; parameters are always named fields.
    /// </summary>
    [Browsable(false)]
    public bool AllowSpecificType => isResult;

    [DisplayName("Fields")]
    [PropertyEditor(typeof(ProcessParameterEditor))]
    public ITypeReference TypeReference
    {
        get => isResult ? DomainItem.Result : DomainItem.Parameters;
        set
        {
            if (isResult)
                Controller.Do(() => DomainItem.Result = value);
            else
                Controller.Do(() => DomainItem.Parameters = value);
        }
    }

    protected override bool CanRemove => false;

    protected override void ItemChanged(PropertyChangedEventArgsBase args)
    {
        if (args.PropertyName == (isResult ? nameof(Domain.ProcessBase.Result) : nameof(Domain.ProcessBase.Parameters)))
            NotifyPropertyChanged(nameof(TypeReference));
    }
}
