/*
 * Runs HTTP calls for derived agents and turns each response into a typed result, a body stream,
 * or an exception. A subclass wraps a call that yields an HttpResponseMessage in an
 * ExecuteServiceMethod and passes it to one of the execute methods. Each one invokes the call,
 * logs the status code and request URI, and then either returns data or throws
 * HttpServiceException. An AggregateException or WebException from the call, or a non-success
 * status, also becomes HttpServiceException. Credentials and the company key sit in protected
 * properties, and subclasses fill them through the abstract setters.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using DrasaNia.Exceptions;
using DrasaNia.Log4netLoggerService;
using DrasaNia.ServiceAgents.Utils;

namespace DrasaNia.ServiceAgents
{
    /// <summary>
    /// Uses the dispose pattern with a finalizer, and subclasses that hold resources override
    /// Dispose(bool).
    /// </summary>
    public abstract class BaseServiceAgent : IDisposable
    {
        public BaseServiceAgent(ILoggerService loggerService)
        {
            this.loggerService = loggerService;
        }
        /// <summary>
        /// Implementations may block on an async HttpClient call, so a failure can arrive wrapped
        /// in an AggregateException; the execute methods report its InnerException message.
        /// </summary>
        protected delegate HttpResponseMessage ExecuteServiceMethod();

        #region admin
        protected readonly ILoggerService loggerService;

        public abstract void SetCredentials(string userName, string password);

        public abstract void SetCompanyKey(string companyKey);

        /// <summary>
        /// This class never reads these properties; only subclasses set and use them.
        /// </summary>
        protected String UserName { get; set; }

        protected String Password { get; set; }

        protected String CompanyKey { get; set; }
        #endregion

        #region serviceRequests
        /// <summary>
        /// Returns the success body deserialized as T, blocking until it is read. Example: a 404
        /// whose error body has Detail "not found" logs "NotFound not found" and throws
        /// HttpServiceException("NotFound", "not found").
        /// </summary>
        protected T Execute<T>(ExecuteServiceMethod executeServiceMethod)
        {
            InternetAvailability.IsInternetAvailable();
            HttpResponseMessage response;

            try
            {
                response = executeServiceMethod();
            }
            catch (AggregateException aggregateException)
            {
                // Only the inner exception's message is passed on, under the fixed code
                // "WebException".
                throw new HttpServiceException("WebException", aggregateException.InnerException.Message);
            }
            catch (WebException ex)
            {
                throw new HttpServiceException("WebException", ex.Message);
            }

            // This is logged before the status is checked, so a failed call shows up both here and
            // in LogException below.
            loggerService.LogInfo(String.Format("{0} {1}", response.StatusCode.ToString(), response.RequestMessage.RequestUri));

            if (response != null && response.IsSuccessStatusCode)
            {
                // A success body that cannot be deserialized to T throws out of this method as is,
                // not as HttpServiceException.
                T result = response.Content.ReadAsAsync<T>().Result;
                return result;
            }
            else
            {
                string detail = String.Empty;
                if (response != null && response.Content != null && !response.IsSuccessStatusCode)
                {
                    // The error body is read as RenlerixHttpError, and its Detail is both logged
                    // and carried by the exception; an empty or other body leaves it empty.
                    try
                    {
                        detail = response.Content.ReadAsAsync<RenlerixHttpError>().Result?.Detail ?? String.Empty;
                    }
                    catch (Exception)
                    {
                    }
                    loggerService.LogException(String.Format("{0} {1}", response.StatusCode.ToString(), detail));
                }
                throw new HttpServiceException(response.StatusCode.ToString(), detail);
            }

        }

        /// <summary>
        /// Returns the open body stream for the caller to read. A failure status throws with an
        /// empty detail and writes no LogException entry, because the error body is never read.
        /// </summary>
        protected Stream ExecuteReadAsStream(ExecuteServiceMethod executeServiceMethod)
        {
            InternetAvailability.IsInternetAvailable();
            HttpResponseMessage response;

            try
            {
                response = executeServiceMethod();
            }
            catch (AggregateException aggregateException)
            {
                throw new HttpServiceException("WebException", aggregateException.InnerException.Message);
            }
            catch (WebException ex)
            {
                throw new HttpServiceException("WebException", ex.Message);
            }

            loggerService.LogInfo(String.Format("{0} {1}", response.StatusCode.ToString(), response.RequestMessage.RequestUri));

            if (response != null && response.IsSuccessStatusCode)
            {
                Stream result = response.Content.ReadAsStreamAsync().Result;
                return result;
            }
            else
            {
                throw new HttpServiceException(response.StatusCode.ToString(), String.Empty);
            }

        }

        /// <summary>
        /// Used for calls with no result: on success nothing is read, and failures are handled as
        /// in Execute&lt;T&gt;.
        /// </summary>
        protected void Execute(ExecuteServiceMethod executeServiceMethod)
        {
            InternetAvailability.IsInternetAvailable();
            HttpResponseMessage response;

            try
            {
                response = executeServiceMethod();
            }
            catch (AggregateException aggregateException)
            {
                throw new HttpServiceException("WebException", aggregateException.InnerException.Message);
            }
            catch (WebException ex)
            {
                throw new HttpServiceException("WebException", ex.Message);
            }

            loggerService.LogInfo(String.Format("{0} {1}", response.StatusCode.ToString(), response.RequestMessage.RequestUri));

            if (response != null && response.IsSuccessStatusCode)
            {
            }
            else
            {
                string detail = String.Empty;
                if (response != null && response.Content != null && !response.IsSuccessStatusCode)
                {
                    try
                    {
                        detail = response.Content.ReadAsAsync<RenlerixHttpError>().Result?.Detail ?? String.Empty;
                    }
                    catch (Exception)
                    {
                    }
                    loggerService.LogException(String.Format("{0} {1}", response.StatusCode.ToString(), detail));
                }
                throw new HttpServiceException(response.StatusCode.ToString(), detail);
            }
        }
        #endregion

        #region Dispose

        public void Dispose()
        {
            Dispose(true); 
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        ~BaseServiceAgent()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// Dispose() passes true and the finalizer passes false; overrides should release managed
        /// resources only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

            if (disposing)
            {
            }

        }
        #endregion
    }
}
