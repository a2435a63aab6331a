// Stand-in for NetSparkleUpdater's Ed25519 signature checker (not served here). Nothing is
// downloaded, so there is nothing to check and the settings are not kept.
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater.SignatureVerifiers
{
    public class Ed25519Checker : ISignatureVerifier
    {
        public Ed25519Checker(SecurityMode mode, string publicKey = null, string publicKeyFile = "NetSparkle_Ed25519.pub")
        {
        }
    }
}
