/*
 * Holds a single Detail string describing an HTTP error.
 */
namespace DrasaNia.ServiceAgents
{
    public class RenlerixHttpError
    {
        public string Detail;
    }
}
