/*
 * Keeps an index of every reference that the reference holders in a solution carry, one list per
 * reference kind, with each entry paired with its holder. The index is kept current from the
 * solution's property-change stream. Each change first re-indexes the affected holders by removing
 * and re-adding their entries. When AllowUpdates is true, the change is then also pushed outward:
 * removed targets mark matching references invalid, and added or changed targets hand fresh
 * references to every holder that points at them. Matching is by Id first, then by QualifiedPath
 * for invalid entries, so a broken reference can be reconnected when an equivalent item appears
 * again.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Interfaces.Plugin;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.Beltaro.Domain;

/// <summary>
/// Every update goes through the holder's own Update…Reference methods, passing both the new value
/// and the old one; the lists here only locate which holders to call.
/// </summary>
internal class ReferenceManager
{
    /// <summary>
    /// The solution whose AllProcesses, AllServices and descendants are searched when a holder's
    /// own references are re-resolved.
    /// </summary>
    private readonly Solution solution;

    /// <summary>
    /// The six lists together form the index. Remove clears a holder from all of them and Add fills
    /// all of them again, so a holder's entries stay in step with what it currently reports.
    /// </summary>
    private readonly List<ReferenceWrapper<IReference>> dataReferences = [];
    private readonly List<ReferenceWrapper<ProcessReference>> processReferences = [];
    private readonly List<ReferenceWrapper<ServiceFunctionReference>> serviceFunctionReferences = [];
    private readonly List<ReferenceWrapper<ICustomTypeReference>> customTypeReferences = [];
    private readonly List<ReferenceWrapper<TypePropertyReference>> propertyReferences = [];
    private readonly List<ReferenceWrapper<ServiceReference>> serviceReferences = [];

    /// <summary>
    /// Subscribing here means the manager reacts to every property change from construction onward.
    /// Updates are allowed by default, so the full Update path runs unless a caller turns it off.
    /// </summary>
    public ReferenceManager(Solution solution)
    {
        this.solution = solution;
        AllowUpdates = true;
        solution.PropertyChanges.Subscribe(HandlePropertyChange);
    }

    /// <summary>
    /// When false, changes only re-index holders and nothing is pushed to them; the Refresh methods
    /// can then rebuild lists from scratch.
    /// </summary>
    public bool AllowUpdates { get; set; }

    /// <summary>
    /// Rebuilds only the custom type and type-property lists by walking every holder in the given
    /// solution. Each holder's entries are removed before its current ones are added, so repeated
    /// calls do not create duplicates.
    /// </summary>
    public void RefreshTypeReferences(Solution solution)
    {
        foreach (IReferenceHolder item in GetAllReferenceHolders(solution))
        {
            RemoveReferences(customTypeReferences, item);
            customTypeReferences.AddRange(item.GetCustomTypeReferences().Select(x => new ReferenceWrapper<ICustomTypeReference> { Reference = x, Holder = item }));

            RemoveReferences(propertyReferences, item);
            propertyReferences.AddRange(item.GetCustomTypePropertyReferences().Select(x => new ReferenceWrapper<TypePropertyReference> { Reference = x, Holder = item }));
        }
    }

    /// <summary>
    /// Same pattern as RefreshTypeReferences, limited to data references.
    /// </summary>
    public void RefreshDataReferences(Solution solution)
    {
        foreach (IReferenceHolder item in GetAllReferenceHolders(solution))
        {
            RemoveReferences(dataReferences, item);
            dataReferences.AddRange(item.GetDataReferences().Select(x => new ReferenceWrapper<IReference> { Reference = x, Holder = item }));

        }
    }

    /// <summary>
    /// Routes each change either to the full update or to index-only collection, depending on
    /// AllowUpdates at the moment the event arrives.
    /// </summary>
    private void HandlePropertyChange(PropertyChangedEventArgsBase args)
    {
        if (AllowUpdates)
        {
            Update(args);
        }
        else
        {
            CollectOnly(args);
        }
    }

    /// <summary>
    /// Mirrors the bookkeeping half of Update without touching any holder's references. A
    /// single-property change re-indexes just the owner. Move and Reset collection actions fall
    /// through the switch and are ignored.
    /// </summary>
    private void CollectOnly(PropertyChangedEventArgsBase args)
    {
        if (args.IsSingleProperty)
        {
            if (args.Owner is IReferenceHolder)
            {
                Remove(args.Owner as IReferenceHolder);
                Add(args.Owner as IReferenceHolder);
            }

            return;
        }

        // Collection changes carry the standard NotifyCollectionChangedEventArgs; NewItems and
        // OldItems are expanded to include descendant holders as well.
        CollectionPropertyChangedEventArgs collectionArgs = args.AsCollectionPropertyChangedEventArgs();
        switch (collectionArgs.EventArgs.Action)
        {
            case NotifyCollectionChangedAction.Add:
                Add(GetReferenceHolders(collectionArgs.EventArgs.NewItems));
                break;
            case NotifyCollectionChangedAction.Remove:
                Remove(GetReferenceHolders(collectionArgs.EventArgs.OldItems));
                break;
            case NotifyCollectionChangedAction.Replace:
                Remove(GetReferenceHolders(collectionArgs.EventArgs.OldItems));
                Add(GetReferenceHolders(collectionArgs.EventArgs.NewItems));
                break;
        }
    }

    /// <summary>
    /// Re-indexes first and then propagates, because the Update…References lookups search the
    /// lists, and the lists must already reflect the change. Move and Reset actions are ignored
    /// here too.
    /// </summary>
    private void Update(PropertyChangedEventArgsBase args)
    {
        if (args.IsSingleProperty)
        {
            if (args.Owner is IReferenceHolder)
            {
                Remove(args.Owner as IReferenceHolder);
                Add(args.Owner as IReferenceHolder);
            }
            // Runs after re-indexing so that the owner's own fresh entries are among those matched
            // and rewritten.
            UpdateReferencesToChangedItem(args.Owner);
            return;
        }

        CollectionPropertyChangedEventArgs collectionArgs = args.AsCollectionPropertyChangedEventArgs();
        switch (collectionArgs.EventArgs.Action)
        {
            case NotifyCollectionChangedAction.Add:
                // Two passes follow. UpdateAllReferences fixes what the new holders point to, and
                // UpdateReferencesToNewItem fixes what existing holders point to inside the new
                // items.
                IReferenceHolder[] addedReferenceHolders = GetReferenceHolders(collectionArgs.EventArgs.NewItems);
                Add(addedReferenceHolders);
                UpdateAllReferences(addedReferenceHolders);

                foreach (object newItem in collectionArgs.EventArgs.NewItems)
                {
                    // An item that is not a DomainItem becomes null and matches no switch case, so
                    // it is skipped.
                    UpdateReferencesToNewItem(newItem as DomainItem);
                }
                break;

            // The owner is passed along because a removed item may already be detached. The
            // ServiceFunction and CustomTypeProperty cases rely on it to find the parent.
            case NotifyCollectionChangedAction.Remove:
                Remove(GetReferenceHolders(collectionArgs.EventArgs.OldItems));

                foreach (object oldItem in collectionArgs.EventArgs.OldItems)
                {
                    UpdateReferencesToRemovedItem(oldItem as DomainItem, args.Owner);
                }
                break;

            // Replace is handled as a remove of the old items followed by an add of the new ones,
            // in that order, so that references invalidated by the removal can be rebound by the
            // addition.
            case NotifyCollectionChangedAction.Replace:
                Remove(GetReferenceHolders(collectionArgs.EventArgs.OldItems));

                foreach (object oldItem in collectionArgs.EventArgs.OldItems)
                {
                    UpdateReferencesToRemovedItem(oldItem as DomainItem, args.Owner);
                }

                IReferenceHolder[] replacedReferenceHolders = GetReferenceHolders(collectionArgs.EventArgs.NewItems);
                Add(replacedReferenceHolders);
                UpdateAllReferences(replacedReferenceHolders);

                foreach (object newItem in collectionArgs.EventArgs.NewItems)
                {
                    UpdateReferencesToNewItem(newItem as DomainItem);
                }
                break;
        }
    }

    /// <summary>
    /// Re-resolves every outgoing reference of each holder against the live solution, one reference
    /// kind at a time.
    /// </summary>
    private void UpdateAllReferences(IEnumerable<IReferenceHolder> referenceHolders)
    {
        foreach (IReferenceHolder item in referenceHolders)
        {
            UpdateProcessReferences(item);
            UpdateServiceReferences(item);
            UpdateServiceFunctionReferences(item);
            UpdateCustomTypeReferences(item);
            UpdateDataReferences(item);
        }
    }

    /// <summary>
    /// ToArray snapshots the references, because UpdateProcessReference may change what the holder
    /// returns while the loop is running.
    /// </summary>
    private void UpdateProcessReferences(IReferenceHolder referenceHolder)
    {
        foreach (ProcessReference processReference in referenceHolder.GetProcessReferences().ToArray())
        {
            // Id wins; QualifiedPath is the fallback. This lets a reference follow a process that
            // was recreated under a new Id at the same path.
            Process process = solution.AllProcesses.FirstOrDefault(y => y.Id == processReference.Id)
                ?? solution.AllProcesses.FirstOrDefault(y => y.QualifiedPath == processReference.QualifiedPath);

            // When the target is gone, only references still marked valid are rewritten.
            // References that are already invalid are left alone, which avoids redundant updates.
            if (process == null)
            {
                if (processReference.IsValid)
                {
                    referenceHolder.UpdateProcessReference(processReference.WithIsValid(false), processReference);
                }
            }
            else
            {
                referenceHolder.UpdateProcessReference(ProcessReference.Create(process), processReference);
            }
        }
    }

    /// <summary>
    /// Same resolve-by-Id-then-path scheme as UpdateProcessReferences, applied to services.
    /// </summary>
    private void UpdateServiceReferences(IReferenceHolder referenceHolder)
    {
        foreach (ServiceReference serviceReference in referenceHolder.GetServiceReferences().ToArray())
        {
            Service service = solution.AllServices.FirstOrDefault(s => s.Id == serviceReference.Id)
                ?? solution.AllServices.FirstOrDefault(s => s.QualifiedPath == serviceReference.QualifiedPath);

            if (service == null)
            {
                if (serviceReference.IsValid)
                {
                    referenceHolder.UpdateServiceReference(serviceReference.WithIsValid(false), serviceReference);
                }
            }
            else
            {
                referenceHolder.UpdateServiceReference(ServiceReference.Create(service), serviceReference);
            }
        }
    }

    /// <summary>
    /// Service functions are identified by the pair of ServiceId and ServiceFunctionId.
    /// </summary>
    private void UpdateServiceFunctionReferences(IReferenceHolder referenceHolder)
    {
        foreach (ServiceFunctionReference serviceFunctionReference in referenceHolder.GetServiceFunctionReferences().ToArray())
        {
            // The Id lookup searches only the functions of the service whose Id matches. The
            // QualifiedPath fallback searches the functions of all services.
            ServiceFunction serviceFunction = solution.AllServices.Where(s => s.Id == serviceFunctionReference.ServiceId).SelectMany(s => s.ServiceFunctions).FirstOrDefault(f => f.Id == serviceFunctionReference.ServiceFunctionId)
                ?? solution.AllServices.SelectMany(s => s.ServiceFunctions).FirstOrDefault(f => f.QualifiedPath == serviceFunctionReference.QualifiedPath);

            if (serviceFunction == null)
            {
                if (serviceFunctionReference.IsValid)
                {
                    referenceHolder.UpdateServiceFunctionReference(serviceFunctionReference.WithIsValid(false), serviceFunctionReference);
                }
            }
            else
            {
                referenceHolder.UpdateServiceFunctionReference(ServiceFunctionReference.Create(serviceFunction), serviceFunctionReference);
            }
        }
    }

    /// <summary>
    /// Unlike the process and service variants, an existing type is written back only when the
    /// rebuilt reference differs from the current one.
    /// </summary>
    private void UpdateCustomTypeReferences(IReferenceHolder referenceHolder)
    {
        foreach (ICustomTypeReference customTypeReference in referenceHolder.GetCustomTypeReferences().ToArray())
        {
            CustomType customType = solution.GetDescendantsOfType<CustomType>().FirstOrDefault(y => y.Id == customTypeReference.Id)
                ?? solution.GetDescendantsOfType<CustomType>().FirstOrDefault(y => y.QualifiedPath == customTypeReference.QualifiedPath);

            if (customType == null)
            {
                if (customTypeReference.IsValid)
                {
                    referenceHolder.UpdateCustomTypeReference(customTypeReference.MakeInvalid(), customTypeReference);
                }
            }
            else
            {
                ICustomTypeReference newCustomTypeReference = customType.ToCustomTypeReference();

                // Equality check avoids pushing an identical reference, which would otherwise
                // cause a change on the holder for no reason.
                if (!newCustomTypeReference.Equals(customTypeReference))
                {
                    referenceHolder.UpdateCustomTypeReference(newCustomTypeReference, customTypeReference);
                }
            }
        }
    }

    /// <summary>
    /// Data references are resolved against the holder's own scope rather than the whole solution,
    /// so a name is valid only where the holder can actually see it.
    /// </summary>
    private void UpdateDataReferences(IReferenceHolder referenceHolder)
    {
        IReference[] dataReferences = referenceHolder.GetDataReferences().ToArray();
        if (dataReferences.Any())
        {
            // The scope is fetched once, and only when there is at least one data reference to
            // resolve.
            ScopedData scopedData = referenceHolder.GetDataInScope();
            foreach (IReference dataReference in dataReferences)
            {
                IReference newReference = scopedData.GetReference(dataReference);

                if (newReference == null)
                {
                    if (dataReference.IsValid)
                    {
                        // The cast assumes every data reference is a DataItem, since WithIsValid
                        // is reached through that type.
                        referenceHolder.UpdateDataReference((dataReference as DataItem).WithIsValid(false), dataReference);
                    }
                }
                else
                {
                    referenceHolder.UpdateDataReference(newReference, dataReference);
                }
            }
        }
    }

    /// <summary>
    /// Maps a removed item to invalidations of references that target it. Containers and services
    /// recurse into their contents first, so nested targets are invalidated as well.
    /// </summary>
    private void UpdateReferencesToRemovedItem(DomainItem changedItem, DomainItem owner)
    {
        switch (changedItem)
        {
            // A container is expanded into its processes, service functions, custom types and
            // services. Each of these is then handled by its own case.
            case ItemContainer itemContainer:
                foreach (Process process in changedItem.GetDescendantsOfType<Process>())
                {
                    UpdateReferencesToRemovedItem(process, owner);
                }
                foreach (ServiceFunction serviceFunction in changedItem.GetDescendantsOfType<ServiceFunction>())
                {
                    UpdateReferencesToRemovedItem(serviceFunction, owner);
                }
                foreach (CustomType customType in changedItem.GetDescendantsOfType<CustomType>())
                {
                    UpdateReferencesToRemovedItem(customType, owner);
                }
                foreach (Service service in changedItem.GetDescendantsOfType<Service>())
                {
                    UpdateReferencesToRemovedItem(service, owner);
                }
                break;
            // Functions are invalidated before the service itself. They still list their service
            // here, which keeps the ServiceId needed to match them.
            case Service service:
                foreach (ServiceFunction serviceFunction in service.ServiceFunctions)
                {
                    UpdateReferencesToRemovedItem(serviceFunction, owner);
                }
                InvalidateServiceReference(changedItem.Id);
                break;
            case Process:
                InvalidateProcessReferences(changedItem.Id);
                break;
            case ServiceFunction:
                // A detached function may have no Parent; the collection owner supplies the
                // service Id instead.
                DomainItem parentService = changedItem.Parent ?? owner;
                InvalidateServiceFunctionReferences(parentService.Id, changedItem.Id);
                break;
            case CustomType:
                InvalidateCustomTypeReferences(changedItem.Id);
                break;
            // For a removed property, owner is cast to CustomType, assuming the property came from
            // a custom type's collection. Holders that still point at the property drop references
            // not among the type's remaining properties, and then the type reference itself is
            // refreshed.
            case CustomTypeProperty:
                CustomType ct = owner as CustomType;
                RemoveNonExistentPropertyReferences(ct.ToTypeReference());
                // Holders matched by the removed property's Id are asked to keep only the type's
                // current properties.
                foreach (ReferenceWrapper<TypePropertyReference> item in propertyReferences.Where(x => x.Reference.Id == changedItem.Id).ToArray())
                {
                    item.Holder.RemoveNonExistentPropertyReferences(ct.ToTypeReference().GetProperties().Select(p => new TypePropertyReference(p)).ToArray());
                }
                UpdateReferences(ct.ToCustomTypeReference());
                break;
            // Functions and execution paths are matched in the data list by their Id, so their
            // result references become invalid.
            case Function:
            case ExecutionPath:
                InvalidateDataReferences(changedItem.Id);
                break;
            // A removed setting refreshes data references that depend on the solution result.
            case Setting:
                UpdateReferences(solution.GetResult());
                break;
        }
    }

    /// <summary>
    /// Reconnects existing references to a newly added item by building a reference from the item
    /// and broadcasting it. The broadcast also rebinds invalid references whose QualifiedPath
    /// matches.
    /// </summary>
    private void UpdateReferencesToNewItem(DomainItem changedItem)
    {
        switch (changedItem)
        {
            case ItemContainer itemContainer:
                foreach (Process process in itemContainer.GetDescendantsOfType<Process>())
                {
                    UpdateReferencesToNewItem(process);
                }
                foreach (ServiceFunction serviceFunction in itemContainer.GetDescendantsOfType<ServiceFunction>())
                {
                    UpdateReferencesToNewItem(serviceFunction);
                }
                foreach (CustomType customType in itemContainer.GetDescendantsOfType<CustomType>())
                {
                    UpdateReferencesToNewItem(customType);
                }
                foreach (Service service in itemContainer.GetDescendantsOfType<Service>())
                {
                    UpdateReferencesToNewItem(service);
                }
                break;
            case Service service:
                foreach (ServiceFunction serviceFunction in service.ServiceFunctions)
                {
                    UpdateReferencesToNewItem(serviceFunction);
                }
                UpdateReferences(ServiceReference.Create(service));
                break;
            case Process process:
                UpdateReferences(ProcessReference.Create(process));
                break;
            case ServiceFunction serviceFunction:
                UpdateReferences(ServiceFunctionReference.Create(serviceFunction));
                break;
            case CustomType customType:
                UpdateReferences(customType.ToCustomTypeReference());
                break;
            case CustomTypeProperty customTypeProperty:
                CustomType ct = customTypeProperty.Parent as CustomType;
                UpdateReferences(ct.ToCustomTypeReference());
                break;
            // A function or path without a result has nothing to offer as a reference, so it is
            // skipped rather than invalidated.
            case Function function:
                IReference functionResult = function.GetResult();
                if (functionResult != null)
                {
                    UpdateReferences(functionResult);
                }
                break;
            case ExecutionPath executionPath:
                IReference pathResult = executionPath.GetResult();
                if (pathResult != null)
                {
                    UpdateReferences(pathResult);
                }
                break;
            // Settings affect the solution-level result, so that result is rebroadcast.
            case Setting setting:
                UpdateReferences(setting.GetSolution().GetResult());
                break;
        }
    }

    /// <summary>
    /// Handles an edit to an existing item. Besides rebroadcasting the item's own reference, it
    /// refreshes parameter and generated-result properties and invalidates data that no longer has
    /// a source.
    /// </summary>
    private void UpdateReferencesToChangedItem(DomainItem changedItem)
    {
        switch (changedItem)
        {
            case ItemContainer itemContainer:
                foreach (Process process in itemContainer.GetDescendantsOfType<Process>())
                {
                    UpdateReferencesToChangedItem(process);
                }
                foreach (ServiceFunction serviceFunction in itemContainer.GetDescendantsOfType<ServiceFunction>())
                {
                    UpdateReferencesToChangedItem(serviceFunction);
                }
                foreach (CustomType customType in itemContainer.GetDescendantsOfType<CustomType>())
                {
                    UpdateReferencesToChangedItem(customType);
                }
                foreach (Service service in itemContainer.GetDescendantsOfType<Service>())
                {
                    UpdateReferencesToChangedItem(service);
                }
                break;
            case Service service:
                foreach (ServiceFunction serviceFunction in service.ServiceFunctions)
                {
                    UpdateReferencesToChangedItem(serviceFunction);
                }
                UpdateReferences(ServiceReference.Create(service));
                break;
            // ProcessBase covers processes and other process-like items. Only a Process gets a
            // ProcessReference broadcast and removal of stale property references, while every
            // ProcessBase gets parameter and result handling.
            case ProcessBase processBase:
                if (processBase is Process changedProcess)
                {
                    UpdateReferences(ProcessReference.Create(changedProcess));
                }
                // Null parameters invalidate data references keyed by ParametersId, so anything
                // reading the parameters is flagged invalid.
                IReference parameters = processBase.GetParameters();
                if (parameters == null)
                {
                    InvalidateDataReferences(processBase.ParametersId);
                }
                else
                {
                    // Each parameter property is broadcast on its own so that holders referring to
                    // a single property pick up renames or type changes.
                    foreach (ITypeProperty parameter in processBase.Parameters.GetProperties())
                    {
                        UpdateReferences(new TypePropertyReference(parameter));
                    }
                    // Stale property references are pruned only for a Process.
                    if (processBase is Process)
                    {
                        RemoveNonExistentPropertyReferences(processBase.Parameters);
                    }
                    UpdateReferences(parameters);
                }
                // Only generated results are refreshed here.
                if (processBase.Result != null && processBase.Result.IsGenerated)
                {
                    foreach (ITypeProperty property in processBase.Result.GetProperties())
                    {
                        UpdateReferences(new TypePropertyReference(property));
                    }
                    if (processBase is Process)
                    {
                        RemoveNonExistentPropertyReferences(processBase.Result);
                    }
                }
                break;
            case ServiceFunction serviceFunction:
                UpdateReferences(ServiceFunctionReference.Create(serviceFunction));
                break;
            case CustomType customType:
                UpdateReferences(customType.ToCustomTypeReference());
                break;
            case CustomTypeProperty customTypeProperty:
                CustomType ct = customTypeProperty.Parent as CustomType;
                UpdateReferences(new TypePropertyReference(customTypeProperty));
                UpdateReferences(ct.ToCustomTypeReference());
                break;
            // The function's own result is refreshed or invalidated, and then each execution path
            // is processed, since paths carry their own results.
            case Function function:
                IReference functionResult = function.GetResult();
                if (functionResult == null)
                {
                    InvalidateDataReferences(function.Id);
                }
                else
                {
                    UpdateReferences(functionResult);
                }
                // Recursing into paths means a single function edit also refreshes references to
                // every path's result.
                foreach (ExecutionPath path in function.ExecutionPaths)
                {
                    UpdateReferencesToChangedItem(path);
                }
                break;
            case ExecutionPath executionPath:
                IReference pathResult = executionPath.GetResult();
                if (pathResult == null)
                {
                    InvalidateDataReferences(executionPath.Id);
                }
                else
                {
                    UpdateReferences(pathResult);
                }
                break;
            case Setting setting:
                UpdateReferences(changedItem.GetSolution().GetResult());
                break;
        }
    }

    /// <summary>
    /// Finds one valid reference with this Id to use as a template. Its invalid form is then
    /// broadcast, and UpdateReferences applies it to every entry that shares the Id.
    /// </summary>
    private void InvalidateCustomTypeReferences(string id)
    {
        // Entries already invalid are skipped, so a second removal of the same Id finds nothing
        // and does nothing.
        ICustomTypeReference reference = customTypeReferences.Select(x => x.Reference).FirstOrDefault(y => y.Id == id && y.IsValid);
        if (reference != null)
        {
            UpdateReferences(reference.MakeInvalid());
        }
    }

    private void InvalidateProcessReferences(string id)
    {
        ProcessReference reference = processReferences.Select(x => x.Reference).FirstOrDefault(y => y.Id == id && y.IsValid);
        if (reference != null)
        {
            UpdateReferences(reference.WithIsValid(false));
        }
    }

    private void InvalidateServiceFunctionReferences(string serviceId, string serviceFunctionId)
    {
        ServiceFunctionReference reference = serviceFunctionReferences.Select(x => x.Reference).FirstOrDefault(y => y.ServiceId == serviceId && y.ServiceFunctionId == serviceFunctionId && y.IsValid);
        if (reference != null)
        {
            UpdateReferences(reference.WithIsValid(false));
        }
    }

    private void InvalidateServiceReference(string serviceId)
    {
        ServiceReference reference = serviceReferences.Select(x => x.Reference).FirstOrDefault(y => y.Id == serviceId && y.IsValid);
        if (reference != null)
        {
            UpdateReferences(reference.WithIsValid(false));
        }
    }

    /// <summary>
    /// Same template-and-broadcast approach for data references, keyed by the owning item's Id.
    /// </summary>
    private void InvalidateDataReferences(string id)
    {
        IReference reference = dataReferences.Select(x => x.Reference).FirstOrDefault(y => y.Id == id && y.IsValid);
        if (reference != null)
        {
            // An invalid reference is still handed to UpdateReferences(IReference). There, each
            // matching holder resolves it against its own old value and writes an invalid form.
            reference = (reference as DataItem).WithIsValid(false);
            UpdateReferences(reference);
        }
    }

    /// <summary>
    /// Writes the given reference into every holder matched by Id, and also into holders whose
    /// invalid reference shares its QualifiedPath. That second pass is how broken references get
    /// relinked.
    /// </summary>
    private void UpdateReferences(ProcessReference reference)
    {
        foreach (ReferenceWrapper<ProcessReference> item in processReferences.Where(x => x.Reference.Id == reference.Id).ToArray())
        {
            item.Holder.UpdateProcessReference(reference, item.Reference);
        }

        // For example, a holder with an invalid reference whose Id differs but whose QualifiedPath
        // is the same will receive this new valid reference.
        foreach (ReferenceWrapper<ProcessReference> item in processReferences.Where(x => !x.Reference.IsValid && x.Reference.QualifiedPath == reference.QualifiedPath).ToArray())
        {
            item.Holder.UpdateProcessReference(reference, item.Reference);
        }

        // A process's result type is propagated too. If the process is invalid, its result type
        // reference is made invalid first, so types that hang off a vanished process are flagged
        // along with it.
        if (reference.Result is ICustomTypeReference resultTypeReference)
        {
            if (!reference.IsValid && resultTypeReference.IsValid)
            {
                resultTypeReference = resultTypeReference.MakeInvalid();
            }
            UpdateReferences(resultTypeReference);
        }
    }

    /// <summary>
    /// Same two-pass broadcast as for processes, matching on the ServiceId and ServiceFunctionId
    /// pair.
    /// </summary>
    private void UpdateReferences(ServiceFunctionReference reference)
    {
        foreach (ReferenceWrapper<ServiceFunctionReference> item in serviceFunctionReferences.Where(x => x.Reference.ServiceId == reference.ServiceId && x.Reference.ServiceFunctionId == reference.ServiceFunctionId).ToArray())
        {
            item.Holder.UpdateServiceFunctionReference(reference, item.Reference);
        }

        // Only already-invalid entries are rebound by path, so a valid reference to a different
        // function with the same path is left untouched.
        foreach (ReferenceWrapper<ServiceFunctionReference> item in serviceFunctionReferences.Where(x => !x.Reference.IsValid && x.Reference.QualifiedPath == reference.QualifiedPath).ToArray())
        {
            item.Holder.UpdateServiceFunctionReference(reference, item.Reference);
        }
    }

    /// <summary>
    /// Two-pass broadcast for services: exact Id first, then invalid entries with the same
    /// QualifiedPath.
    /// </summary>
    private void UpdateReferences(ServiceReference reference)
    {
        foreach (ReferenceWrapper<ServiceReference> item in serviceReferences.Where(x => x.Reference.Id == reference.Id).ToArray())
        {
            item.Holder.UpdateServiceReference(reference, item.Reference);
        }

        foreach (ReferenceWrapper<ServiceReference> item in serviceReferences.Where(x => !x.Reference.IsValid && x.Reference.QualifiedPath == reference.QualifiedPath).ToArray())
        {
            item.Holder.UpdateServiceReference(reference, item.Reference);
        }
    }

    /// <summary>
    /// Merges both passes into one filter. When the broadcast reference is itself invalid, the path
    /// branch also catches valid entries at the same path, so they are invalidated together.
    /// </summary>
    private void UpdateReferences(ICustomTypeReference reference)
    {
        // ToArray is needed because holder updates can fire property changes that re-index this
        // list during the loop.
        foreach (ReferenceWrapper<ICustomTypeReference> item in customTypeReferences.Where(x => x.Reference.Id == reference.Id || ((!x.Reference.IsValid || !reference.IsValid) && x.Reference.QualifiedPath == reference.QualifiedPath)).ToArray())
        {
            ICustomTypeReference newReference = reference;
            if (!item.Reference.Equals(newReference))
            {
                item.Holder.UpdateCustomTypeReference(newReference, item.Reference);
            }
        }
    }

    /// <summary>
    /// Property references are matched only by Id and written only when the value actually differs.
    /// </summary>
    private void UpdateReferences(TypePropertyReference reference)
    {
        foreach (ReferenceWrapper<TypePropertyReference> item in propertyReferences.Where(x => x.Reference.Id == reference.Id).ToArray())
        {
            TypePropertyReference newReference = reference;
            if (!item.Reference.Equals(newReference))
            {
                item.Holder.UpdateCustomTypePropertyReference(newReference, item.Reference);
            }
        }
    }

    /// <summary>
    /// Builds the current property set of a type and tells every holder that references one of
    /// those properties to drop any property references not found in the set.
    /// </summary>
    private void RemoveNonExistentPropertyReferences(ITypeReference typeReference)
    {
        TypePropertyReference[] typePropertyReferences = typeReference.GetProperties().Select(p => new TypePropertyReference(p)).ToArray();

        // Holders are selected by overlap with the current properties, so a holder that points
        // only at properties that no longer exist is not matched here.
        foreach (ReferenceWrapper<TypePropertyReference> item in propertyReferences.Where(x => typePropertyReferences.Any(r => r.Id == x.Reference.Id)).ToArray())
        {
            item.Holder.RemoveNonExistentPropertyReferences(typePropertyReferences);
        }
    }

    /// <summary>
    /// The first pass rewrites references with the same Id by resolving each old reference against
    /// the new root. The second pass tries to rebind invalid references whose name starts with the
    /// root's name, by looking up their full name in the holder's scope.
    /// </summary>
    private void UpdateReferences(IReference reference)
    {
        // Kept as an array so the second pass can exclude these same entries.
        ReferenceWrapper<IReference>[] validItems = dataReferences.Where(x => x.Reference.Id == reference.Id).ToArray();

        foreach (ReferenceWrapper<IReference> item in validItems)
        {
            IReference oldReference = item.Reference;
            IReference newReference = GetReference(reference, oldReference);

            // The comparison is done as a DataItem, and unchanged references are not written back.
            if (!(newReference as DataItem).Equals(oldReference))
            {
                if (newReference.IsValid)
                {
                    // A reference that resolves is still made invalid if the holder's scope does
                    // not contain it as a valid entry, which keeps references local to the
                    // holder's visible data.
                    IReference dataOnOwnerPath = item.Holder.GetDataInScope().GetReference(newReference);
                    if (dataOnOwnerPath == null || !dataOnOwnerPath.IsValid)
                    {
                        newReference = (newReference as DataItem).WithIsValid(false);
                    }
                }

                item.Holder.UpdateDataReference(newReference, oldReference);
            }
        }

        // A prefix match, so a root named "Order" makes invalid references named "Order" or
        // "OrderLines" candidates for rebinding.
        foreach (ReferenceWrapper<IReference> item in dataReferences.Where(x => !x.Reference.IsValid && x.Reference.Name.StartsWith(reference.Name)).ToArray().Except(validItems))
        {
            IReference oldReference = item.Reference;
            // The lookup uses FullName, and a miss leaves the entry unchanged rather than
            // invalidating it further.
            IReference newReference = item.Holder.GetDataInScope().GetReference(oldReference.FullName);

            if (newReference != null)
            {
                item.Holder.UpdateDataReference(newReference, oldReference);
            }
        }
    }

    /// <summary>
    /// Resolves the old reference's path against the new root. If it cannot be resolved, the old
    /// value is returned marked invalid.
    /// </summary>
    private IReference GetReference(IReference newRoot, IReference old)
    {
        return newRoot.Resolve(old) ?? (old as DataItem).WithIsValid(false);
    }

    /// <summary>
    /// Drops every indexed entry belonging to each holder, across all six lists.
    /// </summary>
    private void Remove(params IReferenceHolder[] items)
    {
        foreach (IReferenceHolder item in items)
        {
            RemoveReferences(customTypeReferences, item);
            RemoveReferences(dataReferences, item);
            RemoveReferences(processReferences, item);
            RemoveReferences(propertyReferences, item);
            RemoveReferences(serviceFunctionReferences, item);
            RemoveReferences(serviceReferences, item);
        }
    }

    /// <summary>
    /// Matching is by reference identity of the holder, so only entries recorded for this exact
    /// holder object are removed.
    /// </summary>
    private void RemoveReferences<T>(List<ReferenceWrapper<T>> list, IReferenceHolder item)
    {
        list.RemoveAll(x => x.Holder == item);
    }

    /// <summary>
    /// Appends each holder's current references in all six kinds. Callers run Remove first when
    /// re-indexing, because Add does not check for existing entries.
    /// </summary>
    private void Add(params IReferenceHolder[] items)
    {
        foreach (IReferenceHolder item in items)
        {
            dataReferences.AddRange(item.GetDataReferences().Select(x => new ReferenceWrapper<IReference> { Reference = x, Holder = item }));
            processReferences.AddRange(item.GetProcessReferences().Select(x => new ReferenceWrapper<ProcessReference> { Reference = x, Holder = item }));
            serviceFunctionReferences.AddRange(item.GetServiceFunctionReferences().Select(x => new ReferenceWrapper<ServiceFunctionReference> { Reference = x, Holder = item }));
            customTypeReferences.AddRange(item.GetCustomTypeReferences().Select(x => new ReferenceWrapper<ICustomTypeReference> { Reference = x, Holder = item }));
            propertyReferences.AddRange(item.GetCustomTypePropertyReferences().Select(x => new ReferenceWrapper<TypePropertyReference> { Reference = x, Holder = item }));
            serviceReferences.AddRange(item.GetServiceReferences().Select(x => new ReferenceWrapper<ServiceReference> { Reference = x, Holder = item }));
        }
    }

    /// <summary>
    /// Returns the holders among the items plus those among all their descendants. For example, a
    /// non-holder container with two holder descendants yields two entries, and a holder container
    /// with two holder descendants yields three.
    /// </summary>
    private IReferenceHolder[] GetReferenceHolders(IList list)
    {
        return list.Cast<DomainItem>().OfType<IReferenceHolder>().Concat(list.Cast<DomainItem>().SelectMany(x => x.GetDescendants()).OfType<IReferenceHolder>()).ToArray();
    }

    /// <summary>
    /// Materialised so callers can iterate while the lists are modified.
    /// </summary>
    private IEnumerable<IReferenceHolder> GetAllReferenceHolders(Solution solution)
    {
        return solution.GetDescendants().OfType<IReferenceHolder>().ToArray();
    }

    /// <summary>
    /// Pairs a reference with the holder that owns it, so updates can be routed back to that
    /// holder.
    /// </summary>
    private class ReferenceWrapper<T>
    {
        public T Reference { get; set; }
        public IReferenceHolder Holder { get; set; }
    }
}
