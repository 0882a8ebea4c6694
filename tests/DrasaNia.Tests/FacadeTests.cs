/*
 * Exercises the facade, its HTTP client service and its logger against a local delivery service
 * that ServiceFixture starts once for the test class and shuts down afterwards, along with one
 * temporary root folder under which every test's data, target and log folders are created. Each
 * test builds facades through NewFacade, whose callback collects FacadeMessage items into a list,
 * then asserts on the order and count of message codes and on the files written to disk.
 * Background downloads are awaited by polling with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using DrasaNia.Exceptions;
using DrasaNia.Facade;
using DrasaNia.Facade.Utils;
using DrasaNia.Log4netLoggerService;
using DrasaNia.ServiceAgents;
using DrasaNia.Stubs.DeliveryService;
using DrasaNia.Windows.Classes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrasaNia.Tests
{
    /// <summary>
    /// The stand-in delivery service at the address App.config names, and a folder for the run.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// The GUID makes the root unique per fixture; it is not created here but by
        /// Directory.CreateDirectory in NewFolder, which also creates missing parent folders.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "tallatra-tests-" + Guid.NewGuid());
        private readonly HttpListener listener;

        public ServiceFixture()
        {
            // The returned listener is kept so that Dispose can close it.
            listener = Program.Start(ConfigurationManager.AppSettings["renlerixWebApiUri"], Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json"));
        }

        public void Dispose()
        {
            // The service is closed before the folder it may still write into is deleted
            // recursively.
            listener.Close();
            Directory.Delete(Root, true);
        }
    }

    public class FacadeTests : IClassFixture<ServiceFixture>
    {
        const string LOGIN = "pod-0042";
        const string PASSWORD = "pod-0042-secret";
        private readonly ServiceFixture service;
        /// <summary>
        /// xUnit builds a new FacadeTests instance for each test, so every test starts with an
        /// empty list; it is locked because the facade may report from download threads.
        /// </summary>
        private readonly List<FacadeMessage> messages = new List<FacadeMessage>();

        public FacadeTests(ServiceFixture service)
        {
            this.service = service;
        }

        private string NewFolder(string name)
        {
            // The GUID suffix gives each call a fresh empty folder, even when a test asks twice
            // for the same name, such as "data".
            return Directory.CreateDirectory(Path.Combine(service.Root, name + "-" + Guid.NewGuid())).FullName;
        }

        private FacadeMessage.Code[] Codes()
        {
            // Takes a copy under the same lock the callback uses, so no message is added while the
            // array is built.
            lock (messages) return messages.Select(m => m.MessageCode).ToArray();
        }

        /// <summary>
        /// With login and password left null, credentials must come from what is already stored in
        /// dataDirectory or from a later GetCredentials call.
        /// </summary>
        private DrasaNia.Facade.Facade NewFacade(string dataDirectory, string login = null, string password = null)
        {
            var logger = new Logger4NetService(Path.Combine(service.Root, "logs"));
            var facade = new DrasaNia.Facade.Facade(new RenlerixHttpClientService(logger), new FilesManager(), logger);
            facade.Initialize(ConfigurationManager.AppSettings["renlerixWebApiUri"], m => { lock (messages) messages.Add(m); }, false, dataDirectory,
                login, password, ConfigurationManager.AppSettings["SoftwareCompanyKey"]);
            return facade;
        }

        /// <summary>
        /// Talks to the service without a facade so that thrown exceptions can be checked; a null
        /// companyKey falls back to the configured key.
        /// </summary>
        private RenlerixHttpClientService NewClient(string password = PASSWORD, string companyKey = null)
        {
            var client = new RenlerixHttpClientService(new Logger4NetService(Path.Combine(service.Root, "logs")));
            client.WebApiUri = ConfigurationManager.AppSettings["renlerixWebApiUri"];
            client.SetCompanyKey(companyKey ?? ConfigurationManager.AppSettings["SoftwareCompanyKey"]);
            client.SetCredentials(LOGIN, password);
            return client;
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls at most 300 times at 100 ms, about 30 seconds, and stops early once the
            // condition holds.
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(100);
            // Evaluates the condition once more, so a timeout fails the test.
            Assert.True(condition());
        }

        [Fact]
        public void ConnectWithTokenSavesProtectedCredentials()
        {
            var data = NewFolder("data");
            var facade = NewFacade(data);
            Assert.False(facade.AreSetCredentials);

            // An unknown token must report badToken and write nothing to data.txt.
            facade.GetCredentials("unknown-token");
            Assert.Equal(FacadeMessage.Code.badToken, Codes().Last());
            Assert.False(facade.AreSetCredentials);
            Assert.False(File.Exists(Path.Combine(data, "data.txt")));

            facade.GetCredentials("token-pod-0042");
            Assert.Equal(FacadeMessage.Code.gotCredentials, Codes().Last());
            Assert.True(facade.AreSetCredentials);
            // The file exists but must not hold the password as plain text.
            Assert.DoesNotContain(PASSWORD, File.ReadAllText(Path.Combine(data, "data.txt")));

            // A facade built without a login must pick up the credentials saved in data.txt.
            var restarted = NewFacade(data);
            Assert.True(restarted.AreSetCredentials);
            restarted.GetPodClient();
            Assert.Equal(42, restarted.PodClientId);

            // A second token replaces the stored credentials, so a facade created afterwards
            // resolves pod id 43.
            facade.GetCredentials("token-pod-0043");
            var accented = NewFacade(data);
            accented.GetPodClient();
            Assert.Equal(43, accented.PodClientId);
        }

        [Fact]
        public void LoadAccountsGivesFiduciariesWithTheirClients()
        {
            var facade = NewFacade(NewFolder("data"), LOGIN, PASSWORD);

            facade.GetPodClient();

            // The whole sequence is compared, so no extra or reordered message is allowed.
            Assert.Equal(new[] { FacadeMessage.Code.loading, FacadeMessage.Code.gotDalriLiaAccounts, FacadeMessage.Code.gotPodId }, Codes());
            Assert.Equal(42, facade.PodClientId);
            Assert.Equal(new[] { "Accountancy North", "Accountancy South" }, facade.Fiduciaries.Select(f => f.Name));
            // Clients come grouped in fiduciary order, each linked to its fiduciary object.
            Assert.Equal(new[] { "Accountancy North", "Accountancy North", "Accountancy South" }, facade.Clients.Select(c => c.Fiduciary.Name));
            Assert.Equal(new[] { 101, 102, 103 }, facade.Clients.Select(c => c.FeedId));
        }

        [Fact]
        public void ChooseFolderStoresItAndClientsOnTheDefaultFollowTheirFiduciary()
        {
            var data = NewFolder("data");
            var facade = NewFacade(data, LOGIN, PASSWORD);
            facade.GetPodClient();
            var fiduciary = facade.Fiduciaries[0];
            var client = facade.Clients.First(c => c.Fiduciary == fiduciary);
            var fiduciaryFolder = NewFolder("north");
            var clientFolder = NewFolder("client");

            fiduciary.UpdateTargetRoot(fiduciaryFolder);
            client.UpdateTargetRoot(clientFolder);
            Assert.True(fiduciary.IsValidTargetRoot);
            Assert.Equal(clientFolder, client.TargetRoot);
            // The folder is searched with every backslash doubled, the escaped form in which
            // directories.txt holds it.
            Assert.Contains(clientFolder.Replace("\\", "\\\\"), File.ReadAllText(Path.Combine(data, "directories.txt")));

            // An empty path clears the client's own folder: TargetRoot falls back to the
            // fiduciary's and the client's Guid disappears from directories.txt.
            client.UpdateTargetRoot(string.Empty);
            Assert.Equal(fiduciaryFolder, client.TargetRoot);
            Assert.True(client.IsValidTargetRoot);
            Assert.DoesNotContain(client.Guid.ToString(), File.ReadAllText(Path.Combine(data, "directories.txt")));

            // A folder that does not exist makes IsValidTargetRoot false.
            fiduciary.UpdateTargetRoot(Path.Combine(fiduciaryFolder, "missing"));
            Assert.False(fiduciary.IsValidTargetRoot);
        }

        [Fact]
        public void DownloadSavesEachFeedOnceUnderTheClientsFolder()
        {
            var facade = NewFacade(NewFolder("data"), LOGIN, PASSWORD);
            facade.GetPodClient();
            var north = NewFolder("north");
            var south = NewFolder("south");
            facade.Fiduciaries[0].UpdateTargetRoot(north);
            facade.Fiduciaries[1].UpdateTargetRoot(south);
            // Clearing every client folder sends all files under the two fiduciary folders.
            facade.Clients.ForEach(c => c.UpdateTargetRoot(string.Empty));
            // Counts files anywhere under Root whose path starts with either fiduciary folder.
            Func<int> savedFiles = () => Directory.GetFiles(service.Root, "*", SearchOption.AllDirectories).Count(f => f.StartsWith(north) || f.StartsWith(south));

            facade.StartGetFile();
            // A second start while the first is running must not start another service, as the
            // single serviceStarted below checks.
            facade.StartGetFile();
            WaitFor(() => savedFiles() == 16);
            // Waiting a further 5 seconds after reaching 16 files lets any repeated download show
            // up as an extra file.
            Thread.Sleep(5000);

            Assert.Equal(16, savedFiles());
            Assert.Equal(4, Codes().Count(c => c == FacadeMessage.Code.downloadingFiles));
            Assert.Equal(1, Codes().Count(c => c == FacadeMessage.Code.serviceStarted));
            // The expected path nests fiduciary folder, client code, year and account number; the
            // same base name is reused for the .cod file and the codaplus .xml file.
            var coda = Path.Combine(north, "JANS01", "2024", "BE68539007547034", "2024.007.BE68539007547034.240305.e1000000-0000-0000-0000-000000000001");
            Assert.Equal("0000005032420005 statement 7", File.ReadAllText(coda + ".cod"));
            Assert.Equal("<coda>7</coda>", File.ReadAllText(Path.Combine(Path.GetDirectoryName(coda), "codaplus", Path.GetFileName(coda) + ".xml")));
            Assert.True(File.Exists(Path.Combine(north, "JANS01", "2024", "Expenses-01", "pdf", "2024-00000005-taxi-brussels-e1000000-0000-0000-0000-000000000006.duplicate.pdf")));
            Assert.True(File.Exists(Path.Combine(south, "PEET01", "2024", "Invoices-OUT-01-shop", "pdf", "2024-000000021-inv-2024021-e1000000-0000-0000-0000-000000000008.pdf")));

            // Stopping must report serviceStopped as the last message.
            facade.StopGetFiles();
            Assert.Equal(FacadeMessage.Code.serviceStopped, Codes().Last());
        }

        [Fact]
        public void FacadeReportsFailuresAsMessages()
        {
            // Without credentials the check happens at once, before anything runs in the
            // background, so no waiting is needed.
            NewFacade(NewFolder("data")).StartGetFile();
            Assert.Equal(new[] { FacadeMessage.Code.credentialsNotSet }, Codes());

            var facade = NewFacade(NewFolder("data"), LOGIN, "wrong");
            facade.GetPodClient();
            Assert.Equal(FacadeMessage.Code.messageApiError, Codes().Last());
            // The service's error text arrives as the message's only parameter.
            Assert.Equal("Invalid username/password.", messages.Last().Parameters.Single());

            facade.StartGetFile();
            // The background download reports wrongCredentials later, so it is awaited.
            WaitFor(() => Codes().Contains(FacadeMessage.Code.wrongCredentials));
            facade.StopGetFiles();
        }

        [Fact]
        public void ServiceErrorsBecomeHttpServiceExceptionsWithStatusAndDetail()
        {
            var refused = Assert.Throws<HttpServiceException>(() => NewClient(password: "wrong").GetFiduciaries());
            // The exception carries the HTTP status name as Code and the service's detail text as
            // Message.
            Assert.Equal(("Unauthorized", "Invalid username/password."), (refused.Code, refused.Message));

            var unknownCompany = Assert.Throws<HttpServiceException>(() => NewClient(companyKey: "other").GetCredentials("token-pod-0042"));
            Assert.Equal(("Forbidden", "Unknown software company."), (unknownCompany.Code, unknownCompany.Message));

            var missingFile = Assert.Throws<HttpServiceException>(() => NewClient().GetFile("download", Guid.NewGuid(), "pdf"));
            Assert.Equal("NotFound", missingFile.Code);

            // A gateway in front of the service answers with no error body, or one of its own.
            var gateway = new HttpListener();
            // A second listener on a fixed port answers every request with status 502.
            gateway.Prefixes.Add("http://localhost:8643/");
            gateway.Start();
            // Read by the thread on each request, so each loop pass below can switch the body.
            string body = null;
            // The loop ends when gateway.Close makes GetContext throw; the exception is swallowed,
            // and IsBackground keeps the thread from holding the process open.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var response = gateway.GetContext().Response;
                        response.StatusCode = 502;
                        if (body != null) response.OutputStream.Write(Encoding.UTF8.GetBytes(body), 0, body.Length);
                        response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
            var client = NewClient();
            client.WebApiUri = "http://localhost:8643/";
            // Both an empty body and an HTML body must still map to BadGateway, for a read call
            // and for SetFeedOffset alike.
            foreach (var errorBody in new[] { null, "<html>Bad Gateway</html>" })
            {
                body = errorBody;
                Assert.Equal("BadGateway", Assert.Throws<HttpServiceException>(() => client.GetFiduciaries()).Code);
                Assert.Equal("BadGateway", Assert.Throws<HttpServiceException>(() => client.SetFeedOffset("download", 101, Guid.NewGuid())).Code);
            }
            gateway.Close();
        }

        [Fact]
        public void LoggerWritesItsFileUnderTheLogPath()
        {
            var logs = NewFolder("logs");
            new Logger4NetService(logs).LogInfo("logged line");

            // The log file name carries the current date in dd-MM-yyyy form.
            var log = Path.Combine(logs, $"TallaTra_{DateTime.Now:dd-MM-yyyy}.log");
            // FileShare.ReadWrite lets the read succeed while the logger may still hold the file
            // open for writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                Assert.Contains("logged line", reader.ReadToEnd());
        }
    }
}
