/*
 * Builds a folder node for the type option tree, filling its children recursively from item
 * descriptors and swapping its icon as it expands or collapses. Every public constructor chains to
 * the private one, which creates the child collection and sets the icon pair. The descriptor
 * constructors then add sub-folders and leaf nodes, and the collection handler links each added
 * child back to this node as its Parent.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Icons;

namespace Lanmeno.IxnoTo.Api.Controls.TypeOptionControl.ViewModel;

internal class ComplexNodeViewModel : NodeViewModel
{
    private static readonly ControlTemplate expandedFolderIcon;
    private static readonly ControlTemplate collapsedFolderIcon;
    private readonly ControlTemplate collapsedIcon;
    private readonly ControlTemplate expandedIcon;
    private ControlTemplate icon;

    /// <summary>
    /// Defaults to the shared folder icons: open when expanded, closed when collapsed.
    /// </summary>
    public ComplexNodeViewModel(string name = null) : this(name, collapsedFolderIcon, expandedFolderIcon)
    {
    }

    public ComplexNodeViewModel(string name, IEnumerable<ItemDescriptorInfo> descriptors, ControlTemplate icon) : this(name, icon)
    {
        AddChildItems(name, descriptors);    // recursively adds items
    }

    public ComplexNodeViewModel(string name, IEnumerable<ItemDescriptorInfo> descriptors) : this(name, collapsedFolderIcon, expandedFolderIcon)
    {
        AddChildItems(name, descriptors);    // recursively adds items
    }

    /// <summary>
    /// Uses one template for both states, so expanding or collapsing leaves the icon unchanged.
    /// </summary>
    public ComplexNodeViewModel(string name, ControlTemplate icon) : this(name, icon, icon)
    {
    }

    private ComplexNodeViewModel(string name, ControlTemplate collapsedIcon, ControlTemplate expandedIcon) : base(name, name, null)
    {
        Children = new ObservableCollection<NodeViewModel>();
        // Subscribing here, before the chained constructors call AddChildItems, ensures every
        // child added there gets its Parent set.
        Children.CollectionChanged += Children_CollectionChanged;

        // Set the icons 
        this.collapsedIcon = collapsedIcon;
        this.expandedIcon = expandedIcon;
        // Going through the overriding setter also assigns Icon the collapsed template, so Icon
        // has a value from construction onward.
        IsExpanded = false;
    }

    /// <summary>
    /// Runs once before the first instance is built, so the default folder templates exist when
    /// constructors chain to them.
    /// </summary>
    static ComplexNodeViewModel()
    {
        // Set default icons
        expandedFolderIcon = IconManager.GetIcon(AppIcon.OpenFolder);
        collapsedFolderIcon = IconManager.GetIcon(AppIcon.ClosedFolder);
    }

    public ObservableCollection<NodeViewModel> Children { get; }

    public override bool IsExpanded
    {
        get => base.IsExpanded;
        set
        {
            base.IsExpanded = value;
            Icon = value ? expandedIcon : collapsedIcon;
        }
    }

    public ControlTemplate Icon
    {
        get => icon;
        private set
        {
            if (icon == value) return;
            // Change notification fires only when the template reference differs.
            icon = value; OnPropertyChanged(nameof(Icon));
        }
    }

    private void AddChildItems(string name, IEnumerable<ItemDescriptorInfo> descriptors)
    {
        // Get an return descriptor items matching given item name
        var matchingDescriptors = descriptors.GetByName(name);

        // Add new folders
        var folderNames = matchingDescriptors.GetUniqueNames().OrderBy(s => s);
        // Each unique name becomes a sub-folder built from the same matching set, which recurses
        // through AddChildItems; folders left with no children are dropped.
        foreach (var fullName in folderNames)
        {
            var item = new ComplexNodeViewModel(fullName, matchingDescriptors);
            if (item.Children.Any())
                Children.Add(item);
        }

        // Add items
        var validItems = matchingDescriptors
                                    .GetEmpty()                         // descriptors with no children
                                    .Where(i => i.Descriptor.IsVisible) // get only visible items
                                    .OrderBy(i => i.Descriptor.Name);   // order by name
        // Leaf items are added after all folders, so folders list first, each group in name order.
        foreach (var item in validItems)
            Children.Add(new SimpleNodeViewModel(item.Descriptor as TypeItemDescriptor));
    }

    private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Only additions are handled; other actions leave Parent values unchanged.
        if (e.Action != NotifyCollectionChangedAction.Add) return;

        foreach (var newItem in e.NewItems.Cast<NodeViewModel>())
        {
            newItem.Parent = this;
        }
    }
}
