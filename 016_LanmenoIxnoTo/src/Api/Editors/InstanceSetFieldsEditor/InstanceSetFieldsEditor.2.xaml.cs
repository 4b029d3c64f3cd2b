/*
 * Shows a modal dialog that edits the fields of a value of a complex type and returns the edited
 * value in serialized form. Execute builds a SetFieldsViewModel from the type, value and scope
 * data, binds it as the DataContext, can place the window relative to its owner, and blocks in
 * ShowDialog. SaveClick closes with a true result only when every child field of the model reports
 * a valid value, and Value then reads the result through the model's ToJsonOrXml. After the field
 * list loads, it walks the visual tree of each rendered item to find the widest TextBlock, then
 * caps the first column of every item's Grid at that width plus 20.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Lanmeno.IxnoTo.API.Editors.InstanceSetFieldsEditor.Models;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Plugin.Common;
using Lanmeno.Beltaro.Plugin.UI.Windows;


namespace Lanmeno.IxnoTo.API.Editors.InstanceSetFieldsEditor
{
    public partial class InstanceSetFieldsEditor : CustomWindow
    {
        /// <summary>
        /// Added to the owner's Top and Left, so an owner at (100, 50) opens this dialog at (123,
        /// 73).
        /// </summary>
        private const int relativeOpenOffset = 23;
        private SetFieldsViewModel model;
        private readonly bool openRelativeToOwner;

        /// <summary>
        /// Stays null until Execute has built the model, and is meant to be read after Execute
        /// returns true.
        /// </summary>
        public object Value => model?.ToJsonOrXml();

        /// <summary>
        /// Saved layout is used only when the window is not placed relative to its owner, because
        /// Execute sets the position and size itself in that case.
        /// </summary>
        protected override bool PersistLayout => !openRelativeToOwner;

        /// <summary>
        /// The parameterless form, which the inline editor uses, takes the application's main
        /// window as owner and keeps default placement.
        /// </summary>
        public InstanceSetFieldsEditor() : this(Application.Current.MainWindow, false) { }

        public InstanceSetFieldsEditor(Window owner, bool openRelativeToOwner)
        {
            this.InitializeComponent();
            // An owner is required because relative placement reads its Top, Left, size and state.
            this.Owner = owner ?? throw new ArgumentNullException("owner");
            this.openRelativeToOwner = openRelativeToOwner;
        }

        /// <summary>
        /// Returns true only when Save succeeds; closing any other way leaves DialogResult null,
        /// which GetValueOrDefault turns into false.
        /// </summary>
        public bool Execute(ITypeReference type, object value, ScopedData scopedData, string path, UIController controller)
        {
            Title = "Values Editor";
            model = new SetFieldsViewModel(type, value, scopedData, controller);
            model.Path = path;
            this.DataContext = model;

            // Copies the owner's size and window state, so the dialog covers the owner's area
            // shifted by the offset.
            if (openRelativeToOwner)
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Top = Owner.Top + relativeOpenOffset;
                Left = Owner.Left + relativeOpenOffset;
                Width = Owner.Width;
                Height = Owner.Height;
                WindowState = Owner.WindowState;
            } 

            return ShowDialog().GetValueOrDefault();
        }

        public override string ToString()
        {
            return "Values Editor";
        }

        /// <summary>
        /// Setting DialogResult to true is what makes Execute return true and the caller read
        /// Value.
        /// </summary>
        private void SaveClick(object sender, RoutedEventArgs e)
        {
            if (model == null || !model.Children.All(x => x.ValueIsValid))
            {
                MessageBox.Show("Please fix validation issues before saving.", "Validation Issues", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            else
            {
                this.DialogResult = true;
                Close();
            }
        }

        /// <summary>
        /// Runs after the items are rendered, because the measuring below needs generated
        /// containers and real ActualWidth values.
        /// </summary>
        private void Fields_Loaded(object sender, RoutedEventArgs e)
        {
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));

            var maxWith = this.GetFieldsMaxWidth();
            foreach (var grid in this.GetFieldsGrid())
            {
                // A widest text of 130 gives a first-column cap of 150.
                this.SetGridRowMaxWidth(grid, maxWith + 20);
            }
        }

        /// <summary>
        /// Only the first column is capped, and a grid with no column definitions is left
        /// unchanged.
        /// </summary>
        private void SetGridRowMaxWidth(Grid grid, double maxwith)
        {
            if (grid.ColumnDefinitions.Any())
            {
                grid.ColumnDefinitions.FirstOrDefault().MaxWidth = maxwith;
            }
        }

        /// <summary>
        /// Items without a generated container are skipped. The casts expect each item to hold a
        /// Border, then a StackPanel whose child at index 1 is the ContentPresenter searched for a
        /// TextBlock.
        /// </summary>
        private double GetFieldsMaxWidth()
        {
            double maxWidth = 0;
            for (int index = 0; index < this.fields.Items.Count; index++)
            {
                var listViewItem = (ListViewItem)this.fields.ItemContainerGenerator.ContainerFromIndex(index);
                if (listViewItem == null)
                {
                    continue;
                }
                var border = (Border)VisualTreeHelper.GetChild(listViewItem, 0);
                var panel = (StackPanel)VisualTreeHelper.GetChild(border, 0);
                var row = (GridViewRowPresenter)VisualTreeHelper.GetChild(panel, 0);
                var col = (ContentPresenter)VisualTreeHelper.GetChild(panel, 1);
                var text = FindFirstChild<TextBlock>(col);
                maxWidth = Math.Max(maxWidth, text.ActualWidth);
            }
            return maxWidth;
        }

        /// <summary>
        /// Uses the same walk as GetFieldsMaxWidth but collects the first Grid under each item's
        /// content presenter.
        /// </summary>
        private IEnumerable<Grid> GetFieldsGrid()
        {
            var grids = new List<Grid>();
            for (int index = 0; index < this.fields.Items.Count; index++)
            {
                var listViewItem = (ListViewItem)this.fields.ItemContainerGenerator.ContainerFromIndex(index);
                if (listViewItem == null)
                {
                    continue;
                }
                var border = (Border)VisualTreeHelper.GetChild(listViewItem, 0);
                var panel = (StackPanel)VisualTreeHelper.GetChild(border, 0);
                var col = (ContentPresenter)VisualTreeHelper.GetChild(panel, 1);

                grids.Add(FindFirstChild<Grid>(col));
            }
            return grids;
        }

        /// <summary>
        /// Checks all direct children before it recurses into any child subtree, in order, so a
        /// direct child wins over a deeper match. Children that are not FrameworkElements are
        /// stored as null and skipped, and null means nothing matched.
        /// </summary>
        private static T FindFirstChild<T>(FrameworkElement element) where T : FrameworkElement
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            var children = new FrameworkElement[count];
            for (int index = 0; index < count; index++)
            {
                var child = VisualTreeHelper.GetChild(element, index) as FrameworkElement;
                children[index] = child;

                if (child is T)
                {
                    return child as T;
                }
            }

            for (int index = 0; index < count; index++)
            {
                if (children[index] != null)
                {
                    var childElement = FindFirstChild<T>(children[index]);

                    if (childElement != null)
                    {
                        return childElement;
                    }
                }
            }

            return null;
        }
    }
}
