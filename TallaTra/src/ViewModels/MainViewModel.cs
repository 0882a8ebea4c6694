/*
 * Drives the main window: it initializes the facade with settings from app.config and its own
 * OnMessageCallback, then exposes commands that switch between the configuration view and
 * background file retrieval. The facade reports progress and errors through OnMessageCallback,
 * which runs each message on the UI dispatcher, updates loader colour, progress, popup and
 * credential state, and files the message into the popup and information lists. User settings such
 * as language, auto-start and debug mode live in ShellViewModel.ApplicationData and are persisted
 * with SaveApplicationData after each change. Commands must exist before the state setters run,
 * because those setters refresh the commands' CanExecute.
 */
using DrasaNia.Facade;
using DrasaNia.Infrastructure.Classes;
using DrasaNia.Infrastructure.Interfaces;
using TallaTra.Utils;
using TallaTra.Views;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace TallaTra.ViewModels
{
    public class MainViewModel : BaseViewModel
    {
        public readonly Facade facade;

        public string ApplicationVersion
        {
            get
            {
                // In debug mode the text becomes "DEBUG " followed by the assembly version.
                string appVersion = string.Empty;
                if (ShellViewModel.ApplicationData.IsDebugMode)
                    appVersion += "DEBUG ";
                appVersion += ApplicationHelper.ApplicationVersion;
                return appVersion;
            }
        }

        /// <summary>
        /// Lock objects handed to EnableCollectionSynchronization so WPF can bind to the message
        /// lists while other threads change them.
        /// </summary>
        private object _informationMessagesLock = new object();
        private object _popupFrameMessagesLock = new object();
        private string _podId;
        private bool _areSetCredentials;
        private string _token;
        /// <summary>
        /// Keys are the short codes stored in ApplicationData and shown in LanguageList; values are
        /// culture names for GetCultureInfo. A stored code that is not a key throws
        /// KeyNotFoundException in the constructor and in SelectedLanguage.
        /// </summary>
        private Dictionary<string, string> LanguageDictionary = new Dictionary<string, string>()
        {
            { "FR", "fr-BE" },
            { "EN", "en" },
            { "NL", "nl-BE" },
        };

        private ObservableCollection<DalriLiaAccountViewModel> _dalriliaAccounts;
        private ObservableCollection<FacadeMessageViewModel> _informationMessages;
        private ObservableCollection<FacadeMessageViewModel> _popupFrameMessages;

        private bool _isVisibleMainView;
        private bool _isEnabledConfigurationView;
        private bool _isCheckedConfiguration;
        private bool _isCheckedInformation;
        private bool _isPopupOpen;
        private bool _isCheckedStartGetFile;
        private bool _isCheckedStopGetFile;
        private bool _isCheckedHelp;
        private bool _isGetFilesStopped;

        private LoaderColorType _loaderColor;
        public enum LoaderColorType { white, green, red, orange }


        private string _pgbDownloadTimeStamp;
        private bool _IsActivatePb;
        private int _fileCounter;
        public int _pgbMinimum;
        public int _pgbMaximum;
        public int _pgbValue;

        public string PodId { get => _podId; set => SetProperty(ref _podId, value); }
        public bool AreSetCredentials { get => _areSetCredentials; set
            {
                SetProperty(ref _areSetCredentials, value);
                OnPropertyChanged(() => IsVisibleConnectionPanel);
                OnPropertyChanged(() => IsVisibleConnectedPanel);
                StartGetFileCommand.RaiseCanExecuteChanged();
                StopGetFileCommand.RaiseCanExecuteChanged();
            }
        }
        public string Token { get => _token; set => SetProperty(ref _token, value); }
        public string SelectedLanguage
        {
            get => ShellViewModel.ApplicationData.Language;
            // The value assigned here is a short code such as "FR": it is stored as is, and
            // converted through LanguageDictionary to a culture, as in the constructor.
            set
            {
                if (value != ShellViewModel.ApplicationData.Language)
                {
                    ShellViewModel.ApplicationData.Language = value;
                    // Saving runs inside ExecuteMethod, so a failed save is logged and the culture
                    // still switches.
                    ExecuteMethod(() => ShellViewModel.SaveApplicationData());
                    WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo(LanguageDictionary[value]);
                    OnPropertyChanged(()=>SelectedLanguage);
                }
            }
        }
        public List<string> LanguageList => LanguageDictionary.Select(t => t.Key).ToList();

        public bool IsCheckedAutoStart
        {
            // Shows as checked only when the saved flag and the registry value agree.
            get => ShellViewModel.ApplicationData.AutoStart && ApplicationHelper.StartupKeyExists;
            set
            {
                ExecuteMethod(() =>
                {
                    if (value)
                    {
                        // AddToRegistry returns whether the value now exists, so AutoStart is true
                        // only when the registry really holds it.
                        ShellViewModel.ApplicationData.AutoStart = ApplicationHelper.AddToRegistry();
                    }
                    else
                    {
                        // RemoveFromRegistry also returns whether the value still exists, so a
                        // successful removal stores false and a failed one keeps true.
                        ShellViewModel.ApplicationData.AutoStart = ApplicationHelper.RemoveFromRegistry();
                    }
                    ShellViewModel.SaveApplicationData();
                    // Raised after the registry change so that the checkbox goes back to the real
                    // state when the write failed.
                    OnPropertyChanged(() => IsCheckedAutoStart);
                });
            }
        }

        #region binded collections
        public ObservableCollection<DalriLiaAccountViewModel> DalriliaAccounts
        {
            get => _dalriliaAccounts; 
            set => SetProperty(ref _dalriliaAccounts, value);
        }
        public ObservableCollection<FacadeMessageViewModel> InformationMessages
        {
            get => _informationMessages; 
            set => SetProperty(ref _informationMessages, value);
        }
        public ObservableCollection<FacadeMessageViewModel> PopupFrameMessages
        {
            get => _popupFrameMessages; 
            set => SetProperty(ref _popupFrameMessages, value); 
        }
        #endregion

        #region binded visibility management
        public bool IsVisibleMainView
        {
            get => _isVisibleMainView; set
            {
                SetProperty(ref _isVisibleMainView, value);
                // ShowMainViewCommand can run only while the main view is hidden, and
                // StartGetFileCommand only while it is not visible.
                ShowMainViewCommand.RaiseCanExecuteChanged();
                StopGetFileCommand.RaiseCanExecuteChanged();
            }
        }
        public bool IsVisibleConnectionPanel => !AreSetCredentials;
        public bool IsVisibleConnectedPanel => AreSetCredentials;
        public bool IsEnabledConfigurationView { get => _isEnabledConfigurationView; set => SetProperty(ref _isEnabledConfigurationView, value); }
        #endregion

        #region CheckBox management
        public bool IsCheckedConfiguration
        {
            get => _isCheckedConfiguration;
            set
            {
                SetProperty(ref _isCheckedConfiguration, value);
                // Configuration and Information behave like radio buttons: checking one clears the
                // other, while unchecking leaves the other as it is, which also stops the setters
                // from calling each other in a loop.
                if (value) IsCheckedInformation = false;
            }
        }
        public bool IsCheckedInformation
        {
            get => _isCheckedInformation;
            set
            {
                SetProperty(ref _isCheckedInformation, value);
                if (value) IsCheckedConfiguration = false;
            }
        }
        public bool IsPopupOpen { get => _isPopupOpen; set => SetProperty(ref _isPopupOpen, value); }
        public bool IsCheckedStartGetFile
        {
            get => _isCheckedStartGetFile;
            set
            {
                SetProperty(ref _isCheckedStartGetFile, value);
                StartGetFileCommand.RaiseCanExecuteChanged();
                StopGetFileCommand.RaiseCanExecuteChanged();
            }
        }
        public bool IsCheckedStopGetFile
        {
            get => _isCheckedStopGetFile;
            set
            {
                SetProperty(ref _isCheckedStopGetFile, value);
                StartGetFileCommand.RaiseCanExecuteChanged();
                StopGetFileCommand.RaiseCanExecuteChanged();
            }
        }
        public bool IsCheckedHelp { get => _isCheckedHelp; set => SetProperty(ref _isCheckedHelp, value); }
        /// <summary>
        /// Changed only by the serviceStarted and serviceStopped messages, so it follows what the
        /// facade reports rather than the buttons.
        /// </summary>
        private bool IsGetFilesStopped { get => _isGetFilesStopped; 
            set 
            { 
                SetProperty(ref _isGetFilesStopped, value);
                StartGetFileCommand.RaiseCanExecuteChanged();
                StopGetFileCommand.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region Progress Bar management
        public LoaderColorType LoaderColor { get => _loaderColor; set {
                // Only LoaderIcon is notified, since views bind to the icon path derived from this
                // colour.
                _loaderColor = value;
                OnPropertyChanged(() => LoaderIcon);
            } }
        public string LoaderIcon { get
            {
                // White is both the default and the fallback for any colour without a case.
                string icon = "/Resources/Icons/downloadingwhite.ico";
                switch (LoaderColor)
                {
                    case LoaderColorType.white:
                        icon = "/Resources/Icons/downloadingwhite.ico";
                        break;
                    case LoaderColorType.green:
                        icon = "/Resources/Icons/downloadingGreen.ico";
                        break;
                    case LoaderColorType.red:
                        icon = "/Resources/Icons/downloadingRed.ico";
                        break;
                    case LoaderColorType.orange:
                        icon = "/Resources/Icons/downloadingOrange.ico";
                        break;
                    default:
                        break;
                }
                return icon;
            } }
        public string PgbTimeStamp { get => _pgbDownloadTimeStamp; set => SetProperty(ref _pgbDownloadTimeStamp, value); }
        public bool IsActivatePb { get => _IsActivatePb; set => SetProperty(ref _IsActivatePb, value); }
        private int FileCounter { 
            get => _fileCounter; 
            set { 
                SetProperty(ref _fileCounter, value);
                OnPropertyChanged(() => FileCounterFormatted); 
            } 
        }
        /// <summary>
        /// Zero-padded to five digits, e.g. 42 shows as "00042"; values above 99999 keep all their
        /// digits.
        /// </summary>
        public string FileCounterFormatted { get => String.Format("{0:00000}", _fileCounter); }
        public int PgbMinimum { get => _pgbMinimum; set => SetProperty(ref _pgbMinimum, value); }
        public int PgbMaximum { get => _pgbMaximum; set => SetProperty(ref _pgbMaximum, value); }
        public int PgbValue { get => _pgbValue; set => SetProperty(ref _pgbValue, value); }
        #endregion

        #region DELEGATECOMMANDS
        public MainViewModel(IShellViewModel shellViewModel, Facade facade) : base(shellViewModel)
        {
            this.facade = facade;
            // OnMessageCallback is handed to the facade here; every status report from the facade
            // comes back through it.
            this.facade.Initialize(
                ConfigurationManager.AppSettings["renlerixWebApiUri"],
                OnMessageCallback, 
                ShellViewModel.ApplicationData.IsDebugMode,
                this.ShellViewModel.ApplicationDataDirectory,
                this.ShellViewModel.ApplicationData.LocalLogin,
                this.ShellViewModel.ApplicationData.LocalPassword,
                ConfigurationManager.AppSettings["SoftwareCompanyKey"]
                );

            ShowPopupCommand = new DelegateCommand(ShowPopup);
            HidePopupCommand = new DelegateCommand(HidePopup);

            HideMainViewCommand = new DelegateCommand(HideMainView);
            ShowMainViewCommand = new DelegateCommand(ShowMainView, () => !IsVisibleMainView);



            GetCredentialsCommand = new DelegateCommand(GetCredentials);
            SaveConfigurationCommand = new DelegateCommand(HideMainView);
            RefreshDalriliaAccountCommand = new DelegateCommand(LoadDalriliaAccounts);
            // Retrieval can start only when the stop toggle is checked, the facade reports it
            // stopped, credentials are set and the configuration view is hidden.
            StartGetFileCommand = new DelegateCommand(StartGetFiles, () => IsCheckedStopGetFile && IsGetFilesStopped && AreSetCredentials && !IsVisibleMainView);
            // Stopping is allowed whenever the start toggle is checked, so ShowMainView can stop
            // retrieval even while it runs.
            StopGetFileCommand = new DelegateCommand(StopGetFiles, () => IsCheckedStartGetFile);
            UpdateApplicationCommand = new DelegateCommand(UpdateApplication);
            InformationMessages = new ObservableCollection<FacadeMessageViewModel>();
            PopupFrameMessages = new ObservableCollection<FacadeMessageViewModel>();
            BindingOperations.EnableCollectionSynchronization(InformationMessages, _informationMessagesLock);
            BindingOperations.EnableCollectionSynchronization(PopupFrameMessages, _popupFrameMessagesLock);
            // Applies the saved language at startup, using the same code-to-culture lookup as the
            // SelectedLanguage setter.
            WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = System.Globalization.CultureInfo.GetCultureInfo(this.LanguageDictionary[this.SelectedLanguage]);
            IsEnabledConfigurationView = true;
            // Both flags start true so that, once credentials exist and the main view is hidden,
            // StartGetFileCommand can run; the commands above must already exist because these
            // setters refresh them.
            IsGetFilesStopped = true;
            IsCheckedStopGetFile = true;
            AreSetCredentials = facade.AreSetCredentials;
        }

        public DelegateCommand ShowMainViewCommand { get; set; }
        public void ShowMainView()
        {
            ExecuteMethod(() => {
                // Retrieval is stopped before configuration opens; HideMainView restarts it when
                // the view closes.
                StopGetFiles();
                IsCheckedConfiguration = true;
                IsVisibleMainView = true;
                facade.CheckDalriliaAccountTargetRoot();
                // Rebuilds the account tree from the facade's current clients and fiduciaries each
                // time the view opens.
                DalriliaAccounts = MvvmMappers.ToHierachicalViewModel(facade.Clients, facade.Fiduciaries, this);
                StartGetFileCommand.RaiseCanExecuteChanged();
                StopGetFileCommand.RaiseCanExecuteChanged();
            });
        }

        public DelegateCommand HideMainViewCommand { get; set; }
        public void HideMainView() {
            ExecuteMethod(() => {
                this.PopupFrameMessages.Clear();
                IsVisibleMainView = false;
                IsCheckedConfiguration = false;
                // Calls StartGetFiles directly, without the command's CanExecute, whenever the
                // facade reports retrieval stopped and credentials are set.
                if (IsGetFilesStopped && AreSetCredentials) StartGetFiles();
            });
        }

        public DelegateCommand ShowPopupCommand { get; set; }
        public void ShowPopup() {
            IsPopupOpen = true;
        }

        public DelegateCommand HidePopupCommand { get; set; }
        public void HidePopup()
        {
            IsPopupOpen = false;
        }


        /// <summary>
        /// A new command object is built on every read of this property.
        /// </summary>
        public ICommand CloseApplicationCommand => new DelegateCommand(() => {
            System.Windows.Application.Current.Shutdown();
        });

        public DelegateCommand GetCredentialsCommand { get; set; }
        public void GetCredentials()
        {
            if (string.IsNullOrEmpty(Token))
            {
                // An empty token goes through the normal message path, which opens the popup and
                // the configuration view.
                OnMessageCallback(new FacadeMessage(FacadeMessage.Code.tokenNotSet, null));
            }
            else
            {

                ExecuteAsync(() =>
                {
                    // Runs on a thread-pool thread, so the popup list is cleared below through the
                    // dispatcher.
                    facade.GetCredentials(Token);
                    if (facade.AreSetCredentials)
                    {
                        // The token is cleared only after the facade confirms credentials; on
                        // failure it stays for another attempt.
                        Token = string.Empty;
                        AreSetCredentials = true;
                        System.Windows.Application.Current.Dispatcher.Invoke(() => this.PopupFrameMessages.Clear());
                        LoadDalriliaAccounts();
                    }
                });
            }
        }


        public DelegateCommand SaveConfigurationCommand { get; set; }

        public DelegateCommand RefreshDalriliaAccountCommand { get; set; }
        private void LoadDalriliaAccounts()
        {

            ExecuteAsync(() =>
            {
                // Only asks the facade; DalriliaAccounts and PodId are refreshed when the gotPodId
                // message arrives in OnMessageCallback.
                facade.GetPodClient();
            });
        }

        public DelegateCommand UpdateApplicationCommand { get; set; }
        public void UpdateApplication()
        {
            ExecuteMethod(() =>
            {
                // Runs the updater synchronously, blocking the calling thread, which is the UI
                // thread both for the command and from OnMessageCallback.
                ShellViewModel.ApplicationData.HasBeenUpdated = ApplicationHelper.ProcessToUpdate();
                ShellViewModel.SaveApplicationData();
            });
        }

        public ICommand HelpCommand
        => new DelegateCommand(() => {
            // Dutch is the default, so an unmatched language still opens a help page.
            string url = ConfigurationManager.AppSettings["helpUrlNL"];
            switch (SelectedLanguage)
            {
                case "NL":
                    url = ConfigurationManager.AppSettings["helpUrlNL"];
                    break;
                case "FR":
                    url = ConfigurationManager.AppSettings["helpUrlFR"];
                    break;
                case "EN":
                    url = ConfigurationManager.AppSettings["helpUrlEN"];
                    break;
                default:
                    break;
            }
            // Opens the configured URL with the system's default handler.
            System.Diagnostics.Process.Start(url);
            // Clears the help toggle after three seconds. With an async lambda, ExecuteMethod
            // returns at the first await, so the delay and the reset run outside its try block.
            ExecuteAsync(async () =>
            {
                await Task.Delay(3000);
                IsCheckedHelp = false;

            });
        });

        public DelegateCommand StartGetFileCommand { get; set; }
        void StartGetFiles()
        {
            ExecuteMethod(()=>{
            // The toggle pair is updated before the facade call so that both commands refresh
            // their CanExecute; IsGetFilesStopped changes only when the facade reports back.
            IsCheckedStartGetFile = true;
            IsCheckedStopGetFile = false;
            facade.StartGetFile();
            });
        }

        public DelegateCommand StopGetFileCommand { get; set; }
        void StopGetFiles()
        {
            ExecuteMethod(()=> {
                IsCheckedStopGetFile = true;
                IsCheckedStartGetFile = false;
                facade.StopGetFiles();
            });
        }

        public void LaunchGetFile()
        {
            // Entry point for starting retrieval from outside this view model: without credentials
            // it reports tokenNotSet and opens configuration instead.
            if (!facade.AreSetCredentials)
            {
                OnMessageCallback(new FacadeMessage(FacadeMessage.Code.tokenNotSet, null));
                ShowMainView();
            }
            else
            {
                StartGetFiles();
            }
        }
        #endregion

        #region Helper
        /// <summary>
        /// async void: callers cannot await it, and exceptions are caught only by ExecuteMethod on
        /// the worker thread.
        /// </summary>
        async void ExecuteAsync(Action action)
        {
            await Task.Run(() => ExecuteMethod(action));
        }

        protected void ExecuteMethod(Action method)
        {
            try
            {
                method.Invoke();
            }
            catch (Exception ex)
            {
                ShellViewModel.LoggerService.LogException(ex);
                // Re-enables the configuration view, which the loading message disables, so a
                // failure does not leave it locked.
                IsEnabledConfigurationView = true;

            }
        }
        #endregion
        #region Callback
        /// <summary>
        /// Outside debug mode, these codes go into both the popup list and the information list.
        /// </summary>
        private static FacadeMessage.Code[] POPUP_MSSG = new[] {
            FacadeMessage.Code.messageApiError,
            FacadeMessage.Code.noPodFile,
            FacadeMessage.Code.badToken,
            FacadeMessage.Code.updatedApplicationwithSucces
        };
        /// <summary>
        /// Outside debug mode, these codes go into the information list only; codes in neither
        /// array are handled but never listed.
        /// </summary>
        private static FacadeMessage.Code[] LOG_MSSG = new[] {
            FacadeMessage.Code.serviceStarted,
            FacadeMessage.Code.gotCredentials,
            FacadeMessage.Code.gotDalriLiaAccounts,
            FacadeMessage.Code.downloadingFiles
        };
        public void OnMessageCallback(FacadeMessage message) {
            // Invoke blocks the facade's calling thread until the UI thread is idle and has run
            // this handler, so state changes and list updates happen on the UI thread in arrival
            // order.
            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new Action(() =>
            {
                switch (message.MessageCode)
                {
                    case FacadeMessage.Code.messageApiError:
                        LoaderColor = LoaderColorType.red;
                        IsPopupOpen = true;
                        break;
                    case FacadeMessage.Code.badToken:
                    case FacadeMessage.Code.tokenNotSet:
                    case FacadeMessage.Code.credentialsNotSet:
                        IsPopupOpen = true;
                        // Credentials and accounts are cleared before ShowMainView so the
                        // connection panel shows and StartGetFileCommand is disabled when the view
                        // opens.
                        AreSetCredentials = false;
                        DalriliaAccounts = null;
                        ShowMainView();
                        LoaderColor = LoaderColorType.white;
                        StopGetFiles();

                        break;
                    case FacadeMessage.Code.loading:
                        IsEnabledConfigurationView = false;
                        break;
                    case FacadeMessage.Code.gotPodId:
                        // Pads a numeric id to at least four digits, e.g. 7 becomes "0007".
                        PodId = String.Format("{0:0000}", facade.PodClientId);
                        DalriliaAccounts = MvvmMappers.ToHierachicalViewModel(facade.Clients, facade.Fiduciaries, this);
                        IsEnabledConfigurationView = true;
                        break;
                    case FacadeMessage.Code.noPodFile:
                        LoaderColor = LoaderColorType.red;
                        IsPopupOpen = true;
                        break;
                    case FacadeMessage.Code.gotCredentials:
                        IsPopupOpen = true;
                        LoaderColor = LoaderColorType.orange;
                        break;
                    case FacadeMessage.Code.serviceStarted:
                        IsGetFilesStopped = false;
                        LoaderColor = LoaderColorType.green;
                        if (!IsActivatePb) IsActivatePb = true;
                        // Stamps the start time and resets the counter for the new run.
                        PgbTimeStamp = DateTime.Now.ToString("dd-MM-yy HH:mm:ss");
                        FileCounter = 0;
                        break;
                    case FacadeMessage.Code.serviceStopped:
                        IsGetFilesStopped = true;
                        IsActivatePb = false;
                        LoaderColor = LoaderColorType.red;
                        break;
                    case FacadeMessage.Code.updatedApplicationwithSucces:
                        LoaderColor = LoaderColorType.white;
                        IsActivatePb = false;
                        // Runs the updater right away on the UI thread, and its result is saved
                        // into ApplicationData.
                        UpdateApplication();
                        break;
                    case FacadeMessage.Code.error:
                        break;
                    case FacadeMessage.Code.wrongCredentials:
                        StopGetFiles();
                        break;
                    case FacadeMessage.Code.updatingIsRequired:
                        IsPopupOpen = true;
                        break;
                    case FacadeMessage.Code.downloadingFileFailed:
                        PgbTimeStamp = DateTime.Now.ToString("dd-MM-yy HH:mm:ss");
                        FileCounter += 1;
                        // Returns early: failed downloads only move the counter and timestamp and
                        // are never added to either list.
                        return;
                    default:
                        IsEnabledConfigurationView = true;
                        break;
                }
                // Drops one item at the end per message, so each list stays at most one above its
                // limit, e.g. 1001 items become 1000 and the insert brings them back to 1001.
                if (InformationMessages.Count > 1000) InformationMessages.RemoveAt(1000);
                if (PopupFrameMessages.Count > 100) PopupFrameMessages.RemoveAt(100);
                FacadeMessageViewModel facadeMessageViewModel = new FacadeMessageViewModel(message);

                // Debug mode lists every message except failed downloads in both lists; the same
                // view model instance is inserted into each.
                if (ShellViewModel.ApplicationData.IsDebugMode)
                {
                    PopupFrameMessages.Insert(0, facadeMessageViewModel);
                    InformationMessages.Insert(0, facadeMessageViewModel);
                }
                else
                {
                    if (POPUP_MSSG.Contains(message.MessageCode))
                    {
                        PopupFrameMessages.Insert(0, facadeMessageViewModel);
                        InformationMessages.Insert(0, facadeMessageViewModel);
                    }

                    if (LOG_MSSG.Contains(message.MessageCode))
                    {
                        InformationMessages.Insert(0, facadeMessageViewModel);
                    }
                }
            }));
        }

        void AutoClosePopup()
        {
            // Closes the popup three seconds after it is called, from a worker thread.
            ExecuteAsync(async () =>
            {
                await Task.Delay(3000);
                IsPopupOpen = false;
            });
        }
        #endregion
    }
}
