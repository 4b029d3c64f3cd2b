/*
 * Wraps the domain solution at the root of the UI tree, keeping its .solution file on disk in line
 * with its Name and mirroring its settings as an observable collection. A rename first makes sure
 * no other solution file would be overwritten; the file itself is moved when the domain reports
 * the name change. Processes, custom types and the test project are handed out as controller
 * wrappers. The expanded state of folders and services can be captured and restored by ID so the
 * tree can be rebuilt. The solution cannot be removed, cut or copied.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.IxnoTo.Api.Model;

public class Solution : ItemContainer<Domain.Solution>, IInPlaceNameEditorItem
{
    internal Solution(Domain.Solution domainItem, UIController controller) : base(domainItem, controller,
        AppIcon.Solution)
    {
        Settings =
            new UIItemObservableCollection<Setting, Domain.Setting>(
                DomainItem.Settings.Select(s => Controller.Get<Setting>(s)), HandleUICollectionChanged,
                DomainItem.Settings);
    }

    public override string Name
    {
        get => base.Name;
        set
        {
            if (Name == value)
                return;

            // Attempt to rename now to keep bindings in sync with the file system
            if (File.Exists(FilePath))
            {
                // When DirectoryPath is empty, FilePath is empty too, File.Exists returns false
                // and this check is skipped.
                var newFilePath = BuildFilePath(value);

                // Only check for name clashes if we're expecting them.
                if (!FilePath.Equals(newFilePath, System.StringComparison.InvariantCultureIgnoreCase) &&
                    File.Exists(newFilePath))
                {
                    throw new SolutionRenameException(
                        $"A solution named \"{value}\" already exists in folder \"{DirectoryPath}\".");
                }
            }

            // The file move is done in HandleNameChanged, on the domain's name-change
            // notification.
            base.Name = value;
        }
    }

    [Browsable(false)]  // The name here will be in the path.
    public string FilePath => BuildFilePath(Name);

    [Browsable(false)]
    public string DirectoryPath { get; set; }

    public UIItemObservableCollection<Setting, Domain.Setting> Settings { get; }

    /// <summary>
    /// The projection runs again on each enumeration, so it always reflects the current domain
    /// processes.
    /// </summary>
    public IEnumerable<Process> AllProcesses => DomainItem.AllProcesses.Select(p => Controller.Get<Process>(p));

    public IEnumerable<CustomType> AllCustomTypes =>
        DomainItem.AllCustomTypes.Select(c => Controller.Get<CustomType>(c));

    public TestProject TestProject => Controller.Get<TestProject>(DomainItem.TestProject);

    /// <summary>
    /// Bindings can check this before reading TestProject.
    /// </summary>
    [Browsable(false)]
    public bool HasTestProject => DomainItem.TestProject != null;

    [Browsable(false)]
    public override bool IsExpanded => true; // Always expanded.

    private bool hasDependencyUpdates;

    [Browsable(false)]
    public bool HasDependencyUpdates
    {
        get => hasDependencyUpdates;
        set
        {
            // There is no equality check, so every assignment raises a notification.
            hasDependencyUpdates = value;

            NotifyPropertyChanged(nameof(HasDependencyUpdates));
        }
    }

    protected override bool CanRemove => false;

    protected override bool CanCut => false;

    protected override bool CanCopy => false;

    /// <summary>
    /// Returns a set of IDs of all child items that are visible in the solution tree and are expanded, i.e. if the solution were to be collapsed and expanded, all child items would be displayed as expanded.
    /// </summary>
    public HashSet<string> GetExpandedItems()
    {
        // Only folders and services count, including TestProject, which derives from Folder; an
        // expanded folder with ID "a" and a collapsed service "b" give the set {"a"}.
        return new HashSet<string>(GetAllChildren().Where(child => IsSolutionStructureExpandableItem(child) && child.IsExpanded).Select(child => child.Id));
    }

    /// <summary>
    /// Re-expands solution tree items that have IDs contained in the specified set.
    /// </summary>
    public void SetExpandedItems(HashSet<string> expandedIds)
    {   
        // The join keeps only children whose ID is in the set; IDs with no matching child are
        // ignored, and items that are not in the set are left as they are rather than collapsed.
        var childrenToExpand = GetAllChildren()
            .Join(expandedIds, child => child.Id, expandedId => expandedId, (child, expandedId) => (child, expandedId))
            .Where(a => IsSolutionStructureExpandableItem(a.child))
            .Select(a => a.child);

        foreach (var child in childrenToExpand)
        {
            child.IsExpanded = true;
        }
    }

    public void AddSetting(string name, ITypeReference typeReference, string value, bool secret)
    {
        Controller.Do(() =>
        {
            // The setting is built and added inside one Controller.Do call, so both happen as a
            // single operation.
            var setting = new Domain.Setting { Name = name, TypeReference = typeReference, Value = value, Secret = secret };
            DomainItem.Settings.Add(setting);
        });
    }

    public TestProject AddTestProject()
    {
        var testProject = new Domain.TestProject("TestProject", (string)null);
        // The Items change reaches ItemChanged, which raises HasTestProject.
        Controller.Do(() => DomainItem.Items.Add(testProject));
        return Controller.Get<TestProject>(testProject);
    }

    // Solutions cannot be removed.
    public override void Remove()
    {
        // Always throws; CanRemove is false as well.
        throw new System.Exception("A solution cannot be deleted.");
    }

    protected override void ItemChanged(Domain.PropertyChangedEventArgsBase args)
    {
        bool TestProjectAdded(NotifyCollectionChangedEventArgs collectionChangedEventArgs)
        {
            return collectionChangedEventArgs.Action == NotifyCollectionChangedAction.Add &&
                   collectionChangedEventArgs.NewItems.OfType<Domain.TestProject>().Any();
        }

        bool TestProjectRemoved(NotifyCollectionChangedEventArgs collectionChangedEventArgs)
        {
            return collectionChangedEventArgs.Action == NotifyCollectionChangedAction.Remove &&
                   collectionChangedEventArgs.OldItems.OfType<Domain.TestProject>().Any();
        }

        base.ItemChanged(args);

        if (args.PropertyName == NamePropertyDisplayName && args.IsSingleProperty)
        {
            HandleNameChanged(args.AsSinglePropertyChangedEventArgs());
        }
        
        if (args.PropertyName == nameof(DomainItem.Settings) && args.IsCollectionProperty)
        {
            HandleDomainCollectionChanged(Settings, args.AsCollectionPropertyChangedEventArgs());
        }

        if (args.PropertyName == nameof(DomainItem.Items) && args.IsCollectionProperty)
        {
            var collectionChangedEventArgs = args.AsCollectionPropertyChangedEventArgs().EventArgs;

            // UpdateAnyTestFunctionsCopiedFromTestProject is skipped only when a test project was
            // added; every other Items change, including removal of a test project, goes through
            // it.
            var testProjectAdded = TestProjectAdded(collectionChangedEventArgs);
            if (testProjectAdded || TestProjectRemoved(collectionChangedEventArgs))
            {
                NotifyPropertyChanged(nameof(HasTestProject));
            }

            if (!testProjectAdded)
            {
                UpdateAnyTestFunctionsCopiedFromTestProject(collectionChangedEventArgs);
            }
        }
    }

    private void HandleNameChanged(Domain.SinglePropertyChangedEventArgs args)
    {
        // The old path is built from the previous name and the new path from the current Name. If
        // no file exists under the old name, for example before the first save or with no
        // DirectoryPath, nothing moves.
        var oldFilePath = BuildFilePath((string)args.OldValue);
        if (File.Exists(oldFilePath))
        {
            File.Move(oldFilePath, FilePath);
        }
    }

    private string BuildFilePath(string solutionName)
    {
        // For DirectoryPath "work" and name "Shop" the result is "work/Shop.solution", joined with
        // the platform's separator.
        return !string.IsNullOrEmpty(DirectoryPath) ? Path.Combine(DirectoryPath, solutionName + ".solution") : string.Empty;
    }

    private static bool IsSolutionStructureExpandableItem(UIItem item)
    {
        return item is Folder || item is Service;
    }

    /// <summary>
    /// Derives from InvalidOperationException, so callers that catch that type also catch a name
    /// clash.
    /// </summary>
    public class SolutionRenameException : System.InvalidOperationException
    {
        internal SolutionRenameException(string message) : base(message)
        {
        }
    }
}
