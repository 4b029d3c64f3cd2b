/*
 * Wraps a domain function as a node in the process tree and exposes it to the editor's tree view,
 * property grid and debugger display. The function's designer is built on demand from the domain
 * data and thrown away when that data changes. Edits made in the designer are written back to the
 * domain item on the UI dispatcher, and an interlocked flag merges a burst of edits into one
 * queued save. Thread info events from the controller set three highlight flags and the statistics
 * text for this function. Paste turns functions, custom types, processes, service functions or
 * item descriptors into functions placed next to this one in the containing collection. The
 * constructor subscribes to two events, and Dispose removes both.
 */
using ICSharpCode.AvalonEdit.Highlighting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Lanmeno.Beltaro.Common.Sdk.Manager;
using Lanmeno.IxnoTo.Api.CustomTypes;
using Lanmeno.IxnoTo.Api.Debug;
using Lanmeno.IxnoTo.Api.Extensions;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.IxnoTo.Api.Interfaces;
using Lanmeno.IxnoTo.Api.Model.PropertyDescriptors;
using Lanmeno.IxnoTo.Api.Validation;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.CustomTypeReference;
using Lanmeno.Beltaro.Domain.Extensions;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Interfaces.StandardComponent;
using Lanmeno.Beltaro.Sdk.UI.Commands;

namespace Lanmeno.IxnoTo.Api.Model
{
    public class Function : UIItem<Domain.Function>, IInPlaceNameEditorItem, IPropertyProvider, IProcessTreeViewItem
    {
        private IFunctionDesigner functionDesigner;
        private DebugStatistics debugStatistics;
        private bool isCurrentDebugTargetInPausedDebugger;
        private bool isCurrentDebugTargetLastFunctionInPausedDebugger;
        private bool isCurrentDebugTargetInRunningDebugger;
        /// <summary>
        /// Holds 0 or 1 and is only changed through Interlocked. It is 1 from the moment a save is
        /// queued until that save has finished.
        /// </summary>
        private int isSavingChanges = 0;
        /// <summary>
        /// Stays null until ExecutionPaths is first read. ItemChanged checks for null so that it
        /// does not sync a collection that has not been built yet.
        /// </summary>
        private UIItemObservableCollection<ExecutionPath, Domain.ExecutionPath> executionPaths;
        private ICommand toggleBreakpointCommand;
        private ICommand toggleLoggingCommand;

        /// <summary>
        /// Subscribes to controller and domain events. Dispose must undo these subscriptions, or
        /// the controller and domain item keep this node alive.
        /// </summary>
        internal Function(Domain.Function domainItem, UIController controller)
            : base(domainItem, controller)
        {
            IsExpanded = true;
            Icon = this.GetImageTemplate(controller.PluginManager);

            // Subscribe to thread info changes...
            Controller.ProcessDebugThreadInfo += ProcessDebugThreadInfo;

            // The designer needs to be reset when the function's data changes.
            DomainItem.PropertyChanged += Function_PropertyChanged;

            // Starts with zero statistics so the label has text before any debug run.
            // FormatStatistics(0, 0, 0) gives the label "0; 00:00.000".
            debugStatistics = FormatStatistics(0, TimeSpan.Zero, TimeSpan.Zero);
        }

        /// <summary>
        /// Removes the two handlers added in the constructor, so later debug updates and data
        /// changes no longer reach this disposed node.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            // Unsubscribe from thread info changes...
            Controller.ProcessDebugThreadInfo -= ProcessDebugThreadInfo;

            // Discontinue watching the function's properties...
            DomainItem.PropertyChanged -= Function_PropertyChanged;
        }

        public UIItemObservableCollection<ExecutionPath, Domain.ExecutionPath> ExecutionPaths
        {
            get
            {
                // Builds the wrapper once, by mapping each domain execution path to its UI item
                // through Controller.Get. Later changes to the domain list are copied in by
                // ItemChanged.
                return executionPaths ?? (executionPaths = new UIItemObservableCollection<ExecutionPath, Domain.ExecutionPath>(
                    DomainItem.ExecutionPaths.Select(ex => Controller.Get<ExecutionPath>(ex)),
                    HandleUICollectionChanged, DomainItem.ExecutionPaths));
            }
        }

        public ITypeReference Result
        {
            get { return DomainItem.Result; }
        }

        /// <summary>
        /// Matches HasChildren, which ItemChanged notifies together with this property whenever the
        /// execution paths change.
        /// </summary>
        public bool IsCollapsible
        {
            get { return HasChildren; }
        }

        public bool ShowsPlaceHolder
        {
            get { return false; }
        }

        public string FunctionTypeName
        {
            get { return DomainItem.GetComponentName(); }
        }

        /// <summary>
        /// Picks the name in this order: custom type path, then run-process path, then the display
        /// name of the plugin function or type whose full type name matches the component type,
        /// without the plugin title.
        /// </summary>
        public string FunctionFullName
        {
            get
            {
                // Custom type function
                if (CustomTypeReflection.IsCustomType(ComponentType))
                {
                    return CustomTypeFunctionName();
                }

                // This check reads designer properties, so it creates the designer if none exists
                // yet.
                if (IsRunProcessFunction(out IProcessReference processReference))
                {
                    return ProcessFunctionName(processReference);
                }

                var functionDescriptor = Controller.PluginManager.Functions.FirstOrDefault(f => f.FullTypeName == ComponentType.FullName)
                    ?? (ItemDescriptor)Controller.PluginManager.Types.FirstOrDefault(t => t.FullTypeName == ComponentType.FullName);

                return functionDescriptor.GetDisplayName(new ItemDescriptorExtensions.DisplayNameOptions(ItemDescriptorExtensions.IncludePluginTitleOption.Never, false));
            }
        }

        public bool HasChildren
        {
            get { return DomainItem.ExecutionPaths.Any(); }
        }

        public DebugStatistics DebugStatistics
        {
            get { return debugStatistics; }
            // Raises a change notification only when the new value differs, so a debug update that
            // repeats the same statistics does not refresh bindings.
            set
            {
                if (value != debugStatistics)
                {
                    debugStatistics = value;
                    NotifyPropertyChanged(nameof(DebugStatistics));
                }
            }
        }

        public bool IsCurrentDebugTargetInPausedDebugger
        {
            get { return isCurrentDebugTargetInPausedDebugger; }
            // This flag and the two below are only written through ResetCurrentNode and the
            // SetCurrentNode methods; at most one of them is true after an update.
            set
            {
                if (isCurrentDebugTargetInPausedDebugger != value)
                {
                    isCurrentDebugTargetInPausedDebugger = value;
                    NotifyPropertyChanged(nameof(IsCurrentDebugTargetInPausedDebugger));
                }
            }
        }

        public bool IsCurrentDebugTargetLastFunctionInPausedDebugger
        {
            get { return isCurrentDebugTargetLastFunctionInPausedDebugger; }
            set
            {
                if (isCurrentDebugTargetLastFunctionInPausedDebugger != value)
                {
                    isCurrentDebugTargetLastFunctionInPausedDebugger = value;
                    NotifyPropertyChanged(nameof(IsCurrentDebugTargetLastFunctionInPausedDebugger));
                }
            }
        }

        public bool IsCurrentDebugTargetInRunningDebugger
        {
            get { return isCurrentDebugTargetInRunningDebugger; }
            set
            {
                if (isCurrentDebugTargetInRunningDebugger != value)
                {
                    isCurrentDebugTargetInRunningDebugger = value;
                    NotifyPropertyChanged(nameof(IsCurrentDebugTargetInRunningDebugger));
                }
            }
        }

        public Type ComponentType
        {
            get { return DomainItem.GetComponentType(); }
        }

        public ICommand ToggleBreakpointCommand
        {
            get
            {
                // Creates the command on first access and reuses it afterwards, so every binding
                // gets the same instance.
                if (toggleBreakpointCommand == null)
                {
                    toggleBreakpointCommand = new DelegateCommand(ExecuteToggleBreakpointCommand);
                }

                return toggleBreakpointCommand;
            }
        }

        public ICommand ToggleLoggingCommand
        {
            get
            {
                if (toggleLoggingCommand == null)
                {
                    toggleLoggingCommand = new DelegateCommand(ExecuteToggleLoggingCommand);
                }

                return toggleLoggingCommand;
            }
        }

        public ScopedData DataInScope
        {
            get { return DomainItem.GetDataInScope(); }
        }

        /// <summary>
        /// Asks the controller on every read and has no backing field. For this reason the toggle
        /// command must raise the change notification itself.
        /// </summary>
        public bool HasBreakpoint => Controller.HasBreakpoint(Id);

        public bool IsLoggingEnabled => Controller.HasLogpoint(Id);

        /// <summary>
        /// Creates the designer lazily with a context that wraps this node.
        /// Function_PropertyChanged clears the field when Data changes, so the next read builds a
        /// new designer from the new data.
        /// </summary>
        private IFunctionDesigner FunctionDesigner
        {
            get
            {
                if (functionDesigner == null)
                {
                    functionDesigner = DomainItem.CreateDesigner(new UIFunctionDesignerContext(this));
                    // The local copy is captured so the handler saves the designer that raised
                    // DataChanged, even after the field has been reset or replaced.
                    var designer = functionDesigner;
                    designer.DataChanged += (sender, args) => SaveWhenUIThreadReturns(designer);
                }

                return functionDesigner;
            }
        }

        /// <summary>
        /// Looks up a designer property by its name key and creates the designer if needed. The
        /// dictionary indexer throws if the name is missing.
        /// </summary>
        public IDesignerProperty GetProperty(string name)
        {
            return FunctionDesigner.Properties[name];
        }

        /// <summary>
        /// Determines whether the specified function is a RunProcess function, with a handle to the information
        /// about the process being run.
        /// </summary>
        /// <param name="processReference">The reference to the process being run, or null.</param>
        public bool IsRunProcessFunction(out IProcessReference processReference)
        {
            // A function runs a process if the RunProcessAttribute of its component type names
            // a designer property whose value is a process reference.

            object ProcessReference()
            {
                // Takes the property id from the first RunProcessAttribute on the component type.
                // Without that attribute, DefaultIfEmpty yields null, and no property id then
                // matches.
                var propertyName = ComponentType
                    .GetCustomAttributes(false)
                    .OfType<RunProcessAttribute>()
                    .Select(c => c.ProcessReferencePropertyId)
                    .DefaultIfEmpty()
                    .First();
                // Finds the designer property whose Id matches and returns its value, or null if
                // none matches.
                return FunctionDesigner.Properties.Values
                    .Where(p => p.Id == propertyName)
                    .Select(p => p.Value)
                    .FirstOrDefault();
            }

            // The 'as' cast makes a missing value and a value that is not a process reference both
            // count as "not a run-process function".
            var reference = ProcessReference() as IProcessReference;
            if (reference != null)
            {
                processReference = reference;
                return true;
            }

            processReference = null;
            return false;
        }

        public ScopedData GetDataInScope(bool includeThis = false)
        {
            return DomainItem.GetDataInScope(includeThis);
        }

        /// <summary>
        /// The current node is recomputed even for null info, which clears all three flags.
        /// Statistics are only replaced when info is present, so the last figures stay visible
        /// after the thread info is cleared.
        /// </summary>
        public void ProcessDebugThreadInfo(IProcessThreadInfo threadInfo)
        {
            SelectCurrentDebugNode(threadInfo);

            if (threadInfo != null)
            {
                UpdateStatistics(threadInfo);
            }
        }

        /// <summary>
        /// Performs validation on the function and gets a tree of any validation errors that occur.
        /// </summary>
        /// <returns>Returns a tree of validation records describing any validation issues found in the function</returns>
        public ComplexValidationRecord Validate()
        {
            var validationRecords = Validator.ValidateFunction(DomainItem);
            return new ComplexValidationRecord(DomainItem, validationRecords);
        }

        /// <summary>
        /// Computes the insertion point relative to this function. For example, if this function is
        /// at index 3, pasting behind it gives 4 and pasting in front gives 3.
        /// </summary>
        public override UIItem Paste(object item, bool inFront, bool copy)
        {
            var insertIndex = DomainContainerCollection.IndexOf(DomainItem) + (inFront ? 0 : 1);

            // Pattern cases are tried in order, and each pasted kind becomes a function. Anything
            // else falls through to base.Paste.
            switch (item)
            {
                case Domain.Function function:
                    return PasteFunction(function, copy, insertIndex);
                case Domain.CustomType customType:
                    return PasteCustomType(customType, insertIndex);
                case Domain.Process process:
                    return PasteProcess(process, insertIndex);
                case Domain.ServiceFunction serviceFunction:
                    return PasteServiceFunction(serviceFunction, insertIndex);
                case ItemDescriptor itemDescriptor:
                    return PasteItemDescriptor(itemDescriptor, insertIndex);
            }

            return base.Paste(item, inFront, copy);
        }

        public ProcessBase GetProcess()
        {
            return this.GetParentOfType<ProcessBase>();
        }

        protected override IEnumerable<PropertyDescriptor> GetPropertyDescriptors()
        {
            var customPropertyDescriptors = FunctionDesigner.Properties.Values.Select(property =>
                CustomPropertyDescriptor.Create(property, typeof(Function), () => Name, Controller.LongRunningTaskManager));

            return GetBasePropertyDescriptors().Concat(customPropertyDescriptors);
        }

        /// <summary>
        /// Only the Domain.Function type qualifies, even though Paste also converts custom types,
        /// processes, service functions and descriptors.
        /// </summary>
        protected override bool CanPaste(Type item)
        {
            return item == typeof(Domain.Function);
        }

        /// <summary>
        /// Reacts only to collection changes of ExecutionPaths. Other property changes are handled
        /// by the base class alone.
        /// </summary>
        protected override void ItemChanged(PropertyChangedEventArgsBase args)
        {
            // Chain up first
            base.ItemChanged(args);

            if (args.PropertyName == nameof(ExecutionPaths) && args.IsCollectionProperty)
            {
                var eventArgs = args.AsCollectionPropertyChangedEventArgs();

                if (eventArgs.EventArgs.Action == NotifyCollectionChangedAction.Add)
                {
                    // Expand the function node when an execution path is added
                    IsExpanded = true;
                }

                // Make sure the UIItem execution paths are in sync once they exist; until then
                // they are built later from the current domain list.
                if (executionPaths != null)
                    this.HandleDomainCollectionChanged(executionPaths, eventArgs);

                // Notify that children have changed
                NotifyPropertyChanged(nameof(HasChildren));
                // Both properties are derived from the domain list, so both are notified on every
                // collection change, not just on add.
                NotifyPropertyChanged(nameof(IsCollapsible));
            }
        }

        /// <summary>
        /// Pasting this function onto itself without copying changes nothing and returns this node.
        /// </summary>
        private UIItem PasteFunction(Domain.Function function, bool copy, int insertIndex)
        {
            if (!copy && function.Id == Id)
            {
                return this;
            }

            if (copy)
            {
                // Paste a copy of the function, making sure its names don't clash with those in this process.
                function = function.Copy() as Domain.Function;
                // A copy keeps its original names, so any names that clash with the enclosing
                // process are renamed before it is inserted.
                NameHelpers.FixDuplicateNames(function, GetProcess().DomainItem);
                return PasteNewFunctionItem(function, insertIndex);
            }

            // Move the function: remove it from its current place first, then insert it relative to this function
            Controller.Do(() =>
            {
                // The index is taken again inside the action because the collection may have
                // changed since insertIndex was computed.
                var index = DomainContainerCollection.IndexOf(DomainItem);

                // This will remove the item from this collection, so our insertion point may change
                Controller.Get<UIItem>(function.Id).Remove();

                // Find the insertion point again, and implement the copied index relative to the current index
                var currentIndex = DomainContainerCollection.IndexOf(DomainItem);
                // Keeps the intended offset from this function after removal shifts it. Take
                // [A,B,this,D] with the paste behind this: insertIndex is 3 and index is 2, so
                // delta is 1. Removing A moves this to 1, so A goes to 2, giving [B,this,A,D].
                var delta = insertIndex - index;

                // Put it in same starting location so the relative item to the current function will be in the correct place
                var newInsertionIndex = delta + currentIndex;

                // Put the item into the process - this might overshadow another of the same name and require a rename
                DomainContainerCollection.Insert(newInsertionIndex, function);
                // Renaming happens after insertion, because the moved function may now share a
                // name with a function of this process.
                NameHelpers.FixDuplicateNames(function, GetProcess().DomainItem);
            });

            // Returns the UI item for the moved domain function, looked up by the controller after
            // the move.
            return Controller.Get(function);
        }

        /// <summary>
        /// Finds the custom-type function type among the plugin types and creates a function of
        /// that type. Its argument is a reference to the pasted custom type.
        /// </summary>
        private UIItem PasteCustomType(Domain.CustomType item, int insertIndex)
        {
            // Create a new custom type function for the pasted custom type
            var newFunction = Domain.Function.CreateNew(
                CustomTypeReflection.FindCustomType(
					Controller.PluginManager.Types
					.Select(d => d.Type)),
                DomainItem.GetSolution(), new object[] { item.ToCustomTypeReference() });

            // Make sure to choose a unique function name.
            newFunction.Name = NameBuilder.GetUniqueName<Domain.Function>(item.Name, this.GetParentOfType<ProcessBase>().DomainItem);
            // The name comes from the custom type's name and is made unique within the enclosing
            // process before the function is inserted.
            return PasteNewFunctionItem(newFunction, insertIndex);
        }

        /// <summary>
        /// Creates a run-process function whose argument is a reference to the pasted process.
        /// IsRunProcessFunction later reads that reference back through the designer.
        /// </summary>
        private UIItem PasteProcess(Domain.Process process, int insertIndex)
        {
            // Create a new run process function to edit in this process
            var newFunction = Domain.Function.CreateNew(
                RunProcessHelpers.FindType(
					Controller.PluginManager.Functions
					.Select(f => f.Type)),
                DomainItem.GetSolution(), new object[] { ProcessReference.Create(process) });

            // Make sure to choose a unique function name.
            newFunction.Name = NameBuilder.GetUniqueName<Domain.Function>(process.Name, this.GetParentOfType<ProcessBase>().DomainItem);
            return PasteNewFunctionItem(newFunction, insertIndex);
        }

        /// <summary>
        /// Creates a run-service function whose argument is a reference to the pasted service
        /// function. Its name is based on the service function's name and made unique in the
        /// process.
        /// </summary>
        private UIItem PasteServiceFunction(Domain.ServiceFunction serviceFunction, int insertIndex)
        {
            // Create a new run service function to edit in this process
            var newFunction = Domain.Function.CreateNew(
                RunServiceFunctionHelpers.FindType(
					Controller.PluginManager.Functions
					.Select(f => f.Type)),
				DomainItem.GetSolution(), new object[] { ServiceFunctionReference.Create(serviceFunction) });

            // Make sure to choose a unique function name.
            newFunction.Name = NameBuilder.GetUniqueName<Domain.Function>(serviceFunction.Name, this.GetParentOfType<ProcessBase>().DomainItem);
            return PasteNewFunctionItem(newFunction, insertIndex);
        }

        /// <summary>
        /// Creates a plain function of the descriptor's type, with no solution and no constructor
        /// arguments.
        /// </summary>
        private UIItem PasteItemDescriptor(ItemDescriptor item, int insertIndex)
        {
            // Create a new function with no solution or arguments
            var newFunction = Domain.Function.CreateNew(item.Type, null, null);

            // Make sure to choose a unique function name.
            newFunction.Name = NameBuilder.GetUniqueName<Domain.Function>(item.Name, this.GetParentOfType<ProcessBase>().DomainItem);
            return PasteNewFunctionItem(newFunction, insertIndex);
        }

        /// <summary>
        /// Inserts the function through Controller.Do and then passes its UI item to
        /// HandleNewObject. The UI item is looked up again for the return value.
        /// </summary>
        private UIItem PasteNewFunctionItem(Domain.Function function, int insertIndex)
        {
            // Add function to our process
            Controller.Do(() => DomainContainerCollection.Insert(insertIndex, function));

            // Select function
            Controller.HandleNewObject(Controller.Get(function));

            // Return newly created function
            return Controller.Get(function);
        }

        /// <summary>
        /// Toggles the breakpoint using the controller's current state, so the command is correct
        /// even if the breakpoint was changed elsewhere.
        /// </summary>
        private void ExecuteToggleBreakpointCommand()
        {
            if (Controller.HasBreakpoint(Id))
            {
                Controller.RemoveBreakpoint(Id);
            }
            else
            {
                Controller.AddBreakpoint(Id);
            }

            NotifyPropertyChanged(nameof(HasBreakpoint));
        }

        /// <summary>
        /// Works like the breakpoint toggle, but for logpoints; it notifies IsLoggingEnabled
        /// because that property has no backing field.
        /// </summary>
        private void ExecuteToggleLoggingCommand()
        {
            if (Controller.HasLogpoint(Id))
            {
                Controller.RemoveLogpoint(Id);
            }
            else
            {
                Controller.AddLogpoint(Id);
            }

            NotifyPropertyChanged(nameof(IsLoggingEnabled));
        }

        /// <summary>
        /// Only a change to Data matters. The designer was built from the old data, so it is
        /// dropped, and FunctionFullName is notified because it reads designer properties.
        /// </summary>
        private void Function_PropertyChanged(PropertyChangedEventArgsBase e)
        {
            if (e.PropertyName == nameof(DomainItem.Data))
            {
                functionDesigner = null;
                NotifyPropertyChanged(nameof(FunctionFullName));
            }
        }

        private void SaveWhenUIThreadReturns(IFunctionDesigner designer)
        {
            // Exchange returns the old value, so only the call that changes 0 to 1 queues a save.
            // Later DataChanged events are skipped while the save is pending. The queued save
            // still includes their changes, because it reads GetFunctionData only when it runs.
            if (Interlocked.Exchange(ref isSavingChanges, 1) == 0)
            {
                // Save once the UI thread is free, without blocking the plugin
                System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        // Writes the designer's current data into the domain item through
                        // Controller.Do.
                        Controller.Do(() => DomainItem.SetData(designer.GetFunctionData()));
                    }
                    finally
                    {
                        // Clearing the flag in finally lets a later edit queue a new save even if
                        // SetData threw.
                        Interlocked.Exchange(ref isSavingChanges, 0);
                    }
                });
            }
        }

        /// <summary>
        /// Null or stopped thread info clears the highlight. Running and paused states are then
        /// handled separately.
        /// </summary>
        private void SelectCurrentDebugNode(IProcessThreadInfo threadInfo)
        {
            if (threadInfo == null || threadInfo.IsStopped)
            {
                ResetCurrentNode();
                return;
            }

            if (threadInfo.IsRunning)
            {
                SetCurrentNodeInRunningDebugger(threadInfo);
            }
            else
            {
                SetCurrentNodeInPausedDebugger(threadInfo);
            }
        }

        private void ResetCurrentNode()
        {
            IsCurrentDebugTargetInPausedDebugger = false;
            IsCurrentDebugTargetLastFunctionInPausedDebugger = false;
            IsCurrentDebugTargetInRunningDebugger = false;
        }

        /// <summary>
        /// Clears all flags first so the running flag is the only one that can be true. It is set
        /// when this Id is among the thread's active function ids.
        /// </summary>
        private void SetCurrentNodeInRunningDebugger(IProcessThreadInfo threadInfo)
        {
            ResetCurrentNode();
            IsCurrentDebugTargetInRunningDebugger = threadInfo.ActiveFunctionIds.Contains(Id);
        }

        /// <summary>
        /// After the reset, only one paused flag can become true. When pausing at the end of the
        /// last function, the match is made against the step-over end location instead of the
        /// current function.
        /// </summary>
        private void SetCurrentNodeInPausedDebugger(IProcessThreadInfo threadInfo)
        {
            ResetCurrentNode();

            if (threadInfo.PauseReason == ProcessPauseReason.PauseAtEndOfLastFunction)
            {
                IsCurrentDebugTargetLastFunctionInPausedDebugger = threadInfo.StepOverFunctionEndLocation == Id;
            }
            else
            {
                IsCurrentDebugTargetInPausedDebugger = threadInfo.CurrentFunctionId == Id;
            }
        }

        /// <summary>
        /// Finds this function's entry by Id. A thread with no entry for it shows zero statistics,
        /// not the figures from the last run.
        /// </summary>
        private void UpdateStatistics(IProcessThreadInfo threadInfo)
        {
            var statistics = threadInfo.Statistics.FirstOrDefault(item => item.FunctionId == Id);

            if (statistics == null)
            {
                DebugStatistics = FormatStatistics(0, TimeSpan.Zero, TimeSpan.Zero);
                return;
            }

            DebugStatistics = FormatStatistics(
                statistics.NumberOfExecutions,
                statistics.TotalExecutionTime,
                statistics.AverageExecutionTime);
        }

        /// <summary>
        /// Resolves the display path through the process id, so it uses the current location of a
        /// process that has been moved.
        /// </summary>
        private string ProcessFunctionName(IProcessReference processReference)
        {
            var process = (Domain.ProcessReference)processReference;

            return GetFormattedQualifiedPath(
                process.Id,
                process.QualifiedPath,
                solution => solution.AllProcesses);
        }

        /// <summary>
        /// Reads the custom type reference from the designer property whose name is given by the
        /// component type's value property.
        /// </summary>
        private string CustomTypeFunctionName()
        {
            var valueProperty = CustomTypeReflection.GetValuePropertyName(ComponentType);
            var customType = GetProperty(valueProperty).TypeReference as ICustomTypeReference;

            return GetFormattedQualifiedPath(
                customType.Id,
                customType.QualifiedPath,
                solution => solution.AllCustomTypes);
        }

        /// <summary>
        /// Without a controller or a current solution, the stored path is used as it is.
        /// SingleOrDefault throws if more than one item has the same id.
        /// </summary>
        private string GetFormattedQualifiedPath(
            string referenceId,
            string initialQualifiedPath,
            Func<Solution, IEnumerable<UIItem>> getUIItems)
        {
            var solutionAtMoment = Controller?.CurrentSolution;

            if (solutionAtMoment != null)
            {
                // The referenced item might have been deleted:
                // in that case we still want to show something useful
                var item = getUIItems(solutionAtMoment).SingleOrDefault(ct => ct.Id == referenceId);

                if (item != null)
                {
                    // This covers the (common) situation in which the reference has been moved
                    initialQualifiedPath = item.QualifiedPath;
                }
            }

            // Returns an empty string when the display path comes back null.
            return initialQualifiedPath.GetDisplayQualifiedPath() ?? string.Empty;
        }

        /// <summary>
        /// Builds the short label and a three-line tooltip. For example, 5 executions with a total
        /// of 62.5 s and an average of 12.5 s give the label "5; 01:02.500" and a tooltip reading
        /// "Executed: 5", "Time: 01:02.500", "Average: 00:12.500".
        /// </summary>
        private static DebugStatistics FormatStatistics(
            int numberOfExecutions,
            TimeSpan totalExecutionTime,
            TimeSpan averageExecutionTime)
        {
            var formattedTotalExecutionTime = FormatTimeSpan(totalExecutionTime);
            var label = $"{numberOfExecutions}; {formattedTotalExecutionTime}";

            var tooltip =
                $"Executed: {numberOfExecutions}{Environment.NewLine}" +
                $"Time: {formattedTotalExecutionTime}{Environment.NewLine}" +
                $"Average: {FormatTimeSpan(averageExecutionTime)}";

            return new DebugStatistics(label, tooltip);
        }

        private static string FormatTimeSpan(TimeSpan timeSpan)
        {
            // Shows hours only when there is at least one. One hour, two minutes and 3.004 seconds
            // gives "01:02:03.004", while 62.5 seconds gives "01:02.500".
            var format = timeSpan.Hours > 0 ? @"hh\:mm\:ss\.fff" : @"mm\:ss\.fff";
            return timeSpan.ToString(format);
        }
    }
}
