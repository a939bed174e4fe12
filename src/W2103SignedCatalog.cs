/*
 * Holds a catalog's original text together with its parsed JSON payload and payload hash.
 */
using System.Security.Cryptography;

namespace SchiesssportManagerW
{
    internal sealed class W2103SignedCatalog
    {
        internal string OriginalText;
        internal SmxJsonNode Payload;
        internal string PayloadHash;
    }
}
