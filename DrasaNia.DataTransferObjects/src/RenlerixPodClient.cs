/*
 * Settings record: fetch delay, string-keyed lists of allowed formats, and feed clients.
 */
using System.Collections.Generic;

namespace DrasaNia.DataTransferObjects {
  public class RenlerixPodClient {
    public int id;
    public int fetch_delay;
    public Dictionary<string, List<string>> allowed_formats;
    public List<RenlerixFeedClient> feed_clients;
  }
}
