namespace SchiesssportManagerW
{
}
