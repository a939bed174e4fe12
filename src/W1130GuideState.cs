/*
 * Lists eight guide states: Checking, Full, the demo and waiting variants, two deactivation states
 * and LicenseProblem.
 */
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal enum W1130GuideState
    {
        Checking,
        Full,
        Demo,
        ClientDemo,
        ClientWaiting,
        Deactivated,
        ServerDeactivated,
        LicenseProblem
    }
}
