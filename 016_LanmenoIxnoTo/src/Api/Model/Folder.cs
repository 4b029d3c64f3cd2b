/*
 * Shows a domain folder as a tree container whose icon follows its expanded state. Inside a test
 * project, new processes are created as tests. Outside test projects, changes to the folder's item
 * list are passed on so test functions copied from a test project can be updated. HasTests is
 * computed, so other code raises its notification through RaiseOnPropertyChangedForHasTests.
 */
using System.Windows.Controls;
using Lanmeno.IxnoTo.Icons;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.Api.Model
{
    public class Folder : ItemContainer<Domain.Folder>, IInPlaceNameEditorItem
    {
        private readonly ControlTemplate expandedIcon;
        private readonly ControlTemplate collapsedIcon;

        /// <summary>
        /// This constructor does not load the expanded and collapsed icons or subscribe to
        /// PropertyChanged. Only the internal constructor wires icon switching.
        /// </summary>
        protected Folder(Domain.Folder domainItem, UIController controller, AppIcon icon)
            : base(domainItem, controller, icon)
        {
        }

        internal Folder(Domain.Folder domainItem, UIController controller)
            : base(domainItem, controller, AppIcon.CollapsedFolder)
        {
            expandedIcon = IconManager.GetIcon(AppIcon.ExpandedFolder);
            collapsedIcon = IconManager.GetIcon(AppIcon.CollapsedFolder);
            Icon = collapsedIcon;
            // The folder listens to its own notifications so that the icon is swapped whenever
            // IsExpanded changes.
            PropertyChanged += Folder_PropertyChanged;
        }

        public bool HasTests => DomainItem.HasAnyTests();

        /// <summary>
        /// HasTests is computed on each read, so this notification is the only way bindings learn
        /// of a change.
        /// </summary>
        internal void RaiseOnPropertyChangedForHasTests()
        {
            NotifyPropertyChanged("HasTests");
        }
        
        protected override Domain.Process CreateNewProcess()
        {
            if(!DomainItem.IsInTestProject())
            {
                return base.CreateNewProcess();
            }
            else
            {
                // Inside a test project, new processes are named from "Test", unique within this
                // folder, and typed Test.
                return new Domain.Process(NameBuilder.GetUniqueName<Domain.Process>("Test", DomainItem, false, false), null)
                {                    
                    ProcessType = ProcessType.Test
                };
            }
        }

        protected override void SetExpandedState(bool hasChildren)
        {
            // A folder is expanded exactly when it has children, and collapsed when it is empty.
            IsExpanded = hasChildren;
        }

        protected override void ItemChanged(PropertyChangedEventArgsBase args)
        {
            base.ItemChanged(args);

            // Only item-list collection changes are handled, and only outside test projects.
            if(!DomainItem.IsInTestProject() && args.PropertyName == nameof(DomainItem.Items) && args.IsCollectionProperty)
            {
                var collectionargs = args.AsCollectionPropertyChangedEventArgs().EventArgs;

                UpdateAnyTestFunctionsCopiedFromTestProject(collectionargs);
            }
        }

        private void Folder_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsExpanded))
            {
                Icon = IsExpanded ? expandedIcon : collapsedIcon;
            }
        }
    }
}
