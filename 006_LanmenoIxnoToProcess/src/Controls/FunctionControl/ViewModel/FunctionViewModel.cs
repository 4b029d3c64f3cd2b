using System;
using System.Windows.Input;
using Lanmeno.Beltaro.Common.SDK.Manager;
using Lanmeno.IxnoTo.Process.Helpers;
using Lanmeno.Beltaro.Plugin.UI.Helpers;

namespace Lanmeno.IxnoTo.Process.Controls.FunctionControl.ViewModel
{

    /// <summary>
    /// View model for the Function class. This is used for both the toolbox and full functions browser.
    /// </summary>
    public class FunctionViewModel : NodeViewModel
    {
        /// <summary>
        /// Created on first access to DisplayHelpCommand and then reused, so every binding shares
        /// one command instance.
        /// </summary>
        private ICommand displayHelpCommand;
        private string searchKeywords;
        private string helpURL;

        //------------------------------------Constructors-------------------------------------
        /// <summary>
        /// Main constructor.
        /// </summary>
        /// <param name="function">Corresponding function object</param>
        public FunctionViewModel(ItemDescriptor function, NodeViewModel parent)
            : base(parent)
        {
            Text = function.Name;
            searchKeywords = function.SearchKeywords;
            Icon = function.ImageTemplate;
            Tag = function;
            // The URL is copied here, so the help command opens the address the descriptor held
            // when this view model was built.
            helpURL = function.HelpURL;
        }

        //----------------------------------Public Properties----------------------------------

        /// <summary>
        /// Function help command.
        /// </summary>
        public ICommand DisplayHelpCommand
        {
            get 
            {
                if (displayHelpCommand == null)
                    displayHelpCommand = new DelegateCommand(() =>
                       {
                           WebHelper.Display(helpURL);
                       });

                return displayHelpCommand;
            }
        }

        //-----------------------------------Public Methods------------------------------------

        /// <summary>
        /// Determines whether this factory is a search result for given search term 
        /// </summary>
        /// <param name="searchText">Text to search for</param>
        public bool IsSearchResult(string searchText)
        {
            // A null or empty search term matches every function, so clearing the search box shows
            // the full list again.
            if (String.IsNullOrEmpty(searchText))
                return true;

            // The name is checked first and then the keywords, without regard to case. For
            // example, "add" matches a function named "AddItem".
            if (Text.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) >= 0)
                return true;

            if (searchKeywords.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase) >= 0)
                return true;

            return false;
        }
    }
}
