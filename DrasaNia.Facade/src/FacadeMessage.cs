using System;

namespace DrasaNia.Facade
{
    /// <summary>
    /// What the facade reports to its caller: a code, its type, when it happened, and the
    /// parameters that the code's translated text is formatted with.
    /// </summary>
    public class FacadeMessage
    {
        public enum Type { INFORMATION, WARNING, ERROR }

        /// <summary>
        /// Grouped by type: information first, then warnings from tokenNotSet, then errors from badToken.
        /// </summary>
        public enum Code
        {
            loading, gotCredentials, gotDalriLiaAccounts, gotPodId, serviceStarted, serviceStopped, downloadingFiles,
            tokenNotSet, credentialsNotSet, updatingIsRequired, updatedApplicationwithSucces,
            badToken, wrongCredentials, messageApiError, noPodFile, downloadingFileFailed, error
        }

        public FacadeMessage(Code code, params object[] parameters)
        {
            MessageCode = code;
            Parameters = parameters;
            MessageTimeStamp = DateTime.Now.ToString("dd-MM-yy HH:mm:ss");
            MessageType = code >= Code.badToken ? Type.ERROR : code >= Code.tokenNotSet ? Type.WARNING : Type.INFORMATION;
        }

        public Code MessageCode { get; }
        public Type MessageType { get; }
        public string MessageTimeStamp { get; }
        public object[] Parameters { get; }

        /// <summary>
        /// The code with its parameters, for when no translated text exists.
        /// </summary>
        public string FormatedMessage => Parameters == null || Parameters.Length == 0 ? MessageCode.ToString() : MessageCode + ": " + string.Join(" ", Parameters);
    }
}
