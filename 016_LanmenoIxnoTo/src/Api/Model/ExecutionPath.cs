/*
 * Shows one execution path of a function in the process tree. Expansion is limited: a path can be
 * collapsed only if it has functions and shares its parent function with at least one other path.
 * Otherwise it is forced to stay expanded. Changes to its function list and to the parent's path
 * collection refresh the dependent flags. The Icon and the debug-related members come from the
 * domain iteration hint or are fixed values.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
using Lanmeno.IxnoTo.Api.Interfaces;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin;
using Lanmeno.Beltaro.Interfaces.Plugin.FunctionProvider;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;

namespace Lanmeno.IxnoTo.Api.Model
{
    public class ExecutionPath : FunctionContainer<Domain.ExecutionPath>, IProcessTreeViewItem
    {
        /// <summary>
        /// This is the parent function's ExecutionPaths collection. It is fetched and subscribed to
        /// once, on first use.
        /// </summary>
        private ObservableCollection<ExecutionPath> siblings;

        internal ExecutionPath(Domain.ExecutionPath domainItem, UIController controller)
            : base(domainItem, controller)
        {
            // The setter accepts true unconditionally, so every path starts expanded.
            IsExpanded = true;
        }

		[Browsable(false)]
		public ITypeReference Result => DomainItem.Result;

		[Browsable(false)]
        public bool IsCollapsible => HasChildren && Siblings.Count > 1;

        [Browsable(false)]
        public override bool IsExpanded
        {
            get
            {
                return base.IsExpanded;
            }
            set
            {
                // A request to collapse a non-collapsible path is dropped, so the path keeps its
                // current state.
                if (!value && !IsCollapsible)
                {
                    return;
                }
                base.IsExpanded = value;
            }
        }

        [Browsable(false)]
        public bool ShowsPlaceHolder => !HasChildren;

        public override System.Windows.Controls.ControlTemplate Icon
        {
            get
            {
                // Both iterate hints show the iterate icon; any other hint shows the plain path
                // icon.
                if (DomainItem.IterationHint == IterationHint.Iterate || DomainItem.IterationHint == IterationHint.IterateGrouped)
                    return IconManager.GetIcon(AppIcon.Iterate);
                else
                    return IconManager.GetIcon(AppIcon.ExecutionPath);
            }
        }

        public bool HasChildren => DomainItem.Functions.Any();

        public ICommand ToggleBreakpointCommand => null;

        public ICommand ToggleLoggingCommand => null;

        public bool IsCurrentDebugTargetInPausedDebugger => false;

        public bool IsCurrentDebugTargetInRunningDebugger => false;

        public bool IsCurrentDebugTargetLastFunctionInPausedDebugger => false;

        public Type ComponentType => null;

        public DebugStatistics DebugStatistics => null;

        public bool IsLoggingEnabled => false;

        public bool HasBreakpoint => false;

        /// <summary>
        /// Execution paths cannot be removed, cut or copied from the tree.
        /// </summary>
        protected override bool CanRemove => false;

        protected override bool CanCut => false;

        protected override bool CanCopy => false;

        private ObservableCollection<ExecutionPath> Siblings
        {
            get
            {
                if (siblings == null)
                {
                    siblings = (Parent as Function).ExecutionPaths;
                    siblings.CollectionChanged += Siblings_CollectionChanged;
                }
                return siblings;
            }
        }

        protected override void ItemChanged(PropertyChangedEventArgsBase args)
        {
            base.ItemChanged(args);
            // These three values are all derived from the function list, so each one is
            // re-announced when that list changes.
            if (args.PropertyName == nameof(DomainItem.Functions) && args.IsCollectionProperty)
            {
                NotifyPropertyChanged(nameof(HasChildren));
                NotifyPropertyChanged(nameof(IsCollapsible));
                NotifyPropertyChanged(nameof(ShowsPlaceHolder));
            }
        }

        /// <summary>
        /// When the number of sibling paths changes, collapsibility is recomputed. If it drops to,
        /// for example, one remaining path, the path is re-expanded so it cannot stay collapsed.
        /// </summary>
        private void Siblings_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(IsCollapsible));
            if (!IsCollapsible)
            {
                IsExpanded = true;
            }
        }
    }
}
