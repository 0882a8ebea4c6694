/*
 * Groups feed entries under an integer id and a type string.
 */
using System.Collections.Generic;

namespace DrasaNia.DataTransferObjects {
  public class RenlerixFeed {
    public int id;
    public string type;
    public List<RenlerixFeedEntry> feed_entries;
  }
}
