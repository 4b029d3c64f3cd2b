using Lanmeno.IxnoTo.Process.Windows.GenericDialog;
using Lanmeno.Beltaro.Plugin.UI;

namespace Lanmeno.IxnoTo.Process.Windows.EmailVerification
{
    /// <summary>
    /// Interaction logic for EmailVerificationWindow.xaml
    /// </summary>
    public partial class EmailVerificationWindow : CustomWindow
    {
        private EmailVerificationWindow(EmailVerificationViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Displays the verification window, and returns whether the user has signed up/verified his email address
        /// </summary>
        /// <returns>True if the user has verified his email address; false otherwise</returns>
        internal static bool Display(bool allowCloseDialog)
        {
            // The main window is the owner, so CenterOwner places this window over it.
            var window = new EmailVerificationWindow(new EmailVerificationViewModel(allowCloseDialog, new DialogService()))
            {
                Owner = System.Windows.Application.Current.MainWindow
            };
            // A null ShowDialog result counts as false; only true means a licence was installed.
            return window.ShowDialog() ?? false;
        }
    }
}
