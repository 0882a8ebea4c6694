/*
 * Checks connectivity through the Windows wininet InternetGetConnectedState call and reports no
 * connection by throwing HttpServiceException, since the check returns no value.
 */
using System.Runtime.InteropServices;
using DrasaNia.Exceptions;

namespace DrasaNia.ServiceAgents.Utils
{
    public class InternetAvailability
    {
        [DllImport( "wininet.dll" )]
        [return: MarshalAs( UnmanagedType.Bool )]
        private static extern bool InternetGetConnectedState( out int description, int reservedValue );

        public static void IsInternetAvailable()
        {
            int desc;
            // Only the boolean result is acted on, and the reserved argument is passed as 0.
            if ( !InternetGetConnectedState( out desc, 0 ) )
                throw new HttpServiceException( "NoInternet", string.Empty );
        }
    }
}
