/*
 * Three-way club decision, where the default value Unresolved means neither Keep nor Apply.
 */
using System.Windows.Forms;

namespace SchiesssportManagerW
{
    internal enum W2510ClubDecision
    {
        Unresolved,
        Keep,
        Apply
    }
}
