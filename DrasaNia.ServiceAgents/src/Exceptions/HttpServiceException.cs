using System;

namespace DrasaNia.Exceptions
{
    /// <summary>
    /// A failed service call: Code is "NoInternet", "WebException" or the HTTP status name, and
    /// the message is the detail the service sent, if any.
    /// </summary>
    public class HttpServiceException : Exception
    {
        public HttpServiceException(string code, string message) : base(message)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
