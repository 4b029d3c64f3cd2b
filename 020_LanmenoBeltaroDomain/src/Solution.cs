using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Lanmeno.Beltaro.Domain
{
    /// <summary>
    /// Represents a Beltaro solution: the root of the solution configuration, holding the
    /// solution items and the settings.
    /// </summary>
    public class Solution : ItemContainer
    {
        private readonly Subject<PropertyChangedEventArgsBase> propertyChanges = new Subject<PropertyChangedEventArgsBase>();
        private readonly ReferenceManager referenceManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="Solution" /> class.
        /// </summary>
        public Solution()
            : this("Solution1")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Solution" /> class.
        /// </summary>
        /// <param name="name">The name of the solution.</param>
        /// <param name="id">The ID of the solution. Will be auto generated if not provided.</param>
        public Solution(string name, string id = null)
            : base(name, id)
        {
            Settings = new Settings();
            // Settings become children of the solution, so their changes bubble up to it and they
            // are found among its descendants.
            Settings.CollectionChanged += (x, y) => HandleCollectionChange(y, nameof(Settings));
            PropertyChanged += propertyChanges.OnNext;
            // Created last, so it subscribes to the change stream before anyone else can.
            referenceManager = new ReferenceManager(this);
        }

        /// <summary>
        /// Used by Copy. The items are copied as the solution reader adds them, under a loading
        /// context, so their references are only indexed until Copy points them at the copies. The
        /// settings keep their IDs, which expressions refer to them by.
        /// </summary>
        private Solution(Solution copyFrom, ref Dictionary<string, string> idMap)
            : this(copyFrom.Name)
        {
            idMap.Add(copyFrom.Id, Id);
            using (GetLoadingContext())
            {
                foreach (var setting in copyFrom.Settings)
                {
                    Settings.Add(new Setting(setting.Name, setting.TypeReference, setting.Value, setting.Secret, setting.Id));
                }
                foreach (var item in copyFrom.Items)
                {
                    Items.Add(item.Copy(ref idMap));
                }
            }
        }

        /// <summary>
        /// The settings of the solution.
        /// </summary>
        public Settings Settings { get; }

        /// <summary>
        /// Every property change made in the solution or any of its descendants.
        /// </summary>
        public IObservable<PropertyChangedEventArgsBase> PropertyChanges => propertyChanges.AsObservable();

        /// <summary>
        /// All processes in the solution, including those in folders and in the test project.
        /// </summary>
        public IEnumerable<Process> AllProcesses => GetDescendantsOfType<Process>();

        /// <summary>
        /// All services in the solution.
        /// </summary>
        public IEnumerable<Service> AllServices => GetDescendantsOfType<Service>();

        /// <summary>
        /// All custom types in the solution.
        /// </summary>
        public IEnumerable<CustomType> AllCustomTypes => GetDescendantsOfType<CustomType>();

        /// <summary>
        /// All folders in the solution. The test project is not a folder here, see <see cref="TestProject"/>.
        /// </summary>
        public IEnumerable<Folder> AllFolders => GetDescendantsOfType<Folder>().Where(f => !(f is TestProject));

        /// <summary>
        /// The test project of the solution, or null if the solution has none.
        /// </summary>
        public TestProject TestProject => Items.OfType<TestProject>().FirstOrDefault();

        /// <summary>
        /// Starts loading the solution. Until the returned context is disposed, changes keep the
        /// solution's reference index current, but references are not pushed to the items that
        /// hold them.
        /// </summary>
        /// <returns>The loading context, to be disposed when loading is complete.</returns>
        public IDisposable GetLoadingContext()
        {
            referenceManager.AllowUpdates = false;
            return Disposable.Create(() => referenceManager.AllowUpdates = true);
        }

        /// <summary>
        /// Re-reads the custom type and type property references of every item in the solution.
        /// </summary>
        public void RefreshTypeReferences()
        {
            referenceManager.RefreshTypeReferences(this);
        }

        /// <summary>
        /// Re-reads the data references of every item in the solution.
        /// </summary>
        public void RefreshDataReferences()
        {
            referenceManager.RefreshDataReferences(this);
        }

        /// <summary>
        /// Copies the solution with its items and settings; newId is ignored, the copy gets a new
        /// ID.
        /// </summary>
        internal override DomainItem Copy(ref Dictionary<string, string> idMap, string newId = null)
        {
            return new Solution(this, ref idMap);
        }
    }
}
