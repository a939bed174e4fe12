using System.Windows.Forms;
#if !W7000_HOST
#endif

namespace SchiesssportManagerW
{
}
