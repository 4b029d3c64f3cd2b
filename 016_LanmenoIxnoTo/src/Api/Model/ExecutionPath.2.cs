/*
 * Presents a domain execution path as a tree item inside a function and keeps it expanded unless
 * collapsing is allowed. Collapsing is allowed only while the path has functions and its parent
 * function has more than one execution path; any other collapse request is ignored. The path
 * listens to two sources. Changes to its own domain function list re-raise HasChildren,
 * IsCollapsible and ShowsPlaceHolder. Changes to the parent's execution path collection re-raise
 * IsCollapsible and force the path open once it can no longer be collapsed. Debugging, logging and
 * clipboard members return fixed null or false values.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.IxnoTo.API.Interfaces;
using Lanmeno.IxnoTo.Resources;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;

namespace Lanmeno.IxnoTo.API.Model
{
    public class ExecutionPath : FunctionContainer<Domain.ExecutionPath>, IProcessTreeViewItem
    {
        internal ExecutionPath(Domain.ExecutionPath domainItem, UIController controller)
            : base(domainItem, controller)
        {
            // This goes through the overridden setter, but because the value is true the guard
            // never reads IsCollapsible, so Siblings is not touched during construction.
            IsExpanded = true;
        }

        [System.ComponentModel.Browsable(false)]
        public ITypeReference Output => this.DomainItem.Output;

        [System.ComponentModel.Browsable(false)]
        public bool IsCollapsible => HasChildren && Siblings.Count > 1;

        [System.ComponentModel.Browsable(false)]
        public override bool IsExpanded
        {
            get => base.IsExpanded;
            set
            {
                // Only collapse requests are filtered out; expanding always passes. As a result, a
                // path with no functions, or one that is the only path of its function, stays
                // expanded.
                if ((!value) && (!IsCollapsible))
                    return;
                base.IsExpanded = value;
            }
        }

        [System.ComponentModel.Browsable(false)]
        public bool ShowsPlaceHolder => !HasChildren;

        /// <summary>
        /// Paths whose iteration hint is All or NoOutput get the iterated icon; every other hint
        /// gets the plain path icon.
        /// </summary>
        public override ControlTemplate Icon => DomainItem.IterationHint == IterationHint.All || DomainItem.IterationHint == IterationHint.NoOutput
            ? IconManager.GetIcon(AppIcon.ExecutionPathIterated)
            : IconManager.GetIcon(AppIcon.ExecutionPath);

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
        protected override bool CanRemove => false;
        protected override bool CanCut => false;
        protected override bool CanCopy => false;

        private ObservableCollection<ExecutionPath> siblings;
        private ObservableCollection<ExecutionPath> Siblings
        {
            get
            {
                if (siblings == null)
                {
                    // The parent must be a Function at this point. Its ExecutionPaths collection
                    // is cached and subscribed to once, so later additions or removals raise
                    // IsCollapsible without reading Parent again.
                    this.siblings = (Parent as Function).ExecutionPaths;
                    this.siblings.CollectionChanged += Siblings_CollectionChanged;
                }
                return this.siblings;
            }
        }

        protected override void ItemChanged(PropertyChangedEventArgsBase args)
        {
            base.ItemChanged(args);
            // Only collection changes to the domain Functions list affect the child-dependent
            // properties; every other change stops after the base handling.
            if (args.PropertyName != "Functions" || !args.IsCollectionProperty) return;

            OnPropertyChanged(nameof(HasChildren));
            OnPropertyChanged(nameof(IsCollapsible));
            OnPropertyChanged(nameof(ShowsPlaceHolder));
        }

        private void Siblings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(IsCollapsible));

            // If the parent drops from two execution paths to one, Count becomes 1 and collapsing
            // is no longer allowed. A path that was collapsed earlier is then reopened, so a
            // non-collapsible path is never left collapsed.
            if (!IsCollapsible)
                IsExpanded = true;
        }
    }
}
