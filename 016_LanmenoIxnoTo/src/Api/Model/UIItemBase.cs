using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Controls;
using Lanmeno.Beltaro.AssemblyResolution;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.IxnoTo.Api.DragDrop;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Icons;

namespace Lanmeno.IxnoTo.Api.Model;

/// <summary>
/// This base class represents a domain item in the UI: it gives the item's name, icon, tree state
/// and property grid descriptors, mirrors the domain item's own changes as property changes, and
/// pastes, removes and drags the item through the <see cref="UIController"/>.
/// </summary>
public abstract class UIItem : INotifyPropertyChanged, ICustomTypeDescriptor, IDisposable
{
    /// <summary>
    /// The name of the Name property, both in the property grid and in the domain change events.
    /// </summary>
    protected const string NamePropertyDisplayName = "Name";

    /// <summary>
    /// The wrapped domain item; <see cref="UIItem{T}"/> reads it as its own item type.
    /// </summary>
    protected DomainItem domainItem;

    private ControlTemplate icon;
    private bool isExpanded;
    private bool isSelected;
    private bool isEditingName;
    private string editedName;

    protected UIItem(DomainItem domainItem, UIController controller)
    {
        this.domainItem = domainItem;
        Controller = controller;
        domainItem.PropertyChanged += DomainItem_PropertyChanged;
    }

    protected UIItem(DomainItem domainItem, UIController controller, AppIcon icon) : this(domainItem, controller)
    {
        this.icon = IconManager.GetIcon(icon);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    [Browsable(false)]
    public DomainItem DomainItem => domainItem;

    [Browsable(false)]
    public UIController Controller { get; }

    [Browsable(false)]
    public string Id => domainItem.Id;

    [DisplayName(NamePropertyDisplayName)]
    public virtual string Name
    {
        get => domainItem.Name;
        set
        {
            if (domainItem.Name == value)
                return;

            Controller.Do(() => domainItem.Name = value);
        }
    }

    [Browsable(false)]
    public string QualifiedPath => domainItem.QualifiedPath;

    /// <summary>
    /// The UI item of the domain parent, or null at the root.
    /// </summary>
    [Browsable(false)]
    public virtual UIItem Parent => domainItem.Parent == null ? null : Controller.Get(domainItem.Parent);

    [Browsable(false)]
    public virtual ControlTemplate Icon
    {
        get => icon;
        set
        {
            icon = value;
            NotifyPropertyChanged(nameof(Icon));
        }
    }

    [Browsable(false)]
    public virtual bool IsExpanded
    {
        get => isExpanded;
        set
        {
            if (isExpanded == value)
                return;

            isExpanded = value;
            NotifyPropertyChanged(nameof(IsExpanded));
        }
    }

    [Browsable(false)]
    public virtual bool IsSelected
    {
        get => isSelected;
        set
        {
            if (isSelected == value)
                return;

            isSelected = value;
            NotifyPropertyChanged(nameof(IsSelected));
        }
    }

    /// <summary>
    /// The name being typed while <see cref="IsEditingName"/> is true.
    /// </summary>
    [Browsable(false)]
    public string EditedName
    {
        get => editedName;
        set
        {
            editedName = value;
            NotifyPropertyChanged(nameof(EditedName));
        }
    }

    /// <summary>
    /// Starting an edit takes the current name as the edited name.
    /// </summary>
    [Browsable(false)]
    public bool IsEditingName
    {
        get => isEditingName;
        set
        {
            if (isEditingName == value)
                return;

            if (value)
                EditedName = Name;

            isEditingName = value;
            NotifyPropertyChanged(nameof(IsEditingName));
        }
    }

    /// <summary>
    /// The domain collection this item sits in, set by the <see cref="UIItemObservableCollection{UI, D}"/>
    /// that holds the item, or null once it is taken out.
    /// </summary>
    protected IList DomainContainerCollection { get; private set; }

    protected virtual bool CanRemove => true;

    protected virtual bool CanCut => true;

    protected virtual bool CanCopy => true;

    public bool IsNameValid(string name) => Resolver.Get<INameUtility>().IsNameValid(name, out _);

    /// <summary>
    /// Removes the domain item from its collection as one undoable change.
    /// </summary>
    public virtual void Remove()
    {
        if (!CanRemove)
            throw new InvalidOperationException($"\"{Name}\" cannot be removed.");

        Controller.Do(() => DomainContainerCollection.Remove(domainItem));
    }

    /// <summary>
    /// Pastes the domain item or plugin descriptor into or next to this item and returns the UI
    /// item that receives it. Items that accept nothing throw.
    /// </summary>
    public virtual UIItem Paste(object item, bool inFront, bool copy)
    {
        throw new InvalidOperationException($"\"{item?.GetType().Name}\" cannot be pasted into \"{Name}\".");
    }

    /// <summary>
    /// Whether the clipboard holds a cut or copied item that this item accepts.
    /// </summary>
    public bool CanPasteFromClipboard()
    {
        return ClipboardHelpers.GetData(typeof(CutCopyPasteWrapper).FullName) is CutCopyPasteWrapper wrapper
            && CanPaste(wrapper.Type)
            && wrapper.IsValidTargetItem(domainItem);
    }

    /// <summary>
    /// Pastes the cut or copied item on the clipboard after this item: a cut item is moved, a copied
    /// one copied.
    /// </summary>
    public UIItem PasteFromClipboard()
    {
        var wrapper = (CutCopyPasteWrapper)ClipboardHelpers.GetData(typeof(CutCopyPasteWrapper).FullName);
        wrapper.ValidateRequiredPlugins(Controller.PluginManager.Plugins);
        return Paste(wrapper.Item, false, !wrapper.Cut);
    }

    /// <summary>
    /// Wraps the domain item with the plugins it needs, for dragging it to this or another designer.
    /// </summary>
    public DragDropWrapper GetDragDropWrapper()
    {
        return new DragDropWrapper(domainItem, PluginWalker.GetRequiredPlugins(domainItem, Controller.PluginManager));
    }

    /// <summary>
    /// The nearest ancestor of type T, or null.
    /// </summary>
    public T GetParentOfType<T>() where T : UIItem
    {
        for (var parent = Parent; parent != null; parent = parent.Parent)
        {
            if (parent is T typedParent)
                return typedParent;
        }

        return null;
    }

    /// <summary>
    /// The UI items of all descendants of the domain item.
    /// </summary>
    public IEnumerable<UIItem> GetAllChildren()
    {
        return domainItem.GetDescendants().Select(descendant => Controller.Get(descendant));
    }

    public virtual void Dispose()
    {
        domainItem.PropertyChanged -= DomainItem_PropertyChanged;
    }

    internal void SetDomainContainerCollection(IList domainCollection)
    {
        DomainContainerCollection = domainCollection;
    }

    protected void NotifyPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected virtual bool CanPaste(Type item)
    {
        return false;
    }

    /// <summary>
    /// Called for each change of the domain item's own properties and collections; a single
    /// property change is raised as the property of the same name.
    /// </summary>
    protected virtual void ItemChanged(PropertyChangedEventArgsBase args)
    {
        if (args.IsSingleProperty)
            NotifyPropertyChanged(args.PropertyName);
    }

    /// <summary>
    /// A child collection of this item changed: when the current object left it, this item becomes
    /// the context instead.
    /// </summary>
    protected void HandleUICollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.OldItems != null && e.OldItems.Contains(Controller.CurrentObject))
            Controller.ClearCurrentObject(this);
    }

    /// <summary>
    /// Applies a change of a domain collection to the UI collection that mirrors it.
    /// </summary>
    protected void HandleDomainCollectionChanged<UI, D>(UIItemObservableCollection<UI, D> collection, CollectionPropertyChangedEventArgs args)
        where UI : UIItem where D : DomainItem
    {
        var e = args.EventArgs;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                for (var i = 0; i < e.NewItems.Count; i++)
                    collection.Insert(e.NewStartingIndex + i, Controller.Get<UI>((DomainItem)e.NewItems[i]));
                break;
            case NotifyCollectionChangedAction.Remove:
                for (var i = 0; i < e.OldItems.Count; i++)
                    collection.RemoveAt(e.OldStartingIndex);
                break;
            case NotifyCollectionChangedAction.Replace:
                for (var i = 0; i < e.NewItems.Count; i++)
                    collection[e.NewStartingIndex + i] = Controller.Get<UI>((DomainItem)e.NewItems[i]);
                break;
            case NotifyCollectionChangedAction.Move:
                collection.Move(e.OldStartingIndex, e.NewStartingIndex);
                break;
            case NotifyCollectionChangedAction.Reset:
                // A domain collection resets only when cleared.
                collection.Clear();
                break;
        }
    }

    /// <summary>
    /// The property grid rows: the browsable properties of the item's class.
    /// </summary>
    protected IEnumerable<PropertyDescriptor> GetBasePropertyDescriptors()
    {
        return TypeDescriptor.GetProperties(this, true).Cast<PropertyDescriptor>();
    }

    protected virtual IEnumerable<PropertyDescriptor> GetPropertyDescriptors()
    {
        return GetBasePropertyDescriptors();
    }

    private void DomainItem_PropertyChanged(PropertyChangedEventArgsBase args)
    {
        // Changes bubble up from the descendants; each UI item handles only its own item's.
        if (args.Owner == domainItem)
            ItemChanged(args);
    }

    #region ICustomTypeDescriptor

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() => new(GetPropertyDescriptors().ToArray());

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        => new(GetPropertyDescriptors().Where(descriptor => attributes == null || descriptor.Attributes.Contains(attributes)).ToArray());

    AttributeCollection ICustomTypeDescriptor.GetAttributes() => TypeDescriptor.GetAttributes(this, true);

    string ICustomTypeDescriptor.GetClassName() => TypeDescriptor.GetClassName(this, true);

    string ICustomTypeDescriptor.GetComponentName() => TypeDescriptor.GetComponentName(this, true);

    TypeConverter ICustomTypeDescriptor.GetConverter() => TypeDescriptor.GetConverter(this, true);

    EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() => TypeDescriptor.GetDefaultEvent(this, true);

    PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() => TypeDescriptor.GetDefaultProperty(this, true);

    object ICustomTypeDescriptor.GetEditor(Type editorBaseType) => TypeDescriptor.GetEditor(this, editorBaseType, true);

    EventDescriptorCollection ICustomTypeDescriptor.GetEvents() => TypeDescriptor.GetEvents(this, true);

    EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes) => TypeDescriptor.GetEvents(this, attributes, true);

    object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd) => this;

    #endregion
}
