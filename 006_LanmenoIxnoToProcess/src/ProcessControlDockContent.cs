using System.ComponentModel;
using System.Windows.Controls;
using Lanmeno.IxnoTo.Api.Model;
using Lanmeno.IxnoTo.UI.Controls.ProcessControl;

namespace Lanmeno.IxnoTo.UI
{
    /// <summary>
    /// The dockable container for the process editing window.
    /// </summary>
    internal class ProcessControlDockContent : ADocumentContent
    {
        private ProcessBase process; // Reference to the underlying process entity
        /// <summary>
        /// Holds the same reference as the base mainViewController.
        /// </summary>
        private MainViewController controller;
        public ProcessControl ProcessControl {get; }

        /// <summary>
        /// Initializes a new instance of the ProcessControlDockContent class.
        /// </summary>
        /// <param name="mainViewController">Reference to the main view controller.</param>
        /// <param name="process">Underlying process entity for the control.</param>
        public ProcessControlDockContent(MainViewController mainViewController, ProcessBase process) : base(mainViewController)
        {
            this.controller = mainViewController;
            this.process = process;

            // Create the UI for the process
            ProcessControl = new ProcessControl(mainViewController, this.process, this) { Tag = this.process };
            
            Content = ProcessControl;

            // Register for useful events
            Closing += ProcessControlDockContent_Closing;
            Closed += ProcessControlDockContent_Closed;
            IsActiveChanged += ProcessControlDockContent_IsActiveChanged;

            // Set titles
            Title = process.Name;
            // Title and tooltip start as the process name. process_PropertyChanged keeps them in
            // step.
            ToolTip = process.Name;

            // Listen for changes to the process' name
            process.PropertyChanged += process_PropertyChanged;
        }

        /// <summary>
        /// The tag is the process entity assigned to ProcessControl.Tag in the constructor.
        /// </summary>
        public override object Tag => ProcessControl.Tag;

        public virtual bool ThisProcessIsSelectedInSolutionExplorer
        {
            get { return thisProcessIsSelectedInSolutionExplorer; }
            set
            {
                // PropertyChanged is raised on every set, even when the value is unchanged.
                thisProcessIsSelectedInSolutionExplorer = value;
                this.RaisePropertyChanged(nameof(ThisProcessIsSelectedInSolutionExplorer));
            }
        }

        private bool thisProcessIsSelectedInSolutionExplorer = false;

        private bool IsReadMode()
        {
            bool isReadMode = false;
            // With no read-mode process id set, no tab is in read mode.
            if (controller.ReadModeProcessId != null )
            {
                isReadMode = process.Id == controller.ReadModeProcessId;
            }
            return isReadMode;
        }

        private void ProcessControlDockContent_Closing(object sender, CancelEventArgs e)
        {
            // Unhook the name changed event
            process.PropertyChanged -= process_PropertyChanged;

            // If this was the active process, clear the current object (because if we're selecting
            // the next process tab then it will give us an empty property control while we wait
            // for the new active process to be determined)
            if (IsActive)
            {
                // CurrentObject is cleared so the property window is blank until the next active
                // process is determined.
                controller.UIController.CurrentObject = null;
            }
            // Closing the read-mode tab also resets the stored read-mode process id.
            if (IsReadMode())
            {
                controller.ResetReadModeProcessId();
            }
        }

        /// <summary>
        /// Event handler for the process name changed event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void process_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change refreshes the title, not only a change of Name.
            Title = process.Name;
            ToolTip = process.Name;
        }

        private void ProcessControlDockContent_Closed(object sender, System.EventArgs e)
        {
            // Runs on Closed, after the Closing handler has already unhooked process events.
            ProcessControl.Dispose();
        }

        private void ProcessControlDockContent_IsActiveChanged(object sender, System.EventArgs e)
        {
            if (IsActive)
            {
                try
                {
                    // The current object is captured before selecting the process, because setting
                    // IsSelected may change it.
                    var selectedItem = controller.UIController.CurrentObject;
                    if (!process.IsSelected)
                    {
                        process.IsSelected = true;
                        // The read-mode editor tab is closed only when this process was not
                        // already selected.
                        controller.CloseReadModeProcessEditorTab();
                    }
                    // Select input or output using the saved selection
                    if (selectedItem == process.Parameters || selectedItem == process.Result)
                    {
                        // A selected input or output of this process keeps its selection instead
                        // of falling back to the tree selection.
                        controller.UIController.CurrentObject = selectedItem;
                        return;
                    }

                    // Select the item for the process tree view
                    var item = (ProcessControl.processTreeListView.SelectedItem as UIItem);

                    // If process has no items, or we are in readmode, then do nothing
                    if ((ProcessControl.processTreeListView.Items.Count == 1 && ProcessControl.processTreeListView.Items[0] is DummyItem) || IsReadMode())
                        return;

                    // If no current objects are available (i.e. no items selected), set to the process
                    if (item == null || item is DummyItem)
                        controller.UIController.ClearCurrentObject(process);
                    else
                        controller.UIController.CurrentObject = item;
                }
                catch
                {
                    // Error finding current object (likely when the underlying list has changed colleciton, so do nothing)
                    controller.UIController.CurrentObject = null;
                }
            }
        }
    }
}
