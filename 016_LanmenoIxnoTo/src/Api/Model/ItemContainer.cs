using System.Collections.Specialized;
using System.ComponentModel;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Helpers.CustomType;
using Lanmeno.IxnoTo.Icons;

namespace Lanmeno.IxnoTo.Api.Model;

/// <summary>
/// UI item for a domain item that holds solution items (the solution and its folders): it mirrors
/// their items, creates new ones and takes pasted or dropped ones.
/// </summary>
public abstract class ItemContainer<T> : UIItem<T>
    where T : Domain.ItemContainer
{
    private UIItemObservableCollection<UIItem, DomainItem> items;

    protected ItemContainer(T domainItem, UIController controller, AppIcon icon) : base(domainItem, controller, icon)
    {
    }

    /// <summary>
    /// The UI items of the domain items, built on first access and then kept in step with them.
    /// </summary>
    [Browsable(false)]
    public UIItemObservableCollection<UIItem, DomainItem> Items =>
        items ??= new UIItemObservableCollection<UIItem, DomainItem>(
            DomainItem.Items.Select(i => Controller.Get(i)), HandleUICollectionChanged, DomainItem.Items);

    public Process AddProcess() => Add<Process>(CreateNewProcess());

    public Folder AddFolder() => Add<Folder>(new Domain.Folder(NameBuilder.GetUniqueName<Domain.Folder>("Folder", DomainItem, false, false)));

    public CustomType AddCustomType() => Add<CustomType>(new Domain.CustomType(NameBuilder.GetUniqueName<Domain.CustomType>("Type", DomainItem, false, false)));

    public Service AddService(ItemDescriptor serviceDescriptor) =>
        Add<Service>(new Domain.Service(NameBuilder.GetUniqueName<Domain.Service>(serviceDescriptor.Name, DomainItem, false, true), serviceDescriptor.Type));

    /// <summary>
    /// Creates custom types from sample data (JSON, JSON schema, XML, XSD) through the type importer
    /// and adds them here as one change; a name that two imported types share is seeded.
    /// </summary>
    public CustomType[] ImportCustomType(string desiredName, string data)
    {
        var customTypes = TypeImportHelpers.CreateFromData(desiredName, data,
            (name, allowNameWithoutSeed) => NameBuilder.GetUniqueName<Domain.CustomType>(name, DomainItem, false, allowNameWithoutSeed));

        Controller.Do(() =>
        {
            foreach (var customType in customTypes)
            {
                if (DomainItem.Items.OfType<Domain.CustomType>().Any(c => c.Name == customType.Name))
                    customType.Name = NameBuilder.GetUniqueName<Domain.CustomType>(customType.Name, DomainItem, false, false);

                DomainItem.Items.Add(customType);
            }
        });

        return customTypes.Select(c => Controller.Get<CustomType>(c)).ToArray();
    }

    /// <summary>
    /// Adds the dropped process, folder, service or custom type here: a copy of it, or the item
    /// itself moved from its place, renamed if its name is taken here.
    /// </summary>
    public override UIItem Paste(object item, bool inFront, bool copy)
    {
        if (item is not DomainItem itemToPaste || !CanPaste(item.GetType()))
            return base.Paste(item, inFront, copy);

        Controller.Do(() =>
        {
            if (copy)
                itemToPaste = itemToPaste.Copy();
            else
                Controller.Get(itemToPaste).Remove();

            itemToPaste.Name = NameHelpers.GetUniqueName(itemToPaste, DomainItem);
            DomainItem.Items.Add(itemToPaste);
        });

        return Controller.Get(itemToPaste);
    }

    protected override bool CanPaste(Type item)
    {
        return typeof(Domain.Process).IsAssignableFrom(item) || typeof(Domain.Folder).IsAssignableFrom(item)
            || typeof(Domain.Service).IsAssignableFrom(item) || typeof(Domain.CustomType).IsAssignableFrom(item);
    }

    protected virtual Domain.Process CreateNewProcess()
    {
        return new Domain.Process(NameBuilder.GetUniqueName<Domain.Process>("Function", DomainItem, false, false));
    }

    /// <summary>
    /// Called when items are added or removed; a container opens when it receives items.
    /// </summary>
    protected virtual void SetExpandedState(bool hasChildren)
    {
        if (hasChildren)
            IsExpanded = true;
    }

    protected override void ItemChanged(PropertyChangedEventArgsBase args)
    {
        base.ItemChanged(args);

        if (args.PropertyName == nameof(DomainItem.Items) && args.IsCollectionProperty)
        {
            if (items != null)
                HandleDomainCollectionChanged(items, args.AsCollectionPropertyChangedEventArgs());

            SetExpandedState(DomainItem.Items.Any());
        }
    }

    /// <summary>
    /// Test processes (setup, teardown, test) brought here from the test project become plain
    /// functions, directly or inside an added folder.
    /// </summary>
    protected void UpdateAnyTestFunctionsCopiedFromTestProject(NotifyCollectionChangedEventArgs args)
    {
        if (args.Action != NotifyCollectionChangedAction.Add)
            return;

        var processes = args.NewItems.OfType<DomainItem>()
            .SelectMany(item => item is Domain.Process process ? [process] : item.GetDescendantsOfType<Domain.Process>());

        foreach (var process in processes.Where(p => p.ProcessType != ProcessType.Function))
            process.ProcessType = ProcessType.Function;
    }

    private TItem Add<TItem>(DomainItem item) where TItem : UIItem
    {
        Controller.Do(() => DomainItem.Items.Add(item));
        return Controller.Get<TItem>(item);
    }
}
