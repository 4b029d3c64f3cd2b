/*
 * Creates and caches one UI wrapper per domain item, keyed by the domain item's Id. Callers look
 * items up through the DomainItem indexer, which builds the matching UIItem subclass on first
 * request and returns the cached instance after that. Every created wrapper gets the shared
 * UIController. Removing or clearing entries disposes the wrappers, so the cache owns their
 * lifetime.
 */
using System;
using System.Collections.ObjectModel;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api
{
    internal class UIItemCache : KeyedCollection<string, UIItem>
    {
        readonly UIController controller;

        public UIItemCache(UIController controller)
        {
            this.controller = controller;
        }

        /// <summary>
        /// Lazy lookup: a known Id returns the cached wrapper, while an unknown Id creates, stores
        /// and returns a new one, so repeated calls for the same domain item give the same UIItem.
        /// </summary>
        public UIItem this[DomainItem item]
        {
            get
            {
                if (Contains(item.Id))
                    return base[item.Id];
                else
                    return AddNewItem(item);
            }
        }

        /// <summary>
        /// The key must match the domain item's Id used by the indexer, or cached wrappers would
        /// never be found again.
        /// </summary>
        protected override string GetKeyForItem(UIItem item)
        {
            return item.Id;
        }

        /// <summary>
        /// Disposes the wrapper before the base class drops it, because once it leaves the
        /// collection nothing here can reach it.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            if (index < Count)
                this[index]?.Dispose();
            base.RemoveItem(index);
        }

        /// <summary>
        /// Every wrapper is disposed before the entries are cleared.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (UIItem item in this)
                item?.Dispose();
            base.ClearItems();
        }

        /// <summary>
        /// A null item yields null and nothing is cached.
        /// </summary>
        private UIItem AddNewItem(DomainItem item)
        {
            if (item == null)
                return null;

            UIItem result;

            // Each supported domain type maps to its wrapper, and Domain.ServiceEvent maps to
            // Model.Event. Any other domain type throws, so a new domain type needs a branch here.
            if (item is Domain.CustomType)
                result = new Model.CustomType(item as Domain.CustomType, controller);
            else if (item is Domain.CustomTypeProperty)
                result = new Model.CustomTypeProperty(item as Domain.CustomTypeProperty, controller);
            else if (item is Domain.ExecutionPath)
                result = new Model.ExecutionPath(item as Domain.ExecutionPath, controller);
            else if (item is Domain.TestProject)
                result = new Model.TestProject(item as Domain.TestProject, controller);
            else if (item is Domain.Folder)
                result = new Model.Folder(item as Domain.Folder, controller);
            else if (item is Domain.Function)
                result = new Model.Function(item as Domain.Function, controller);
            else if (item is Domain.Process)
                result = new Model.Process(item as Domain.Process, controller);
            else if (item is Domain.Service)
                result = new Model.Service(item as Domain.Service, controller);
            else if (item is Domain.ServiceEvent)
                result = new Model.Event(item as Domain.ServiceEvent, controller);
            else if (item is Domain.ServiceFunction)
                result = new Model.ServiceFunction(item as Domain.ServiceFunction, controller);
            else if (item is Domain.Setting)
                result = new Model.Setting(item as Domain.Setting, controller);
            else
                throw new Exception($"Cannot create object from type [{item.GetType().FullName}].");

            // Adding keys the wrapper by its Id through GetKeyForItem. KeyedCollection throws on a
            // duplicate key.
            Add(result);
            return result;
        }
    }
}
