/*
 * Callers set the address, company key and credentials first. They then read the pod client,
 * fiduciaries and feeds, fetch files by feed type, entry index and format, and record feed
 * offsets.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DrasaNia.DataTransferObjects;

namespace DrasaNia.ServiceAgents.Contracts
{
    /// <summary>
    /// The delivery web service as its callers see it.
    /// </summary>
    public interface IWebClientService
    {
        string WebApiUri { get; set; }
        void SetCredentials(string userName, string password);
        void SetCompanyKey(string companyKey);
        RenlerixCredentials GetCredentials(string token);
        RenlerixPodClient GetPodClient();
        /// <summary>
        /// The token overload lets a stopped download loop cancel this call.
        /// </summary>
        RenlerixPodClient GetPodClient(CancellationToken token);
        List<RenlerixFiduciary> GetFiduciaries();
        RenlerixFeed GetFeed(string feedType, int id);
        RenlerixFile GetFile(string feedType, Guid feed_index, string format);
        bool SetFeedOffset(string feedType, int feedId, Guid feedIndex);
    }
}
