/*
 * Shows a domain folder as a tree item whose icon follows its expansion state. Both icons are
 * loaded once in the constructor, and a handler on the folder's own PropertyChanged swaps them
 * whenever IsExpanded changes.
 */
using System.Windows.Controls;
using Lanmeno.IxnoTo.API.Interfaces;
using Lanmeno.IxnoTo.Resources;
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.IxnoTo.API.Model
{
    public class Folder : ItemContainer<Domain.Folder>, IInPlaceNameEditorItem
    {
        private readonly ControlTemplate expandedIcon;
        private readonly ControlTemplate collapsedIcon;

        internal Folder(Domain.Folder domainItem, UIController controller)
            : base(domainItem, controller, AppIcon.FolderClosed)
        {
            expandedIcon = IconManager.GetIcon(AppIcon.FolderOpen);
            collapsedIcon = IconManager.GetIcon(AppIcon.FolderClosed);
            Icon = collapsedIcon;
            PropertyChanged += Folder_PropertyChanged;
        }

        protected override void SetExpandedState(bool hasChildren)
        {
            // A folder is expanded exactly when it has children, so an empty folder is shown
            // collapsed.
            IsExpanded = hasChildren;
        }

        private void Folder_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "IsExpanded")
                return;

            // Reuses the cached templates, so toggling the folder never reloads icons.
            Icon = IsExpanded ? expandedIcon : collapsedIcon;
        }
    }
}
