/*
 * An inline property-grid editor that shows and changes a process reference held by the
 * PropertyItemValue in its DataContext, either directly or wrapped in an IDesignerProperty. When
 * the DataContext arrives, the editor shows the referenced process's qualified path and refreshes
 * it whenever the value changes. Clicking the toggle opens a popup that reloads the processes of
 * the owning component's solution and preselects the current one. When the popup closes, a new
 * ProcessReference is written back only if a different process was chosen, and that write raises
 * the refresh.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Lanmeno.IxnoTo.Api.Extensions;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Domain.Helpers;
using Lanmeno.Beltaro.Interfaces.Async;
using Lanmeno.Beltaro.Interfaces.Plugin.ComponentProperties;
using Lanmeno.Wpf.PropertyGrid;
using Function = Lanmeno.IxnoTo.Api.Model.Function;
using Process = Lanmeno.Beltaro.Domain.Process;
using Service = Lanmeno.IxnoTo.Api.Model.Service;
using Solution = Lanmeno.Beltaro.Domain.Solution;

namespace Lanmeno.IxnoTo.Api.Editors.ProcessInlineEditor
{
    /// <summary>
    /// Interaction logic for ProcessInlineEditor.xaml
    /// </summary>
    public partial class ProcessInlineEditor : UserControl
    {
        public ProcessInlineEditor()
        {
            InitializeComponent();

            // The DataContext is normally assigned after construction, so the setup waits for this
            // event instead of running here.
            this.DataContextChanged += ProcessInlineEditor_DataContextChanged;
        }

        private void ProcessInlineEditor_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext != null)
            {
                RefreshDisplayedValue();
                // Whenever the property item value raises PropertyChanged, such as after
                // SetProcessReference writes a new reference, the shown text is recomputed.
                GetPropertyItemValue().PropertyChanged += (_, _) =>
                {
                    RefreshDisplayedValue();
                };
            }
        }

        private void PopupToggle_Click(object sender, RoutedEventArgs e)
        {
            // The popup is sized to this control's current width, so the list is exactly as wide
            // as the editor.
            ValueContainerPopup.Width = ActualWidth;
            ValueContainerPopup.IsOpen = true;
        }

        private void ValueContainerPopup_Opened(object sender, EventArgs e)
        {
            // The toggle's state follows the popup's own Opened and Closed events, so it stays in
            // step however the popup opens or closes.
            PopupToggle.IsChecked = true;
            // The options are reloaded from the solution each time the popup opens, before the
            // current reference is selected among them.
            ProcessOptionControl.RefreshValues(GetSolution());
            IProcessReference processReference = GetProcessReference();
            if (processReference != null)
            {
                ProcessOptionControl.SetSelectedProcess(processReference);
            }
        }

        private void ValueContainerPopup_Closed(object sender, EventArgs e)
        {
            PopupToggle.IsChecked = false;
            // Get the selected process and set the underlying value to a new reference to this process
            Process selectedProcess = ProcessOptionControl.SelectedProcess;
            if (selectedProcess != null)
            {
                // Processes are compared by Id, so choosing the process already referenced writes
                // nothing. With no current reference the right side is null, so any selection is
                // written.
                if (selectedProcess.Id != GetProcessReference()?.Id)
                {
                    SetProcessReference(ProcessReference.Create(selectedProcess));
                }
            }
        }

        private void RefreshDisplayedValue()
        {
            IProcessReference processReference = GetProcessReference();
            // There are three cases: no reference shows empty text, an invalid reference shows its
            // stored Name, and a valid reference shows the display path of the matching process.
            if (processReference == null)
            {
                SetDisplayedValue(string.Empty);
                return;
            }

            if (!processReference.IsValid)
            {
                SetDisplayedValue(processReference.Name);
                return;
            }

            // A valid reference is expected to resolve; First throws InvalidOperationException if
            // no process in the solution has this Id.
            Process displayedProcess = GetSolution().AllProcesses.First(p => p.Id == processReference.Id);
            SetDisplayedValue(NamedItemUtilities.GetDisplayQualifiedPath(displayedProcess.QualifiedPath));
        }

        private Solution GetSolution()
        {
            PropertyItemValue propertyValue = GetPropertyItemValue();
            // Only Function and Service components are handled; any other component type throws.
            return propertyValue.ParentProperty.Component switch
            {
                Function function => function.DomainItem.GetSolution(),
                Service service => service.DomainItem.GetSolution(),
                _ => throw new Exception("Unhandled component type.")
            };
        }

        private void SetDisplayedValue(string displayedValue)
        {
            // The same text fills both the text box and the toggle's tooltip.
            PopupToggleOnText.ToolTip = ProcessNameTextBox.Text = displayedValue;
        }

        private IProcessReference GetProcessReference()
        {
            PropertyItemValue propertyValue = GetPropertyItemValue();
            // SetProcessReference mirrors this unwrapping, so reads and writes reach the same
            // underlying value.
            return propertyValue.Value is IDesignerProperty designerProperty ?
                (IProcessReference)designerProperty.Value : (IProcessReference)propertyValue.Value;
        }

        private void SetProcessReference(IProcessReference value)
        {
            PropertyItemValue propertyValue = GetPropertyItemValue();
            if (propertyValue.Value is IDesignerProperty designerProperty)
            {
                designerProperty.Value = value;
            }
            else
            {
                propertyValue.Value = value;
            }
        }

        private PropertyItemValue GetPropertyItemValue()
        {
            // A DataContext of another type fails the cast with InvalidCastException, and a null
            // one throws NullReferenceException.
            return ((PropertyItemValue)DataContext) ?? throw new NullReferenceException("DataContext cannot be null.");
        }
    }
}
