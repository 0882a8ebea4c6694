using System;
using System.Collections.Generic;

namespace DrasaNia.Models
{
    /// <summary>
    /// One feed entry of a client, saved as RootDirectory/RelativeDirectory/DocumentName.
    /// </summary>
    public class Document
    {
        public DalriliaAccount Client { get; set; }
        public int FeedId { get; set; }
        public string FeedType { get; set; }
        public Guid FeedIndex { get; set; }
        public string DocumentType { get; set; }
        public string RootDirectory { get; set; }
        public string RelativeDirectory { get; set; }
        public string DocumentName { get; set; }
        public List<DocumentFile> DocumentFiles { get; set; }
    }

    /// <summary>
    /// One format of a document, saved in the document's folder under RelativeDirectory.
    /// </summary>
    public class DocumentFile
    {
        public Document document { get; set; }
        public string Format { get; set; }
        public string RelativeDirectory { get; set; }
    }
}
