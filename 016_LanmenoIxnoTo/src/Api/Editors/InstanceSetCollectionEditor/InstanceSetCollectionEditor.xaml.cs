/*
 * Hosts a modal list editor for a collection-typed value. Execute checks that the type is
 * enumerable with a known element type, builds a SetCollectionViewModel as the data context, can
 * place the window over its owner, and then blocks in ShowDialog. Once the dialog returns, the
 * caller reads Value, which serializes the model. Save closes the dialog with a true result only
 * when a model exists and every item passes IsValidForSave. A handler on the list's Items keeps
 * selection and keyboard focus sensible as rows are added and removed.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Lanmeno.Beltaro.Interfaces.Plugin.Contexts;
using Lanmeno.Beltaro.Domain;
using Lanmeno.IxnoTo.Api.Editors.InstanceSetCollectionEditor.Models;
using Lanmeno.IxnoTo.Api.Editors.InstanceSetFieldsEditor.Models;
using Lanmeno.IxnoTo.Api.Helpers;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.UI.Windows;
using Lanmeno.Beltaro.AssemblyResolution;
using System.Text.Json;
using Lanmeno.IxnoTo.Api.Editors.Common;

namespace Lanmeno.IxnoTo.Api.Editors.InstanceSetCollectionEditor
{
    /// <summary>
    /// Interaction logic for InstanceSetCollectionEditor.xaml
    /// </summary>
    public partial class InstanceSetCollectionEditor : CustomWindow
    {
        /// <summary>
        /// Offset added to the owner's Top and Left, so the window opens shifted down and to the
        /// right of its owner rather than exactly covering it.
        /// </summary>
        private const int relativeOpenOffset = 23;

        private SetCollectionViewModel model;
        private readonly bool openRelativeToOwner;

        /// <summary>
        /// The parameterless form uses the application's main window as owner and the normal
        /// startup placement.
        /// </summary>
        public InstanceSetCollectionEditor()
            : this(Application.Current.MainWindow, false)
        {
        }

        public InstanceSetCollectionEditor(Window owner, bool openRelativeToOwner)
        {
            this.InitializeComponent();

            // An owner is required because relative placement in Execute reads its position, size
            // and window state.
            Owner = owner ?? throw new ArgumentNullException(nameof(owner));
            ((INotifyCollectionChanged)Fields.Items).CollectionChanged += InstanceSetCollectionEditor_CollectionChanged;

            this.openRelativeToOwner = openRelativeToOwner;
        }

        protected override bool PersistLayout => !openRelativeToOwner;

        public bool Execute(ITypeReference type, object value, ScopedData scopedData, string path, UIController controller)
        {
            // Both checks return false before any window is shown, so the caller gets the same
            // result as a cancelled dialog.
            if (!type.IsEnumerable)
            {
                MessageBox.Show("This editor is only valid for collections.", "Invalid Variable", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            if (type.GetEnumerableContentType() == null)
            {
                MessageBox.Show("This collection does not have a type specified.", "Badly Formed Type", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            Title = "List Editor";
            model = new SetCollectionViewModel(type, value, scopedData, controller) { Path = path };
            DataContext = model;

            if (openRelativeToOwner)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Top = Owner.Top + relativeOpenOffset;
                Left = Owner.Left + relativeOpenOffset;
                Width = Owner.Width;
                Height = Owner.Height;
                WindowState = Owner.WindowState;
            }

            // ShowDialog returns null or false unless SaveClick set DialogResult to true, and
            // GetValueOrDefault turns null into false.
            return ShowDialog().GetValueOrDefault();
        }

        public override string ToString()
        {
            return "List Editor";
        }

        /// <summary>
        /// Null until Execute has built a model. After that it is a JSON array string, a
        /// JsonExpression, or null when there are no items or every item value is null.
        /// </summary>
        public object Value => model?.ToJSon();

        private void SaveClick(object sender, RoutedEventArgs e)
        {
            // IsValidForSave on the item model always returns true, so in practice this closes
            // whenever a model exists.
            if (model != null && model.Children.All(x => x.IsValidForSave()))
            {
                DialogResult = true;
                Close();
            }
            else
            {
                MessageBox.Show("Please fix validation issues before saving.", "Validation Issues", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void Fields_Loaded(object sender, RoutedEventArgs e)
        {
            if (Fields.Items?.Count > 0)
            {
                Fields.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
        }

        private void InstanceSetCollectionEditor_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Forces a layout pass so containers for new items exist before ContainerFromItem is
            // queried. Without it the call can return null and focus would not move.
            Fields.UpdateLayout();

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                Fields.SelectedItem = e.NewItems[0];
                var item = Fields?.ItemContainerGenerator?.ContainerFromItem(Fields.SelectedItem) as ListBoxItem;
                item?.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (!Fields.HasItems)
                {
                    AddItemButton.Focus();
                    return;
                }

                // Focus goes to the item just before the removed one. For example, removing the
                // third of a, b, c leaves a, b, and index 2 minus 1 selects b.
                int removalIndex = e.OldStartingIndex;

                // the first item was removed: move focus to the first remaining item.
                if (removalIndex == 0)
                {
                    Fields.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    return;
                }

                int nextItemToFocusIndex = removalIndex - 1;
                Fields.SelectedItem = Fields.Items[nextItemToFocusIndex];

                var item = Fields?.ItemContainerGenerator?.ContainerFromItem(Fields.SelectedItem) as ListBoxItem;
                item?.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            }
        }
    }
}
