namespace SchiesssportManagerW
{
    public partial class MainForm
    {
    }
}
