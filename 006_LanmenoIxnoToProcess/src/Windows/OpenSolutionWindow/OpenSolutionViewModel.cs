/*
 * Drives a dialog shown when a solution needs plugin packages that are not installed. Missing
 * packages are split by whether their id is the literal "Unknown": known ones can be installed
 * from the server, and unknown ones are listed only by the component type names that reference
 * them. The install command runs on a background task through two stages, installing packages and
 * then calling the supplied loader, and records the failing stage in Status and the exception
 * message in ErrorText. Status changes also drive CanClose, and setting DialogResult ends the
 * dialog with a yes or no answer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.Beltaro.Domain;
using Lanmeno.Beltaro.Installation;
using System.Net.NetworkInformation;
using System.Net;
using System.IO;
using Lanmeno.Beltaro.Common.UI.Helpers;
using NuGet;

namespace Lanmeno.IxnoTo.Process.Windows.OpenSolutionWindow
{
    public class OpenSolutionViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Stage of the dialog; the two failure values are terminal for one run of the install
        /// command and keep the error text set by that run.
        /// </summary>
        public enum ModelStatus
        {
            ShowingMissingPackages,
            InstallingPackages,
            InstallingPackagesFailed,
            LoadingSolution,
            LoadingSolutionFailed
        }

        private ComponentManager componentManager;
        private Func<Solution> loadSolution;
        private ModelStatus status;
        private string errorText;
        private bool? dialogResult;

        /// <summary>
        /// loadSolution is not called here; it runs only after all known packages install without
        /// an exception, and its result replaces Solution.
        /// </summary>
        public OpenSolutionViewModel(ComponentManager componentManager, Solution solution, Func<Solution> loadSolution)
        {
            this.componentManager = componentManager;
            this.Solution = solution;
            this.loadSolution = loadSolution;
        }

        public Solution Solution { get; private set; }
        public ModelStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                // CanClose is derived from Status, so both notifications are raised; without the
                // second one a bound close button would keep its old state.
                status = value;
                OnPropertyChanged();
                OnPropertyChanged("CanClose");
            }
        }
        public bool HasKnownMissingPackages
        {
            get
            {
                return KnownMissingPackages.Any();
            }
        }
        public IEnumerable<MissingPackageInfo> KnownMissingPackages
        {
            get
            {
                // Every package whose id is not exactly "Unknown" counts as known and is passed to
                // the server lookup when installing.
                return Solution.MissingPackages.Where(p => p.PackageId != "Unknown")
                                               .OrderBy(p => p.PackageName);
            }
        }
        public bool HasUnknownMissingPackages
        {
            get
            {
                return UnknownMissingPackages.Any();
            }
        }
        public IEnumerable<MissingPackageInfo> UnknownMissingPackages
        {
            get
            {
                return Solution.MissingPackages.Where(p => p.PackageId == "Unknown");
            }
        }
        public IEnumerable<string> MissingComponentsOfUnknownPackages
        {
            get
            {
                // Keeps the text before the first comma of each component type name, so "Ns.Type,
                // Assembly" becomes "Ns.Type". Every name must contain a comma, because IndexOf
                // returns -1 otherwise and Substring then throws ArgumentOutOfRangeException.
                return UnknownMissingPackages.SelectMany(p => p.UsedComponentTypes.Select(t => t.Substring(0, t.IndexOf(','))))
                                             .OrderBy(t => t)
                                             .Distinct();
            }
        }
        public bool CanClose
        {
            get
            {
                // Closing is blocked only while work is running; both failure states and
                // ShowingMissingPackages allow it.
                return Status != ModelStatus.InstallingPackages && Status != ModelStatus.LoadingSolution;
            }
        }
        public bool HasError
        {
            get
            {
                return !String.IsNullOrEmpty(ErrorText);
            }
        }
        public string ErrorText
        {
            get
            {
                return errorText;
            }
            private set
            {
                errorText = value;
                OnPropertyChanged();
                OnPropertyChanged("HasError");
            }
        }
        public bool? DialogResult
        {
            get { return dialogResult; }
            private set
            {
                dialogResult = value;
                OnPropertyChanged();
            }
        }

        private ICommand installPluginsAndOpenCommand;
        /// <summary>
        /// Commands are created on first access and cached, so bindings always receive the same
        /// instance.
        /// </summary>
        public ICommand InstallPluginsAndOpenCommand
        {
            get
            {
                if (installPluginsAndOpenCommand == null)
                    installPluginsAndOpenCommand = new DelegateCommand(InstallPackagesAndLoadSolution);
                return installPluginsAndOpenCommand;
            }
        }
        private ICommand openSolutionCommand;
        public ICommand OpenSolutionCommand
        {
            get
            {
                if (openSolutionCommand == null)
                    openSolutionCommand = new DelegateCommand(() => DialogResult = true);
                return openSolutionCommand;
            }
        }
        private ICommand doNotOpenCommand;
        public ICommand DoNotOpenCommand
        {
            get
            {
                if (doNotOpenCommand == null)
                    doNotOpenCommand = new DelegateCommand(() => DialogResult = false);
                return doNotOpenCommand;
            }
        }

        /// <summary>
        /// The work runs on a thread-pool task, so every Status, ErrorText, Solution and
        /// DialogResult notification below is raised from that task and not from the caller's
        /// thread.
        /// </summary>
        private void InstallPackagesAndLoadSolution()
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Status = ModelStatus.InstallingPackages;
                try
                {
                    InstallPackages();
                }
                catch (Exception ex)
                {
                    // Any exception from the connection test, the package lookup or the install
                    // ends here; the message is shown and loading is not attempted.
                    ErrorText = ex.Message;
                    Status = ModelStatus.InstallingPackagesFailed;
                    return;
                }

                Status = ModelStatus.LoadingSolution;
                try
                {
                    Solution = loadSolution();
                }
                catch (Exception ex)
                {
                    ErrorText = ex.Message;
                    Status = ModelStatus.LoadingSolutionFailed;
                    return;
                }

                // Reached only when both stages succeed; the dialog then closes as accepted with
                // the freshly loaded Solution.
                DialogResult = true;
            });
        }

        /// <summary>
        /// The repository is checked first so that an unreachable source fails with a short message
        /// before any package is installed. If a later package fails, the ones already installed
        /// stay installed.
        /// </summary>
        private void InstallPackages()
        {
            TestRemotePluginRepositoryConnection();
            IEnumerable<string> packagesToInstall = KnownMissingPackages.Select(p => p.PackageId);
            foreach (string nextPackageId in packagesToInstall)
            {
                // The server list is fetched again for each package, and Single throws when no
                // server package, or more than one, has the id; the caller reports that as an
                // install failure.
                IPackage next = componentManager.GetServerPackages().Single(p => p.Id == nextPackageId);
                componentManager.Install(next);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        private static void TestRemotePluginRepositoryConnection()
        {
            // The repository setting is parsed as a URI; a file URI is checked as a local
            // directory, and any other scheme is checked over the network.
            Uri repositoryAddress = new Uri(Settings.Instance.PluginUpdateRepository);
            if (repositoryAddress.IsFile)
                TestFilePluginRepository(repositoryAddress);
            else
                TestInternetPluginRepository(repositoryAddress);
        }
        private static void TestFilePluginRepository(Uri repositoryAddress)
        {
            if (!Directory.Exists(repositoryAddress.LocalPath))
                throw new Exception($"Directory [{repositoryAddress.LocalPath}] does not exist.");
        }
        private static void TestInternetPluginRepository(Uri repositoryAddress)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                throw new Exception("Internet connection not detected.");
            using (WebClient client = new WebClient())
            {
                // A request to a public site is made first and is not wrapped, so a failure here
                // surfaces as the WebClient exception's own message. Only a failure to reach the
                // repository itself is replaced by the fixed text below.
                client.OpenRead("http://www.google.com").Dispose();
                try
                {
                    client.OpenRead(repositoryAddress).Dispose();
                }
                catch
                {
                    throw new Exception("Update Server could not be contacted.");
                }
            }
        }
    }
}
