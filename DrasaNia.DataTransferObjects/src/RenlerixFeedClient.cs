/*
 * Record with an integer id alongside Guid client and fiduciary identifiers, plus strings.
 */
using System;

namespace DrasaNia.DataTransferObjects {
  public class RenlerixFeedClient {
    public int id;
    public Guid client_id;
    public string client_name;
    public string client_code;
    public Guid fiduciary_id;
    public string target_root_state;
  }
}
