using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using System.Security.Cryptography.X509Certificates;

namespace Firmas
{
    /// <summary>
    /// Has no members; the imports are not used by anything shown.
    /// </summary>
    public class WordSign
    {
    }
}
