using System.ComponentModel;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.IxnoTo.Api.CustomTypes;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Icons;

namespace Lanmeno.IxnoTo.Api.Model;

/// <summary>
/// UI item for a domain item that runs a sequence of functions (a process, a service event or an
/// execution path): it mirrors the functions and takes pasted or dropped ones.
/// </summary>
public abstract class FunctionContainer<T> : UIItem<T>
    where T : Domain.FunctionContainer
{
    private UIItemObservableCollection<Function, Domain.Function> functions;

    protected FunctionContainer(T domainItem, UIController controller) : base(domainItem, controller)
    {
    }

    protected FunctionContainer(T domainItem, UIController controller, AppIcon icon) : base(domainItem, controller, icon)
    {
    }

    /// <summary>
    /// The UI items of the functions, built on first access and then kept in step with them.
    /// </summary>
    [Browsable(false)]
    public UIItemObservableCollection<Function, Domain.Function> Functions =>
        functions ??= new UIItemObservableCollection<Function, Domain.Function>(
            DomainItem.Functions.Select(f => Controller.Get<Function>(f)), HandleUICollectionChanged, DomainItem.Functions);

    /// <summary>
    /// Pastes before the first or after the last function, through that function's own paste. With
    /// no functions yet, the function made from the item (a copy or the moved function, or a new
    /// function for a custom type, process, service function or plugin function) becomes the first.
    /// </summary>
    public override UIItem Paste(object item, bool inFront, bool copy)
    {
        if (Functions.Count > 0)
            return inFront ? Functions[0].Paste(item, true, copy) : Functions[Functions.Count - 1].Paste(item, false, copy);

        var solution = DomainItem.GetSolution();
        var function = item switch
        {
            Domain.Function existingFunction => copy ? (Domain.Function)existingFunction.Copy() : existingFunction,
            Domain.CustomType customType => Domain.Function.CreateNew(
                CustomTypeReflection.FindCustomType(Controller.PluginManager.Types.Select(d => d.Type)),
                solution, new object[] { customType.ToCustomTypeReference() }),
            Domain.Process process => Domain.Function.CreateNew(
                RunProcessHelpers.FindType(Controller.PluginManager.Functions.Select(f => f.Type)),
                solution, new object[] { ProcessReference.Create(process) }),
            Domain.ServiceFunction serviceFunction => Domain.Function.CreateNew(
                RunServiceFunctionHelpers.FindType(Controller.PluginManager.Functions.Select(f => f.Type)),
                solution, new object[] { ServiceFunctionReference.Create(serviceFunction) }),
            ItemDescriptor itemDescriptor => Domain.Function.CreateNew(itemDescriptor.Type, null, null),
            _ => null
        };

        if (function == null)
            return base.Paste(item, inFront, copy);

        Controller.Do(() =>
        {
            if (item is Domain.Function && !copy)
                Controller.Get(function).Remove();
            else if (item is not Domain.Function)
                function.Name = item is ItemDescriptor itemDescriptor ? itemDescriptor.Name : ((DomainItem)item).Name;

            DomainItem.Functions.Add(function);
            NameHelpers.FixDuplicateNames(function, (DomainItem as Domain.ProcessBase ?? GetParentOfType<ProcessBase>().DomainItem));
        });

        var newItem = Controller.Get(function);
        Controller.HandleNewObject(newItem);
        return newItem;
    }

    protected override bool CanPaste(Type item)
    {
        return item == typeof(Domain.Function);
    }

    protected override void ItemChanged(PropertyChangedEventArgsBase args)
    {
        base.ItemChanged(args);

        if (functions != null && args.PropertyName == nameof(DomainItem.Functions) && args.IsCollectionProperty)
            HandleDomainCollectionChanged(functions, args.AsCollectionPropertyChangedEventArgs());
    }
}
