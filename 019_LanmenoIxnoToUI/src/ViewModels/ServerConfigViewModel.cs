/*
 * Backs the dialog that adds a server configuration, or edits the selected one, in the deploy view
 * model's list. The constructor fills the shared static ServerNameList with lowercased existing
 * names. It then either creates a Server with the first free default name or takes a clone of the
 * selected server and drops its original name from the list. SaveCommand, built lazily for the
 * chosen mode, writes CurrentServerConfig back into the deploy list and sets DialogResult to true,
 * raising PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Lanmeno.IxnoTo.UI.Configuration;
using Lanmeno.IxnoTo.UI.Windows.DeployWindow.ViewModels;
using Lanmeno.Beltaro.Sdk.UI.Commands;

namespace Lanmeno.IxnoTo.UI.ViewModels
{
    public class ServerConfigViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Static and replaced by every constructor, so it reflects the list as it stood when the
        /// latest instance was created. Names are stored lowercased with the current culture.
        /// </summary>
        public static List<string> ServerNameList;

        private Server currentServerConfig;
        private readonly ServerConfigDetailDisplayMode displayMode;
        private readonly DeployViewModel deployViewModel;
        private ICommand saveCommand;
        /// <summary>
        /// Set only in Edit mode. It locates the entry to replace, since Name itself may have
        /// changed in the dialog.
        /// </summary>
        private readonly string originalServerConfigName;
        private string windowTitle;
        private bool? dialogResult;

        public ServerConfigViewModel(DeployViewModel deployViewModel, ServerConfigDetailDisplayMode displayMode)
        {
            this.deployViewModel = deployViewModel;
            this.displayMode = displayMode;
            BuildServerNameList();

            if (displayMode is ServerConfigDetailDisplayMode.Add)
            {
                currentServerConfig = new Server
                {
                    Name = BuildDefaultServerName()
                };
                WindowTitle = "New Server Configuration";
            }
            else if (displayMode is ServerConfigDetailDisplayMode.Edit)
            {
                // The dialog edits the object returned by Clone; the entry in ServerConfigList is
                // replaced only when EditServerConfig runs.
                currentServerConfig = (Server) deployViewModel.SelectedServerConfig.Clone();
                originalServerConfigName = currentServerConfig.Name;
                // Dropping the original name from the taken names lets the edited server keep its
                // own name.
                ServerNameList.Remove(originalServerConfigName.ToLower());
                WindowTitle = "Edit Server Configuration";
            }
        }

        public Server CurrentServerConfig
        {
            get => currentServerConfig;
            set
            {
                if (currentServerConfig != value)
                {
                    currentServerConfig = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool? DialogResult
        {
            get => dialogResult;
            set
            {
                if (dialogResult != value)
                {
                    dialogResult = value;
                    OnPropertyChanged();
                }
            }
        }

        public string WindowTitle
        {
            get => windowTitle;
            set
            {
                if (windowTitle != value)
                {
                    windowTitle = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Created on first read for the mode passed to the constructor; a mode other than Add or
        /// Edit leaves it null.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (saveCommand == null)
                {
                    if (displayMode is ServerConfigDetailDisplayMode.Edit)
                    {
                        saveCommand = new DelegateCommand(EditServerConfig, CanSave);
                    }
                    else if (displayMode is ServerConfigDetailDisplayMode.Add)
                    {
                        saveCommand = new DelegateCommand(AddServerConfig, CanSave);
                    }
                }

                return saveCommand;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void EditServerConfig()
        {
            // Matches by the pre-edit name, ignoring case. First throws InvalidOperationException
            // if no entry has that name any more.
            var selectedServerConfigIndex = deployViewModel.ServerConfigList.IndexOf(
                deployViewModel.ServerConfigList.First(x => x.Name.ToLower() == originalServerConfigName.ToLower()))
                ;

            deployViewModel.ServerConfigList[selectedServerConfigIndex] = currentServerConfig;
            DialogResult = true;
        }

        private void AddServerConfig()
        {
            // The new entry also becomes the selected server.
            deployViewModel.ServerConfigList.Add(currentServerConfig);
            deployViewModel.SelectedServerConfig = currentServerConfig;
            DialogResult = true;
        }

        private void BuildServerNameList()
        {
            ServerNameList = new List<string>();
            foreach (var serverConfig in deployViewModel.ServerConfigList)
            {
                ServerNameList.Add(serverConfig.Name.ToLower());
            }
        }

        private bool CanSave()
        {
            // Save is enabled only when name, address, user and password are all non-null and
            // non-empty.
            return !string.IsNullOrEmpty(currentServerConfig.Name)
                   && !string.IsNullOrEmpty(currentServerConfig.Address)
                   && !string.IsNullOrEmpty(currentServerConfig.User)
                   && !string.IsNullOrEmpty(currentServerConfig.Password);
        }

        private string BuildDefaultServerName()
        {
            // Tries BeltaroServer1, BeltaroServer2 and so on, recursing until the name is absent
            // from ServerNameList, ignoring case. For example, with "beltaroserver1" and
            // "beltaroserver2" taken it returns BeltaroServer3. The recursion depth equals the
            // number of consecutive taken suffixes.
            string BuildDefaultServerNameRec(int suffix)
            {
                string currentDefaultServerName = $"BeltaroServer{suffix}";

                if (ServerNameList.Contains(currentDefaultServerName, System.StringComparer.CurrentCultureIgnoreCase))
                {
                    return BuildDefaultServerNameRec(suffix + 1);
                }

                return currentDefaultServerName;
            }

            return BuildDefaultServerNameRec(1);
        }
    }
}
