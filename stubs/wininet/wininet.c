/* Stand-in for Windows' wininet.dll, which Mono cannot load off Windows: only
 * InternetGetConnectedState, answering "connected" (TRUE, no flags). Built as libwininet.so. */
int InternetGetConnectedState(int *description, int reserved)
{
    (void)reserved;
    *description = 0;
    return 1;
}
