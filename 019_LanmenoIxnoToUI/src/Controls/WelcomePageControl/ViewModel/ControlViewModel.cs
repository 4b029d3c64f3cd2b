/*
 * Builds the welcome page's list of recent solutions from the controller's stored paths and offers
 * four commands that each open a web page. Each recent entry is wrapped in a
 * RecentSolutionFileViewModel, and this class listens to its not-found event so that a missing
 * file is dropped from the list once the user tries to open it. HasRecentSolutions is worked out
 * from the collection each time it is read.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Lanmeno.Beltaro.Common.Sdk;
using Lanmeno.IxnoTo.UI.Helpers;
using Lanmeno.Beltaro.Sdk.UI.Commands;

namespace Lanmeno.IxnoTo.UI.Controls.WelcomePageControl.ViewModel
{
    internal sealed class ControlViewModel
    {
        /// <summary>
        /// Prop: RecentSolutionFiles
        /// </summary>
        public ObservableCollection<RecentSolutionFileViewModel> RecentSolutionFiles { get; }

        /// <summary>
        /// Prop: HasRecentSolutions
        /// </summary>
        public bool HasRecentSolutions => RecentSolutionFiles.Any();

        /// <summary>
        /// Cmd: SampleSolutionsCommand
        /// </summary>
        public ICommand SampleSolutionsCommand { get; }

        /// <summary>
        /// Cmd: TutorialsCommand
        /// </summary>
        public ICommand TutorialsCommand { get; }

        /// <summary>
        /// Cmd: FindOutMoreCommand
        /// </summary>
        public ICommand FindOutMoreCommand { get; }

        /// <summary>
        /// Cmd: CommunityCommand
        /// </summary>
        public ICommand CommunityCommand { get; }

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="controller">Controller</param>
        public ControlViewModel(MainViewController controller)
        {
            // The collection must be filled before the loop below, which subscribes to the items
            // it holds.
            RecentSolutionFiles = new ObservableCollection<RecentSolutionFileViewModel>(
                controller
                    .GetRecentSolutionFilePaths()
                    .Select(p => new RecentSolutionFileViewModel(p, controller)));

            foreach (var solutionFile in RecentSolutionFiles)
            {
                // The handler casts the sender back to RecentSolutionFileViewModel and removes it
                // from RecentSolutionFiles.
                solutionFile.SolutionFileNotFound += SolutionFileModel_SolutionFileNotFound;
            }

            // Each command wraps a parameterless private method.
            SampleSolutionsCommand = new DelegateCommand(SampleSolutions);
            TutorialsCommand = new DelegateCommand(Tutorials);
            FindOutMoreCommand = new DelegateCommand(FindOutMore);
            CommunityCommand = new DelegateCommand(Community);
        }

        /// <summary>
        /// Event handler for when a solution file has been found to be not existing.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Args</param>
        private void SolutionFileModel_SolutionFileNotFound(object sender, EventArgs e)
            => RecentSolutionFiles.Remove((RecentSolutionFileViewModel)sender);

        /// <summary>
        /// Each of these four methods passes a different WebResources address to
        /// WebHelper.DisplayHelp.
        /// </summary>
        private void SampleSolutions() => WebHelper.DisplayHelp(WebResources.SamplesBaseURL);

        private void Tutorials() => WebHelper.DisplayHelp(WebResources.TutorialsUrl);

        private void FindOutMore() => WebHelper.DisplayHelp(WebResources.HelpUrl);

        private void Community() => WebHelper.DisplayHelp(WebResources.BaseCommunityURL);
    }
}
