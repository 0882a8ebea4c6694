using System;

namespace DrasaNia.Models
{
    /// <summary>
    /// A fiduciary, or a client of one (IsClient), with the folder its documents go to.
    /// </summary>
    public class DalriliaAccount
    {
        public Guid Guid { get; set; }
        public int FeedId { get; set; }
        public bool IsClient { get; set; }
        public string Name { get; set; }
        public string ClientCode { get; set; }
        public string TargetRootState { get; set; }
        public DalriliaAccount Fiduciary { get; set; }
        public string StoredTargetRoot { get; set; }
        public bool IsValidTargetRoot { get; set; }

        /// <summary>
        /// The stored folder; a client with none stored falls back to its fiduciary's folder.
        /// </summary>
        public string TargetRoot => IsClient && string.IsNullOrEmpty(StoredTargetRoot) && Fiduciary != null ? Fiduciary.TargetRoot : StoredTargetRoot;
    }
}
