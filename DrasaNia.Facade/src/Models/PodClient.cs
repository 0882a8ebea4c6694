/*
 * A pod's id, the seconds between download rounds, and its clients; Formats is static, one map for
 * every instance.
 */
using System.Collections.Generic;

namespace DrasaNia.Models
{
    public class PodClient
    {
        public static Dictionary<string, List<string>> Formats;
        public int PodId { get; set; }
        public int FetchDelay { get; set; }
        public List<DalriliaAccount> Clients { get; } = new List<DalriliaAccount>();
    }
}
