/*
 * Wraps a domain function as an item for the process tree, the property grid and the debugger
 * view. Its child execution paths are exposed through a lazily built UI collection that
 * ItemChanged keeps in step with domain changes. Its editable properties come from a lazily
 * created designer. That designer is dropped when the domain Data changes, and it saves back
 * through a deferred dispatcher call. Each debugger update passed to UpdateWithDebuggerInfo sets
 * at most one of three current-location flags and replaces the formatted statistics. Paste turns a
 * function, custom type, process or item descriptor into a new or moved sibling function, inserted
 * inside Controller.Do.
 */
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.Beltaro.Components.Standard;
using Lanmeno.Beltaro.Components.Standard.Types;
using Lanmeno.IxnoTo.API.Debug;
using Lanmeno.IxnoTo.API.Debug.DebugHost;
using Lanmeno.IxnoTo.API.Extensions;
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.IxnoTo.API.Interfaces;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Domain.Validation;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.UI.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using Lanmeno.IxnoTo.API.Model.PropertyDescriptors;
using Lanmeno.Beltaro.Domain.Parse;
using static Lanmeno.IxnoTo.API.Model.PropertyDescriptors.CustomPropertyDescriptor;

namespace Lanmeno.IxnoTo.API.Model
{
    public class Function : UIItem<Domain.Function>, IInPlaceNameEditorItem, IPropertyProvider, IProcessTreeViewItem
    {
        private FunctionDesigner functionDesigner;

        private DebugStatistics debugStatistics;
        private bool isCurrentDebugTargetInPausedDebugger;
        private bool isCurrentDebugTargetLastFunctionInPausedDebugger;
        private bool isCurrentDebugTargetInRunningDebugger;

        private UIItemObservableCollection<ExecutionPath, Domain.ExecutionPath> executionPaths;

        private System.Windows.Input.ICommand toggleBreakpointCommand;
        private System.Windows.Input.ICommand toggleLoggingCommand;

        internal Function(Domain.Function domainItem, UIController controller)
            : base(domainItem, controller)
        {
            IsExpanded = true;

            Icon = this.GetImageTemplate(controller.ComponentManager);

            // Both subscriptions are removed again in Dispose, so a disposed item stops reacting
            // to debugger updates and domain data changes.
            Controller.ProcessDebuggerInfo += UpdateWithDebuggerInfo;
            domainItem.PropertyChanged += Function_PropertyChanged;

            // Starting from zeros gives the display text before any debugger update arrives. With
            // zero times the short text is "0; 00:00.000".
            debugStatistics = FormatStatistics(0, TimeSpan.Zero, TimeSpan.Zero);
        }

        public override void Dispose()
        {
            base.Dispose();

            Controller.ProcessDebuggerInfo -= UpdateWithDebuggerInfo;
            this.domainItem.PropertyChanged -= Function_PropertyChanged;
        }

        public UIItemObservableCollection<ExecutionPath, Domain.ExecutionPath> ExecutionPaths
        {
            get
            {
                if (executionPaths == null)
                {
                    // Built once from the domain execution paths present at first access, each
                    // resolved to its UI item through the controller. Later domain changes reach
                    // it through ItemChanged rather than a rebuild.
                    executionPaths = new UIItemObservableCollection<ExecutionPath, Domain.ExecutionPath>(
                        DomainItem.ExecutionPaths.Select(ex => Controller.Get<ExecutionPath>(ex)),
                        HandleUICollectionChanged, DomainItem.ExecutionPaths);
                }

                return executionPaths;
            }
        }

        public ITypeReference Output => this.DomainItem.Output;

        /// <summary>
        /// Unlike an execution path, a function can collapse as soon as it has any path, regardless
        /// of siblings.
        /// </summary>
        public bool IsCollapsible => HasChildren;

        public bool ShowsPlaceHolder => false;

        public string FunctionTypeName => DomainItem.GetComponentName();

        public string FunctionFullName
        {
            get
            {
                var functionType = ComponentType;
                // Custom type and run-process functions take their name from the item they
                // reference rather than from a component descriptor.
                if (functionType == typeof(Components.Standard.Types.CustomType))
                    return CustomTypeFunctionName();
                if (functionType == typeof(RunProcess))
                    return ProcessFuntionName();

                var functionDescriptor = Controller.ComponentManager.Functions.FirstOrDefault(f => f.FullTypeName == functionType.FullName);
                // Function descriptors are searched before type descriptors, matching on the
                // component type's full name; a function match wins when both lists contain the
                // type.
                var item = functionDescriptor ?? (ItemDescriptor)Controller.ComponentManager.Types.FirstOrDefault(t => t.FullTypeName == functionType.FullName);

                return item.GetDisplayName(true) ?? "";
            }
        }

        public bool HasChildren => DomainItem.ExecutionPaths.Any();

        public DebugStatistics DebugStatistics
        {
            get => debugStatistics;
            set
            {
                // DebugStatistics does not overload ==, so this is a reference check. Because
                // every debugger update builds a new instance, the change notification fires on
                // each update.
                if (value == debugStatistics)
                    return;

                debugStatistics = value;
                OnPropertyChanged(nameof(DebugStatistics));
            }
        }

        public bool IsCurrentDebugTargetInPausedDebugger
        {
            get => isCurrentDebugTargetInPausedDebugger;
            set
            {
                // All three debugger flags raise change notification only when their value
                // actually changes.
                if (isCurrentDebugTargetInPausedDebugger == value)
                    return;

                isCurrentDebugTargetInPausedDebugger = value;
                OnPropertyChanged(nameof(IsCurrentDebugTargetInPausedDebugger));
            }
        }

        public bool IsCurrentDebugTargetLastFunctionInPausedDebugger
        {
            get => isCurrentDebugTargetLastFunctionInPausedDebugger;
            set
            {
                if (isCurrentDebugTargetLastFunctionInPausedDebugger == value)
                    return;

                isCurrentDebugTargetLastFunctionInPausedDebugger = value;
                OnPropertyChanged(nameof(IsCurrentDebugTargetLastFunctionInPausedDebugger));
            }
        }

        public bool IsCurrentDebugTargetInRunningDebugger
        {
            get => isCurrentDebugTargetInRunningDebugger;
            set
            {
                if (isCurrentDebugTargetInRunningDebugger == value)
                    return;

                isCurrentDebugTargetInRunningDebugger = value;
                OnPropertyChanged(nameof(IsCurrentDebugTargetInRunningDebugger));
            }
        }

        public Type ComponentType => DomainItem.GetComponentType();

        public ICommand ToggleBreakpointCommand
        {
            get
            {
                if (toggleBreakpointCommand == null)
                {
                    // Created on first access and cached, so bindings always receive the same
                    // command instance.
                    toggleBreakpointCommand = new DelegateCommand(
                        delegate { ExecuteToggleBreakpointCommand(); });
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
                    toggleLoggingCommand = new DelegateCommand(
                        delegate { ExecuteToggleLoggingCommand(); });
                }
                return toggleLoggingCommand;
            }
        }

        public ScopedData DataInScope => DomainItem.GetDataInScope();

        /// <summary>
        /// Breakpoint and logpoint state lives in the controller and is queried on every read. That
        /// is why the toggle methods raise the change notification themselves.
        /// </summary>
        public bool HasBreakpoint => Controller.HasBreakpoint(Id);

        public bool IsLoggingEnabled => Controller.HasLogpoint(Id);

        private FunctionDesigner FunctionDesigner
        {
            get
            {
                if (functionDesigner == null)
                {
                    // One designer is kept per data state. Its ExecuteSave event is routed to the
                    // deferred save, and Function_PropertyChanged clears the field so the next
                    // access builds a new designer.
                    functionDesigner = DomainItem.CreateDesigner(new UIDesignerContext(this));
                    functionDesigner.ExecuteSave += (sender, args) => { SaveWhenUIThreadReturns(functionDesigner); };
                }
                return functionDesigner;
            }
        }

        public Property GetProperty(string name)
        {
            // Exactly one designer property must carry the name, because Single throws when there
            // are none or several.
            return FunctionDesigner.Properties.Single(p => p.Name == name);
        }

        public bool IsRunProcessFunction(out RunProcessDesigner designer)
        {
            // The result depends only on the component type. The designer comes from an as-cast
            // and is null if the designer is not a RunProcessDesigner.
            if (ComponentType == typeof(RunProcess))
            {
                designer = FunctionDesigner as RunProcessDesigner;
                return true;
            }

            designer = null;
            return false;
        }

        public ScopedData GetDataInScope(bool includeThis = false)
        {
            return DomainItem.GetDataInScope(includeThis);
        }

        public void UpdateWithDebuggerInfo(DebuggerInfo debuggerInfo)
        {
            // Location flags are updated before the statistics, and both run for every Function
            // item on each debugger update.
            SelectCurrentDebugNode(debuggerInfo);
            UpdateStatistics(debuggerInfo);
        }

        public ComplexValidationRecord Validate()
        {
            Validator.ValidateFunction(DomainItem, out ValidationRecords validationRecords);
            return new ComplexValidationRecord(DomainItem, validationRecords);
        }

        public ProcessBase GetProcess() => this.GetParentOfType<ProcessBase>();

        public override UIItem Paste(object item, bool inFront, bool copy)
        {
            // Position in the shared sibling collection: in front takes this function's index,
            // otherwise the slot after it. Example: at index 2, inFront gives 2 and otherwise 3.
            var insertIndex = DomainContainerCollection.IndexOf(DomainItem) + (inFront ? 0 : 1);

            if (item is Domain.Function function)
                return PasteFunction(function, copy, insertIndex);

            if (item is Domain.CustomType type)
                return PasteCustomType(type, insertIndex);

            if (item is Domain.Process process)
                return PasteProcess(process, insertIndex);

            if (item is ItemDescriptor descriptor)
                return PasteItemDescriptor(descriptor, insertIndex);

            // Anything not handled above falls back to the base paste behaviour.
            return base.Paste(item, inFront, copy);
        }

        protected override IEnumerable<System.ComponentModel.PropertyDescriptor> GetPropertyDescriptors()
        {
            // Only visible designer properties are exposed, and they are appended after the base
            // descriptors.
            var nonDynamicPropertyDescriptors = FunctionDesigner.Properties
                .Where(property => property.IsVisible)
                .Select(property =>
                    CustomPropertyDescriptor.Create(property, typeof(Function)));

            return GetBasePropertyDescriptors()
                .Concat(nonDynamicPropertyDescriptors);
        }

        protected override void ItemChanged(PropertyChangedEventArgsBase args)
        {
            base.ItemChanged(args);

            if (args.PropertyName != "ExecutionPaths" || !args.IsCollectionProperty) return;

            var collectionEventArgs = args.AsCollectionPropertyChangedEventArgs();

            // Adding an execution path expands the function so the new path is visible; removals
            // leave the expansion state unchanged.
            if (collectionEventArgs.EventArgs.Action == Infrastructure.CollectionChange.Add)
                IsExpanded = true;

            // The UI path collection is synchronised before HasChildren and IsCollapsible are
            // raised, so listeners see the updated children.
            this.HandleDomainCollectionChanged(ExecutionPaths, collectionEventArgs);

            OnPropertyChanged(nameof(HasChildren));
            OnPropertyChanged(nameof(IsCollapsible));
        }

        protected override bool CanPaste(Type item)
        {
            return item == typeof(Domain.Function);
        }

        private UIItem PasteFunction(Domain.Function function, bool copy, int insertIndex)
        {
            // Moving a function onto itself changes nothing and returns this item.
            if (!copy && function.Id == Id) return this;

            if (copy)
            {
                // A copy gets duplicate names resolved against the whole owning process before
                // insertion as a new item.
                function = function.Copy() as Domain.Function;
                NameHelpers.ChangeDuplicateNames(function, GetProcess().DomainItem);
                return PasteNewFunctionItem(function, insertIndex);
            }

            Controller.Do(() =>
            {
                // The source is removed first. If it sat before this function in the same
                // collection, this function's index drops by one, so insertIndex is shifted by
                // that difference. Example: source at 1, this at 3, paste after gives insertIndex
                // 4. After removal this sits at 2, so insertAt is 4 + 2 - 3 = 3, directly after
                // this function.
                int index = DomainContainerCollection.IndexOf(DomainItem);
                Controller.Get<UIItem>(function.Id).Remove();
                var newIndex = DomainContainerCollection.IndexOf(DomainItem);
                int insertAt = insertIndex + newIndex - index;
                DomainContainerCollection.Insert(insertAt, function);
                // Names are checked after insertion, within the same Do call as the move.
                NameHelpers.ChangeDuplicateNames(function, GetProcess().DomainItem);
            });

            return Controller.Get(function);
        }

        private UIItem PasteCustomType(Domain.CustomType item, int insertIndex)
        {
            // A custom type becomes a CustomType component function that references the type,
            // named after it but made unique within the process.
            var functionItem = Domain.Function.CreateNew(typeof(Components.Standard.Types.CustomType), item.ToTypeReference());
            functionItem.Name = NameBuilder.GetUniqueName<Domain.Function>(item.Name, this.GetParentOfType<ProcessBase>().DomainItem);
            return PasteNewFunctionItem(functionItem, insertIndex);
        }

        private UIItem PasteProcess(Domain.Process process, int insertIndex)
        {
            // A process becomes a RunProcess function that holds a reference to it, named uniquely
            // within the process.
            var functionItem = Domain.Function.CreateNew(typeof(RunProcess), ProcessReference.Create(process));
            functionItem.Name = NameBuilder.GetUniqueName<Domain.Function>(process.Name, this.GetParentOfType<ProcessBase>().DomainItem);
            return PasteNewFunctionItem(functionItem, insertIndex);
        }

        private UIItem PasteItemDescriptor(ItemDescriptor item, int insertIndex)
        {
            // An item descriptor yields a function of the descriptor's type with no initial value.
            var functionItem = Domain.Function.CreateNew(item.Type, null);
            functionItem.Name = NameBuilder.GetUniqueName<Domain.Function>(item.Name, this.GetParentOfType<ProcessBase>().DomainItem);
            return PasteNewFunctionItem(functionItem, insertIndex);
        }

        private UIItem PasteNewFunctionItem(Domain.Function function, int insertIndex)
        {
            Controller.Do(delegate
            {
                DomainContainerCollection.Insert(insertIndex, function);
            });

            // The new item is reported to the controller after the insert has completed.
            Controller.HandleNewObject(Controller.Get(function));

            return Controller.Get(function);
        }

        private void ExecuteToggleBreakpointCommand()
        {
            if (Controller.HasBreakpoint(Id))
                Controller.RemoveBreakpoint(Id);
            else
                Controller.AddBreakpoint(Id);

            // Raised explicitly because the breakpoint state is stored in the controller, not in
            // this item.
            OnPropertyChanged(nameof(HasBreakpoint));
        }

        private void ExecuteToggleLoggingCommand()
        {
            if (Controller.HasLogpoint(Id))
                Controller.RemoveLogpoint(Id);
            else
                Controller.AddLogpoint(Id);

            OnPropertyChanged(nameof(IsLoggingEnabled));
        }

        private void Function_PropertyChanged(PropertyChangedEventArgsBase e)
        {
            // Only a change of the domain Data invalidates the designer.
            if (e.PropertyName != "Data")
                return;

            // The next FunctionDesigner access rebuilds the designer from the new data. The full
            // name is re-raised because for run-process functions it is read from the designer's
            // Process property.
            functionDesigner = null;
            OnPropertyChanged(nameof(FunctionFullName));
        }

        private void SaveWhenUIThreadReturns(FunctionDesigner designer)
        {
            // It is not possible to save data from within the setting of UI properties due to notification issues, 
            // so we wait until after the UI thread has finished doing what it needs to. If more than one function 
            // savedata occurs before this then we only execute it once (saveChanges == true).
            if (!saveChanges)
            {
                // Only the first request in a UI pass queues work. Later requests just set the
                // flag again, and the queued callback saves once using the designer captured by
                // the first request. Example: three ExecuteSave events in one pass give one
                // InvokeAsync and one SetData.
                Dispatcher.CurrentDispatcher.InvokeAsync(() =>
                {
                    if(saveChanges)
                    {
                        Controller.Do(() => DomainItem.SetData(designer.GetFunctionData()));
                        saveChanges = false;
                    }                    
                });
            }
            // Setting the flag after queuing is safe because the callback runs later on the same
            // dispatcher thread, never before this line.
            saveChanges = true;
        }

        private bool saveChanges = false;

        private void SelectCurrentDebugNode(DebuggerInfo debuggerInfo)
        {
            // If the process has just finished then reset the current node
            if (ProcessIsFinished(debuggerInfo) ||
               AllEventsExecutedInService(debuggerInfo))
                ResetCurrentNode();            
            // If the debugger is running then show the current location and reset it when
            // the debugger becomes paused (goes back to the else clause)
            else if (DebuggerIsInRunningState(debuggerInfo))
                SetCurrentNodeInRunningDebugger(debuggerInfo);
            // Debugger has just become paused, high-light the correct node
            else
                SetCurrentNodeInPausedDebugger(debuggerInfo);
        }

        /// <summary>
        /// A process exit clears all location flags regardless of the other debugger fields.
        /// </summary>
        private static bool ProcessIsFinished(DebuggerInfo debuggerInfo) =>
            debuggerInfo.StopReason == Debug.Debugger.StopReason.ProcessExited;

        /// <summary>
        /// A running service debug session with an empty process call stack counts as finished, so
        /// no node stays highlighted.
        /// </summary>
        private static bool AllEventsExecutedInService(DebuggerInfo debuggerInfo) =>
            debuggerInfo.DebuggingService &&
            debuggerInfo.IsDebugRunning &&
            debuggerInfo.ProcessCallStackCount == 0;

        private void ResetCurrentNode()
        {
            IsCurrentDebugTargetInPausedDebugger = false;
            IsCurrentDebugTargetLastFunctionInPausedDebugger = false;
            IsCurrentDebugTargetInRunningDebugger = false;
        }

        private bool DebuggerIsInRunningState(DebuggerInfo debuggerInfo) =>
            debuggerInfo.IsDebugRunning;

        private void SetCurrentNodeInRunningDebugger(DebuggerInfo debuggerInfo)
        {
            // Resetting first guarantees at most one flag is true afterwards. Every other Function
            // receiving the same update ends with all flags false.
            ResetCurrentNode();

            if (debuggerInfo.CurrentLocation != null)
                IsCurrentDebugTargetInRunningDebugger = debuggerInfo.CurrentLocation.Equals(Id);
        }

        private void SetCurrentNodeInPausedDebugger(DebuggerInfo debuggerInfo)
        {
            ResetCurrentNode();

            // When stopped at the end of the last function, the step-over end location is compared
            // instead of CurrentLocation.
            if (debuggerInfo.StopReason == Debug.Debugger.StopReason.StopAtEndOfLastFunction)
                IsCurrentDebugTargetLastFunctionInPausedDebugger = debuggerInfo.StepOverFunctionEndLocation.Equals(Id);
            else if (debuggerInfo.CurrentLocation != null)
                IsCurrentDebugTargetInPausedDebugger = debuggerInfo.CurrentLocation.Equals(Id);
        }

        private void UpdateStatistics(DebuggerInfo debuggerInfo)
        {
            // Takes the first statistics entry whose location matches this function. A missing
            // entry resets the numbers to zero instead of keeping stale ones.
            var statistics = debuggerInfo.Statistics.FirstOrDefault(item => item.Location.Equals(Id));
            if (statistics == null)
            {
                DebugStatistics = FormatStatistics(0, TimeSpan.Zero, TimeSpan.Zero);
                return;
            }

            DebugStatistics = FormatStatistics(statistics.NumberOfExecutions, statistics.TotalExecutionTime, statistics.AverageExecutionTime);
        }

        private static DebugStatistics FormatStatistics(int numberOfExecutions, TimeSpan totalExecutionTime, TimeSpan averageExecutionTime)
        {
            var formattedTotalTime = FormatTimeSpan(totalExecutionTime);
            // Example: 5 executions totalling 1m 2.5s give the short text "5; 01:02.500". The full
            // text holds the execution count, the total time and the average on three lines.
            var mainStats = $"{numberOfExecutions}; {formattedTotalTime}";
            var allStats = $"Executed: {numberOfExecutions}{Environment.NewLine}Time: {formattedTotalTime}{Environment.NewLine}Average: {FormatTimeSpan(averageExecutionTime)}";
            return new DebugStatistics(mainStats, allStats);
        }

        private static string FormatTimeSpan(TimeSpan timeSpan)
        {
            // Hours appear only when the span's Hours component is non-zero. Example: 1h 2m 3.456s
            // gives 01:02:03.456, and 2m 3.456s gives 02:03.456.
            string format = timeSpan.Hours > 0 ? "hh\\:mm\\:ss\\.fff" : "mm\\:ss\\.fff";
            return timeSpan.ToString(format);
        }

        private string ProcessFuntionName()
        {
            // The referenced process is read from the designer's Process property, so this depends
            // on the current function data.
            var processReference = FunctionDesigner.Properties["Process"].GetValue<ProcessReference>();
            return GetFormattedQualifiedPath(processReference.Id, processReference.QualifiedPath,
                solution => solution.Projects.SelectMany(p => p.AllProcesses));
        }

        private string CustomTypeFunctionName()
        {
            // The custom type reference comes from the designer's Value property.
            var customTypeReference = GetProperty("Value").TypeReference as CustomTypeReference;
            return GetFormattedQualifiedPath(customTypeReference.Id, customTypeReference.QualifiedPath,
                solution => solution.AllCustomTypes);
        }

        private string GetFormattedQualifiedPath(string referenceId, string initialQualifiedPath, Func<Solution, IEnumerable<UIItem>> getUIItems)
        {
            var solution = Controller?.CurrentSolution;

            if (solution != null)
            {
                // An item in the loaded solution with the same id supplies its current qualified
                // path in place of the path stored in the reference. SingleOrDefault requires ids
                // to be unique among the listed items.
                var typeFromRepository = getUIItems(solution).SingleOrDefault(ct => ct.Id == referenceId);

                if (typeFromRepository != null)
                    initialQualifiedPath = typeFromRepository.QualifiedPath;
            }
            // Converts the path to its display form with "." as separator and returns an empty
            // string when that yields null.
            return initialQualifiedPath.GetDisplayQualifiedPath(".") ?? "";
        }
    }
}
