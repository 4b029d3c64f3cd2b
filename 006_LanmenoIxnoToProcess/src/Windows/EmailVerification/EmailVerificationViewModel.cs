/*
 * Runs the email verification dialog. StartUsingCommand looks up license info for the typed email
 * address. A Valid status installs the returned license, and the other statuses open explanatory
 * dialogs that link to web pages. ExistingLicenseCommand takes a different route: it opens the
 * license update window and installs whatever signed license that window yields. DialogResult
 * turns true only after an install succeeds and turns false through CloseCommand. Every property
 * change is raised through PropertyChanged so bindings can follow it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Input;
using Lanmeno.Beltaro.Common.SDK;
using Lanmeno.Beltaro.Common.SDK.License;
using Lanmeno.Beltaro.Common.SDK.Logging;
using Lanmeno.IxnoTo.API.Analytics;
using Lanmeno.IxnoTo.API.Helpers;
using Lanmeno.IxnoTo.Process.Helpers;
using Lanmeno.IxnoTo.Process.Windows.GenericDialog;
using Lanmeno.Beltaro.Installation.License;

namespace Lanmeno.IxnoTo.Process.Windows.EmailVerification
{
    /// <summary>
    /// View model for the email verification window
    /// </summary>
    class EmailVerificationViewModel : INotifyPropertyChanged
    {
        private string emailAddress;
        private bool isBusy;
        private string busyText;
        /// <summary>
        /// Set true when the user starts with an empty address, and cleared again by any write to
        /// EmailAddress.
        /// </summary>
        private bool warnUser;
        IDialogService dialogService;
        /// <summary>
        /// Stays null while the dialog is in use. It becomes true after a successful license
        /// install and false when the user closes the dialog.
        /// </summary>
        private bool? dialogResult;

        #region Public properties
        /// <summary>
        /// StartUsingCommand, ExistingLicenseCommand and CloseCommand get a can-execute check of
        /// !IsBusy, so a running lookup can block them. SignUpCommand has no such check.
        /// </summary>
        public EmailVerificationViewModel(bool allowCloseDialog, IDialogService dialogService)
        {
            AllowCloseDialog = allowCloseDialog;
            this.dialogService = dialogService;
            SignUpCommand = new DelegateCommand(DisplaySignup);
            StartUsingCommand = new DelegateCommand(async () => await StartUsingBeltaroAsync(), () => !IsBusy);
            ExistingLicenseCommand = new DelegateCommand(() => RegisterWithExistingLicense(), () => !IsBusy);
            CloseCommand = new DelegateCommand(() => DialogResult = false, () => !IsBusy);
        }

        public ICommand SignUpCommand { get; }
        public ICommand StartUsingCommand { get; }
        public ICommand ExistingLicenseCommand { get; }
        public ICommand CloseCommand { get; }
        public bool AllowCloseDialog { get; }

        public string EmailAddress
        {
            get { return emailAddress; }
            set
            {
                emailAddress = value;
                NotifyPropertyChanged();
                // Editing the address removes the empty-address warning right away, without
                // waiting for the next attempt.
                WarnUser = false;
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                NotifyPropertyChanged();
            }
        }

        public string BusyText
        {
            get { return busyText; }
            set
            {
                busyText = value;
                NotifyPropertyChanged();
            }
        }

        public bool WarnUser
        {
            get { return warnUser; }
            set
            {
                warnUser = value;
                NotifyPropertyChanged();
            }
        }

        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                NotifyPropertyChanged();
            }
        }
        #endregion

        #region Private methods

        private async Task StartUsingBeltaroAsync()
        {
            // A null or empty address sends no request and only raises the warning.
            if (String.IsNullOrEmpty(EmailAddress))
            {
                WarnUser = true;
                return;
            }

            LicenseUtilities.RemoteLicenseInfo response;
            try
            {
                // IsBusy is reset in the finally block, so it clears whether the lookup succeeds
                // or throws.
                IsBusy = true;
                BusyText = "Checking email address...";
                response = await LicenseUtilities.GetRemoteLicenseInfoAsync(EmailAddress);
            }
            catch (Exception exception)
            {
                HandleNotAccessibleError(exception);
                // Returning here means ProcessServiceResponse only ever runs with a response that
                // was actually assigned.
                return;
            }
            finally
            {
                IsBusy = false;
            }

            ProcessServiceResponse(response);
        }

        private void ProcessServiceResponse(LicenseUtilities.RemoteLicenseInfo response)
        {
            // A null response does nothing, and the dialog stays open.
            if (response == null) return;
            switch (response.Status)
            {
                case LicenseUtilities.LicenseStatus.Valid:
                    // If the install fails, InstallLicense has already shown an error, so the
                    // dialog simply stays open for another try.
                    if (InstallLicense(response.License))
                    {
                        DialogResult = true;
                    } 
                    break;
                case LicenseUtilities.LicenseStatus.Unverified:
                    DisplayUnverifiedError();
                    break;
                case LicenseUtilities.LicenseStatus.Unregistered:
                    DisplayUnregisteredError();
                    break;
                default:
                    // Any status other than the three handled above is raised as an exception
                    // instead of being ignored.
                    throw new Exception($"Unknown status [{response.Status}] returned from license service.");
            }
        }

        private void DisplayUnverifiedError()
        {
            // The default button opens the resend-verification page for the current address.
            var resendEmailButton = new ButtonData
            {
                Text = "_RESEND EMAIL",
                IsDefault = true,
                IsCancel = false,
                Execute = () =>
                {
                    DisplayResendVerifyEmail();
                    return true;
                }
            };
            dialogService.Display("Unverified Email Address", "This email address has not been verified.  Check your inbox for a verification email from us and click the link.",
                resendEmailButton, ButtonData.CloseButton);
        }

        private void DisplayUnregisteredError()
        {
            var signUpButton = new ButtonData
            {
                Text = "_SIGN UP",
                IsDefault = true,
                IsCancel = false,
                Execute = () =>
                {
                    DisplaySignup();
                    return true;
                }
            };
            dialogService.Display("Unregistered Email Address", "This email address is not registered with us.  You need to sign up to use Beltaro.", signUpButton,
                ButtonData.CloseButton);
        }

        private void DisplaySignup()
        {
            WebHelper.Display(String.Format(WebResources.SignUpURLFormat, System.Web.HttpUtility.UrlEncode(EmailAddress)));
        }

        private void DisplayResendVerifyEmail()
        {
            WebHelper.Display(String.Format(WebResources.ResendVerifyEmailURLFormat, System.Web.HttpUtility.UrlEncode(EmailAddress)));
        }

        /// <summary>
        /// The user sees the dialog first. The exception is then written to the class logger and
        /// sent through RaygunClient.Logger.
        /// </summary>
        private void HandleNotAccessibleError(Exception exception)
        {
            DisplayNotAccessibleError();
            LogManager.Instance.GetCurrentClassLogger().Log(exception);
            RaygunClient.Logger.Send(exception);
        }

        private void DisplayNotAccessibleError()
        {
            // The message is built from three inline pieces, so only the middle piece becomes a
            // clickable mail link.
            var firstPart = new Run("We cannot reach our servers to verify your installation.  Please retry or send an email to ");
            var emailPart = new Run("support@vendor.example");
            var secondPart = new Run(" to request an offline license.");

            var hyperlink = new Hyperlink(emailPart)
            {
                NavigateUri = new Uri("mailto:support@vendor.example?subject=Offline%20license")
            };

            // Clicking the link starts the mailto URI through the operating system. The event is
            // marked handled only if that start succeeds, and any failure is swallowed so the
            // dialog keeps working.
            hyperlink.RequestNavigate += (sender, args) =>
            {
                try
                {
                    System.Diagnostics.Process.Start(args.Uri.AbsoluteUri);
                    args.Handled = true;
                }
                catch
                {
                    // Do nothing
                }
            };

            // Wrapping keeps the long sentence inside the dialog's width. The inlines are then
            // added in reading order.
            var textblock = new System.Windows.Controls.TextBlock { TextWrapping = System.Windows.TextWrapping.Wrap };
            textblock.Inlines.Clear();
            textblock.Inlines.Add(firstPart);
            textblock.Inlines.Add(hyperlink);
            textblock.Inlines.Add(secondPart);

            dialogService.Display("Server Not Accessible", textblock, ButtonData.CloseButton);
        }

        /// <summary>
        /// A license is installed only when the update window reports success, and the dialog
        /// closes with true only if that install works as well.
        /// </summary>
        private void RegisterWithExistingLicense()
        {
            var updateViewModel = new LicenseWindow.Update.UpdateLicenseViewModel();
            if (LicenseWindow.Update.UpdateLicenseWindow.Display(updateViewModel))
            {
                if (InstallLicense(updateViewModel.SignedLicense))
                {
                    DialogResult = true;
                }
            }
        }

        /// <summary>
        /// Returns true after the license is updated and the analytics event is logged with the new
        /// license Id. On any exception it shows a retry dialog, logs and reports the exception,
        /// and returns false.
        /// </summary>
        private bool InstallLicense(string license)
        {
            try
            {
                LicenseManager.Instance.UpdateLicense(license);
                AnalyticsClient.Log.LicenseUpdated(LicenseManager.Instance.CurrentLicense.Id);
                return true;
            }
            catch (Exception exception)
            {
                dialogService.Display("License Failed", "Installation of the license failed.  Please retry.", ButtonData.CloseButton);
                LogManager.Instance.GetCurrentClassLogger().Log(exception);
                RaygunClient.Logger.Send(exception);
                return false;
            }
        }

        #endregion

        #region Binding notification

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the calling property, so each setter raises the
        /// change for itself without passing a string.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
