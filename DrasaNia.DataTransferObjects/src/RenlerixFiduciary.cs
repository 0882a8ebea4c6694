using System;

namespace DrasaNia.DataTransferObjects {
  /// <summary>
  /// Guid id, the same type as RenlerixFeedClient.fiduciary_id.
  /// </summary>
  public class RenlerixFiduciary {
    public Guid id;
    public string name;
  }
}
