/*
 * Three initialization phases, advancing from None through Prepared to Completed.
 */
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal enum W6320NetworkInitializationPhase
    {
        None,
        Prepared,
        Completed
    }
}
