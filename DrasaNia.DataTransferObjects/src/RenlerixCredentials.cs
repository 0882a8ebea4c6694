/*
 * Plain holder pairing a username with a password; no behavior.
 */
namespace DrasaNia.DataTransferObjects {
  public class RenlerixCredentials {
    public string username;
    public string password;
  }
}
