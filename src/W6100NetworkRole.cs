/*
 * Four network roles: Local, Server, Client, plus Unavailable for none.
 */
namespace SchiesssportManagerW
{
    internal enum W6100NetworkRole
    {
        Local,
        Server,
        Client,
        Unavailable
    }
}
