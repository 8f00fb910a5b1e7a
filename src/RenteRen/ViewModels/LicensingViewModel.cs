/*
 * Drives the licensing dialog: it copies the stored license details from LicenseConfiguration into
 * bindable properties and decides from the current license state which of the trial, authorize,
 * validate and release buttons are visible. Each button is routed to a delegate passed to the
 * constructor, and Close is routed to CloseAction, which the host sets later. The visibility flags
 * are computed only when UpdateButtons runs, so they change only when it is called again.
 */
using static LicenseClient;
using System;
using System.Windows.Input;
using RenteRen.Libs;

namespace RenteRen.ViewModels
{
    class LicensingViewModel : BaseViewModel
    {
        Validation _validation;
        string _email;
        string _token;
        string _authToken;
        bool _showNewTrialButton;
        /// <summary>
        /// The four action delegates are readonly and set once in the constructor; each receives
        /// the bound text at click time, not the values copied in at construction.
        /// </summary>
        readonly Action<string> NewTrialAction;
        ICommand _newTrialCommand;
        bool _showAuthorizeButton;
        readonly Action<string, string> AuthorizeAction;
        ICommand _authorizeCommand;
        bool _showValidateButton;
        readonly Action<string, string, string> ValidateAction;
        ICommand _validateCommand;
        bool _showReleaseButton;
        readonly Action<string, string, string> ReleaseAction;
        ICommand _releaseLicenseCommand;
        public Action CloseAction;
        ICommand _closeCommand;

        /// <summary>
        /// Edits made through the bound properties stay in this view model; nothing here writes
        /// them back to LicenseConfiguration.
        /// </summary>
        public LicensingViewModel(Action<string> newTrialAction, Action<string, string> authorizeAction, Action<string, string, string> validateAction, Action<string, string, string> releaseAction)
        {
            Validation = LicenseConfiguration.Validation;
            Email = LicenseConfiguration.Email;
            Token = LicenseConfiguration.Token;
            AuthToken = LicenseConfiguration.AuthToken;
            NewTrialAction = newTrialAction;
            AuthorizeAction = authorizeAction;
            ValidateAction = validateAction;
            ReleaseAction = releaseAction;
            UpdateButtons();
        }

        /// <summary>
        /// Relies on the ordering of LicenseState: Invalid shows the new-trial button, any state
        /// below Valid shows Authorize, and Valid or above shows Validate and Release. Because &lt;
        /// and &gt;= split every state, Authorize and Validate are never visible together; a Valid
        /// state, for example, shows only Validate and Release.
        /// </summary>
        public void UpdateButtons()
        {
            ShowNewTrialButton = LicenseConfiguration.CurrentLicenseState == LicenseConfiguration.LicenseState.Invalid;
            ShowAuthorizeButton = LicenseConfiguration.CurrentLicenseState < LicenseConfiguration.LicenseState.Valid;
            ShowValidateButton = LicenseConfiguration.CurrentLicenseState >= LicenseConfiguration.LicenseState.Valid;
            ShowReleaseButton = LicenseConfiguration.CurrentLicenseState >= LicenseConfiguration.LicenseState.Valid;
        }

        public Validation Validation
        {
            get => _validation;
            set => SetProperty(ref _validation, value);
        }


        public string Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }


        public string Token
        {
            get => _token;
            set => SetProperty(ref _token, value);
        }


        public string AuthToken
        {
            get => _authToken;
            set => SetProperty(ref _authToken, value);
        }


        /// <summary>
        /// Static, so the text can be bound without an instance; the version string comes from
        /// Libs.Version.VERSION.
        /// </summary>
        public static string About => $"RenteRen Revit Plugin Version {Libs.Version.VERSION}";

        public bool ShowNewTrialButton
        {
            get => _showNewTrialButton;
            set => SetProperty(ref _showNewTrialButton, value);
        }

        /// <summary>
        /// Sends only Email; Authorize adds Token, while Validate and Release also send AuthToken.
        /// </summary>
        private void NewTrial(object param)
        {
            NewTrialAction(Email);
        }


        public ICommand NewTrialCommand
        {
            get
            {
                if (_newTrialCommand == null)
                    _newTrialCommand = new RelayCommand(NewTrial);

                return _newTrialCommand;
            }
        }


        public bool ShowAuthorizeButton
        {
            get => _showAuthorizeButton;
            set => SetProperty(ref _showAuthorizeButton, value);
        }

        private void Authorize(object param)
        {
            AuthorizeAction(Email, Token);
        }

        public ICommand AuthorizeCommand
        {
            get
            {
                if (_authorizeCommand == null)
                    _authorizeCommand = new RelayCommand(Authorize);

                return _authorizeCommand;
            }
        }

        public bool ShowValidateButton
        {
            get => _showValidateButton;
            set => SetProperty(ref _showValidateButton, value);
        }

        private void Validate(object param)
        {
            ValidateAction(Email, Token, AuthToken);
        }

        public ICommand ValidateCommand
        {
            get
            {
                if (_validateCommand == null)
                    _validateCommand = new RelayCommand(Validate);

                return _validateCommand;
            }
        }

        public bool ShowReleaseButton
        {
            get => _showReleaseButton;
            set => SetProperty(ref _showReleaseButton, value);
        }

        private void Release(object param)
        {
            ReleaseAction(Email, Token, AuthToken);
        }

        public ICommand ReleaseLicenseCommand
        {
            get
            {
                if (_releaseLicenseCommand == null)
                    _releaseLicenseCommand = new RelayCommand(Release);

                return _releaseLicenseCommand;
            }
        }

        /// <summary>
        /// CloseAction has no constructor parameter, so it must be assigned before this command
        /// runs.
        /// </summary>
        private void Close(object param)
        {
            CloseAction();
        }

        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                    _closeCommand = new RelayCommand(Close);

                return _closeCommand;
            }
        }
    }
}
