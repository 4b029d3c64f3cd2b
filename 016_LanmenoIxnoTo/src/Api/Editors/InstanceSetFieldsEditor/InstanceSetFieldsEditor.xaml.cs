using Lanmeno.IxnoTo.Api.Editors.InstanceSetFieldsEditor.Models;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Interfaces.Plugin.Types;
using Lanmeno.Beltaro.Sdk.UI.UXServices;
using Lanmeno.Beltaro.Sdk.UI.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics.CodeAnalysis;

namespace Lanmeno.IxnoTo.Api.Editors.InstanceSetFieldsEditor
{
    /// <summary>
    /// Interaction logic for the <see cref="InstanceSetFieldsEditor"/>.
    /// </summary>
    public partial class InstanceSetFieldsEditor : CustomWindow
    {
        #region Constants

        /// <summary>
        /// Offset in pixels.
        /// </summary>
        private const int RelativeOpenOffset = 23;

        #endregion

        #region Fields

        /// <summary>
        /// Set fields value view model.
        /// </summary>
        private SetFieldsViewModel model;

        /// <summary>
        /// Indicates whether the <see cref="InstanceSetFieldsEditor"/> window should be opened according to the <see cref="Window.Owner"/>.
        /// </summary>
        private readonly bool openRelativeToOwner;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceSetFieldsEditor"/> class.
        /// </summary>
        public InstanceSetFieldsEditor() : this(System.Windows.Application.Current.MainWindow, openRelativeToOwner: false) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="InstanceSetFieldsEditor"/> class.
        /// </summary>
        /// <param name="owner">The <see cref="Window"/> that owns the <see cref="InstanceSetFieldsEditor"/>.</param>
        /// <param name="openRelativeToOwner">if set to <c>true</c> the <see cref="InstanceSetFieldsEditor"/> window is opened according to the <see cref="Window.Owner"/>.</param>
        /// <exception cref="ArgumentNullException">owner</exception>
        public InstanceSetFieldsEditor(System.Windows.Window owner, bool openRelativeToOwner)
        {
            // The owner is needed later to position the window and is required here; the
            // parameterless constructor passes the application main window.
            this.InitializeComponent();
            this.Owner = owner ?? throw new System.ArgumentNullException(nameof(owner));
            this.openRelativeToOwner = openRelativeToOwner;
        }

        #region Properties

        /// <summary>
        /// Returns the value of the set fields editor.
        /// </summary>
        public object Value => this.model?.ToJson();

        /// <summary>
        /// Indicates whether the <see cref="CustomWindow"/> should be persisted its <c>Place</c> and <c>Size</c>
        /// in the <see cref="ExternalSettings"/> when it is closed.
        /// </summary>
        protected override bool PersistLayout => !this.openRelativeToOwner;

        #endregion

        #region Methods

        /// <summary>
        /// Executes the value of the set fields editor for the specified <paramref name="type"/>, <paramref name="value"/> and <paramref name="scopedData"/>.
        /// </summary>
        /// <param name="type">The type of the value to be set.</param>
        /// <param name="value">The value of the set fields editor.</param>
        /// <param name="scopedData">The scoped data for the expression editor UI elements.</param>
        /// <param name="path">The path of the current property.</param>
        /// <param name="controller">The controller.</param>
        /// <returns>Returns <see langword="true" /> if the user clicks OK, <see langword="false" /> otherwise.</returns>
        public bool Execute(ITypeReference type, object value, ScopedData scopedData, string path, UIController controller)
        {
            // Builds a new view model on every call, so an instance can be reused, but Value
            // reflects only the last call.
            this.Title = "Values Editor";

            this.model = new SetFieldsViewModel(type, value, scopedData, controller)
            {
                Path = path
            };

            this.DataContext = this.model;

            // Opening over the owner uses its size and state, shifted by 23 px on each axis; for
            // example, an owner at (100, 50) puts this window at (123, 73). PersistLayout is then
            // off so this placement is not saved.
            if (this.openRelativeToOwner)
            {
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                this.Top = this.Owner.Top + RelativeOpenOffset;
                this.Left = this.Owner.Left + RelativeOpenOffset;
                this.Width = this.Owner.Width;
                this.Height = this.Owner.Height;
                this.WindowState = this.Owner.WindowState;
            }

            // Closing without Save leaves DialogResult unset, so a null result counts as false.
            return this.ShowDialog().GetValueOrDefault();
        }

        /// <summary>
        /// Returns the <c>Title</c> of this Window.
        /// </summary>
        /// <returns>The Title of this Window.</returns>
        public override string ToString()
        {
            return "Values Editor";
        }

        /// <summary>
        /// Saving is blocked while any field reports an invalid value, or when Execute has not
        /// created a model.
        /// </summary>
        private void SaveClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Check whether any validation rules have been broken
            if (this.model is null
                || !this.model.Children.All(x => x.ValueIsValid))
            {
                System.Windows.MessageBox.Show("Please fix validation issues before saving.", "Validation Issues", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;
            }

            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Widths are measured only after the list has loaded, because ActualWidth and the item
        /// containers do not exist earlier.
        /// </summary>
        private void Fields_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // focus on first editable item
            this.MoveFocus(new System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.First));

            // The name column of every row is capped at the widest label plus 20 px, e.g. labels
            // of 60 and 85 give a cap of 105 on every row.
            double maxWidth = this.GetFieldsMaxWidth();

            foreach (Grid gridRow in this.GetFieldsGrid())
            {
                SetGridRowMaxWidth(gridRow, maxWidth + 20);
            }
        }

        private static void SetGridRowMaxWidth(Grid grid, double maxwith)
        {
            if (grid.ColumnDefinitions.Any())
                grid.ColumnDefinitions.FirstOrDefault().MaxWidth = maxwith;
        }

        private double GetFieldsMaxWidth()
        {           
            double width = 0;
            
            // The cast chain depends on the item container template, ListViewItem > Border >
            // StackPanel > (Rectangle, ContentPresenter); child index 1 skips the 4 px Rectangle.
            // Any change to that template breaks this code and the same chain in GetFieldsGrid.
            for (int j = 0; j < this.fields.Items.Count; j++)
            {
                // Off-screen rows of the virtualized list have no container yet.
                if (this.fields.ItemContainerGenerator.ContainerFromIndex(j) == null)
                    continue;

                ContentPresenter container = (ContentPresenter)VisualTreeHelper.GetChild((StackPanel)VisualTreeHelper.GetChild((System.Windows.Controls.Border)VisualTreeHelper.GetChild((ListViewItem)this.fields.ItemContainerGenerator.ContainerFromIndex(j), 0), 0), 1);

                TextBlock myTemplate = FindFirstChild<TextBlock>(container);

                width = Math.Max(width, myTemplate.ActualWidth);
            }

            return width;
        }

        private IEnumerable<Grid> GetFieldsGrid()
        {
            List<Grid> gridsList = new();
            for (int j = 0; j < this.fields.Items.Count; j++)
            {
                // Off-screen rows of the virtualized list have no container yet.
                if (this.fields.ItemContainerGenerator.ContainerFromIndex(j) == null)
                    continue;

                ContentPresenter container = (ContentPresenter)VisualTreeHelper.GetChild((StackPanel)VisualTreeHelper.GetChild((System.Windows.Controls.Border)VisualTreeHelper.GetChild((ListViewItem)this.fields.ItemContainerGenerator.ContainerFromIndex(j), 0), 0), 1);

                gridsList.Add(FindFirstChild<Grid>(container));
            }

            return gridsList;
        }

        /// <summary>
        /// Breadth-first at each level: all direct children are checked before any subtree is
        /// searched. Returns null when nothing matches.
        /// </summary>
        private static T FindFirstChild<T>(FrameworkElement element) where T : FrameworkElement
        {
            int count = VisualTreeHelper.GetChildrenCount(element);
            FrameworkElement[] childrenItems = new FrameworkElement[count];

            for (int i = 0; i < count; i++)
            {
                FrameworkElement child = VisualTreeHelper.GetChild(element, i) as FrameworkElement;
                childrenItems[i] = child;

                if (child is T target)
                {
                    return target;
                }
            }

            for (int i = 0; i < count; i++)
            {
                if (childrenItems[i] is not null)
                {
                    T target = FindFirstChild<T>(childrenItems[i]);
                    if (target is not null)
                    {
                        return target;
                    }
                }
            }

            return null;
        }

        #endregion
    }
}
