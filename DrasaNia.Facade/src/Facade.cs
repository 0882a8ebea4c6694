/*
 * Initialize must run first: it sets the callback, service address and company key, and it prefers
 * stored credentials to the local login. StartGetFile hands GetFiles to the thread pool, which
 * reruns GetFilesRound every fetchDelay seconds. Each round reloads the accounts, saves each
 * document's files and moves the feed offset past that document. The account lists, id and delay
 * are replaced by whichever thread loads last, and Execute turns failures inside its actions into
 * messages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DrasaNia.DataTransferObjects;
using DrasaNia.Exceptions;
using DrasaNia.Facade.Utils;
using DrasaNia.Infrastructure.Interfaces;
using DrasaNia.Log4netLoggerService;
using DrasaNia.Models;
using DrasaNia.ServiceAgents.Contracts;

namespace DrasaNia.Facade
{
    /// <summary>
    /// Connects with a token, loads the pod's accounts, checks their folders and downloads the
    /// documents of each client's feeds in a background loop; every outcome is reported to the
    /// callback as a FacadeMessage.
    /// </summary>
    public class Facade
    {
        /// <summary>
        /// In each round, a client's download feed is read before its redownload feed.
        /// </summary>
        private static readonly string[] FEED_TYPES = { "download", "redownload" };

        private readonly IWebClientService webClientService;
        private readonly IFilesManager filesManager;
        private readonly ILoggerService loggerService;
        private readonly object roundLock = new object();
        /// <summary>
        /// Guards getFilesCancellation, so two StartGetFile calls can't both start a loop.
        /// </summary>
        private readonly object startLock = new object();
        private Action<FacadeMessage> callback;
        /// <summary>
        /// Non-null while a loop should run. The loop keeps its own copy of the token, so clearing
        /// this field doesn't affect it, and a new start can create another loop while the old
        /// round finishes.
        /// </summary>
        private CancellationTokenSource getFilesCancellation;
        // Seconds between rounds, until the pod client gives its own.
        private int fetchDelay = 60;

        public Facade(IWebClientService webClientService, IFilesManager filesManager, ILoggerService loggerService)
        {
            this.webClientService = webClientService;
            this.filesManager = filesManager;
            this.loggerService = loggerService;
        }

        public bool AreSetCredentials { get; private set; }
        public int PodClientId { get; private set; }
        public List<DalriliaAccount> Fiduciaries { get; private set; } = new List<DalriliaAccount>();
        public List<DalriliaAccount> Clients { get; private set; } = new List<DalriliaAccount>();

        /// <summary>
        /// The local login is used only when nothing is stored and both of its parts are non-empty,
        /// and it is not saved.
        /// </summary>
        public void Initialize(string webApiUri, Action<FacadeMessage> callback, bool debugMode, string applicationDataDirectory, string localLogin, string localPassword, string softwareCompanyKey)
        {
            this.callback = callback;
            loggerService.DebugMode = debugMode;
            webClientService.WebApiUri = webApiUri;
            webClientService.SetCompanyKey(softwareCompanyKey);
            DataStore.fileLocation = applicationDataDirectory;
            TargetRootHelper._filesManager = filesManager;
            var credentials = DataStore.GetCredentials();
            if (credentials == null && !string.IsNullOrEmpty(localLogin) && !string.IsNullOrEmpty(localPassword))
                credentials = new PodCredentials { UserName = localLogin, Password = localPassword };
            SetCredentials(credentials);
        }

        /// <summary>
        /// A 404 gives badToken and saves nothing; other failures, a 401 included, reach Execute's
        /// general handlers.
        /// </summary>
        public void GetCredentials(string token)
        {
            Execute(() =>
            {
                RenlerixCredentials credentials;
                try
                {
                    credentials = webClientService.GetCredentials(token);
                }
                catch (HttpServiceException ex) when (ex.Code == HttpStatusCode.NotFound.ToString())
                {
                    Send(FacadeMessage.Code.badToken);
                    return;
                }
                var podCredentials = new PodCredentials { UserName = credentials.username, Password = credentials.password };
                DataStore.SaveCredentials(podCredentials);
                SetCredentials(podCredentials);
                Send(FacadeMessage.Code.gotCredentials);
            });
        }

        /// <summary>
        /// The two got messages follow only if LoadPodClient did not throw.
        /// </summary>
        public void GetPodClient()
        {
            Send(FacadeMessage.Code.loading);
            Execute(() =>
            {
                LoadPodClient(webClientService.GetPodClient);
                Send(FacadeMessage.Code.gotDalriLiaAccounts);
                Send(FacadeMessage.Code.gotPodId);
            });
        }

        public void CheckDalriliaAccountTargetRoot()
        {
            // TargetRoot falls back to the fiduciary's folder, so clients without their own folder
            // are checked against that one.
            foreach (var account in Fiduciaries.Concat(Clients))
                account.IsValidTargetRoot = filesManager.CheckPath(account.TargetRoot);
        }

        /// <summary>
        /// A call while a loop runs returns inside the lock, with no second serviceStarted.
        /// </summary>
        public void StartGetFile()
        {
            if (!AreSetCredentials)
            {
                Send(FacadeMessage.Code.credentialsNotSet);
                return;
            }
            lock (startLock)
            {
                if (getFilesCancellation != null) return;
                getFilesCancellation = new CancellationTokenSource();
                var token = getFilesCancellation.Token;
                Task.Run(() => GetFiles(token));
            }
            Send(FacadeMessage.Code.serviceStarted);
        }

        /// <summary>
        /// serviceStopped is sent even when no loop ran. A round in progress saves no further
        /// document but still reads its remaining feeds.
        /// </summary>
        public void StopGetFiles()
        {
            lock (startLock)
            {
                getFilesCancellation?.Cancel();
                getFilesCancellation = null;
            }
            Send(FacadeMessage.Code.serviceStopped);
        }

        private void SetCredentials(PodCredentials credentials)
        {
            AreSetCredentials = credentials != null;
            if (AreSetCredentials) webClientService.SetCredentials(credentials.UserName, credentials.Password);
        }

        /// <summary>
        /// The fields change only after both calls succeed, so a failing call keeps the previous
        /// accounts, id and delay.
        /// </summary>
        private void LoadPodClient(Func<RenlerixPodClient> getPodClient)
        {
            var fiduciaries = webClientService.GetFiduciaries().ToModel();
            var podClient = getPodClient().ToModel(fiduciaries);
            Fiduciaries = fiduciaries;
            Clients = podClient.Clients;
            PodClientId = podClient.PodId;
            // Read at every wait, so a new delay applies from the next pause.
            fetchDelay = podClient.FetchDelay;
            CheckDalriliaAccountTargetRoot();
        }

        private void GetFiles(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                // A round of a stopped loop ends before the round of a restarted one begins.
                lock (roundLock)
                {
                    // Checked again because StopGetFiles may have come while this thread waited
                    // for the lock.
                    if (token.IsCancellationRequested) return;
                    // With downloading true, a 401 becomes wrongCredentials; Execute catches
                    // everything, so only cancellation ends the loop.
                    Execute(() => GetFilesRound(token), true);
                }
                // Cancel signals this handle, so the wait ends early.
                token.WaitHandle.WaitOne(TimeSpan.FromSeconds(fetchDelay));
            }
        }

        private void GetFilesRound(CancellationToken token)
        {
            LoadPodClient(() => webClientService.GetPodClient(token));
            foreach (var client in Clients.Where(t => t.IsValidTargetRoot))
            {
                foreach (var feedType in FEED_TYPES)
                {
                    var documents = webClientService.GetFeed(feedType, client.FeedId).ToModel(client);
                    if (documents.Count > 0) Send(FacadeMessage.Code.downloadingFiles, documents.Count, client.Name);
                    // The break below leaves only this feed. All stops at the first failed file,
                    // so later formats of that document are not fetched.
                    foreach (var document in documents)
                    {
                        // The offset never passes a document that is not saved whole, so the next
                        // round tries it again.
                        if (token.IsCancellationRequested || !document.DocumentFiles.All(SaveFile)) break;
                        // With three documents where the second fails, the offset moves past the
                        // first only, and the next round restarts at the second.
                        webClientService.SetFeedOffset(feedType, document.FeedId, document.FeedIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Example: root "root", folder JANS01/2024/Expenses-01 and file folder pdf give
        /// root/JANS01/2024/Expenses-01/pdf/&lt;name&gt;.pdf. A failed step skips the rest, and an
        /// exception from GetFile escapes to Execute and ends the round.
        /// </summary>
        private bool SaveFile(DocumentFile documentFile)
        {
            var document = documentFile.document;
            var directory = Path.Combine(document.RootDirectory, document.RelativeDirectory, documentFile.RelativeDirectory);
            var filePath = Path.Combine(directory, document.DocumentName + "." + documentFile.Format);
            var file = webClientService.GetFile(document.FeedType, document.FeedIndex, documentFile.Format);
            using (file.FileStream)
            {
                if (filesManager.CreateDirectory(directory) && filesManager.SaveFile(file.FileStream, filePath) && filesManager.CheckFileLength(filePath, file.FileLength))
                    return true;
            }
            filesManager.DeleteFile(filePath);
            Send(FacadeMessage.Code.downloadingFileFailed, filePath);
            return false;
        }

        /// <summary>
        /// The filtered 401 clause must come before the general one. It writes no log, while other
        /// errors are logged and sent with their message.
        /// </summary>
        private void Execute(Action action, bool downloading = false)
        {
            try
            {
                action();
            }
            catch (HttpServiceException ex) when (downloading && ex.Code == HttpStatusCode.Unauthorized.ToString())
            {
                Send(FacadeMessage.Code.wrongCredentials);
            }
            catch (HttpServiceException ex)
            {
                loggerService.LogException(ex);
                Send(FacadeMessage.Code.messageApiError, ex.Message);
            }
            catch (Exception ex)
            {
                loggerService.LogException(ex);
                Send(FacadeMessage.Code.error, ex.Message);
            }
        }

        private void Send(FacadeMessage.Code code, params object[] parameters)
        {
            // Runs on the calling thread, which is a pool thread during rounds; with no callback,
            // the message is dropped.
            callback?.Invoke(new FacadeMessage(code, parameters));
        }
    }
}
