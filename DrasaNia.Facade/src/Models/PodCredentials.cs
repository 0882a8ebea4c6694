namespace DrasaNia.Models
{
    /// <summary>
    /// The pod's login for the delivery web service, as DataStore keeps it.
    /// </summary>
    public class PodCredentials
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }
}
