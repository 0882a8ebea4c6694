/*
 * One feed entry: a Guid index, document model string, and metadata.
 */
using System;

namespace DrasaNia.DataTransferObjects {
  public class RenlerixFeedEntry {
    public Guid feed_index;
    public string document_model;
    public RenlerixMetaData metadata;
 }
}
