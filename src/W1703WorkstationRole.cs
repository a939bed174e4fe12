/*
 * Defines two workstation roles, W1 and W2, with the default values 0 and 1.
 */
namespace SchiesssportManagerW
{
    internal enum W1703WorkstationRole
    {
        W1,
        W2
    }
}
