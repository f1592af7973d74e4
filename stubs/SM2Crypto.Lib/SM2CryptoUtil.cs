// Replacement written for this project (SM2Crypto.Lib is not served): SM2 encryption and SM3withSM2
// signing, handing on to BouncyCastle's SM2Engine and SM2Signer on the sm2p256v1 curve.
using Org.BouncyCastle.Asn1.GM;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;

namespace SM2Crypto.Lib
{
    public class SM2CryptoUtil
    {
        /// <summary>The order of the ciphertext's parts.</summary>
        public enum Mode { C1C2C3, C1C3C2 }

        static readonly ECDomainParameters Domain;

        static SM2CryptoUtil()
        {
            var curve = GMNamedCurves.GetByName("sm2p256v1");
            Domain = new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H);
        }

        readonly ECPublicKeyParameters publicKey;
        readonly Mode mode;

        /// <param name="pubkey">the public key point (04|X|Y, as a certificate holds it), or null</param>
        /// <param name="privkey">the private key number (big-endian), or null</param>
        public SM2CryptoUtil(byte[] pubkey, byte[] privkey, Mode mode)
        {
            if (pubkey != null) publicKey = new ECPublicKeyParameters(Domain.Curve.DecodePoint(pubkey), Domain);
            this.mode = mode;
        }

        SM2Engine Engine() => new SM2Engine(mode == Mode.C1C3C2 ? SM2Engine.Mode.C1C3C2 : SM2Engine.Mode.C1C2C3);

        public byte[] Encrypt(byte[] data)
        {
            var engine = Engine();
            engine.Init(true, new ParametersWithRandom(publicKey, new SecureRandom()));
            return engine.ProcessBlock(data, 0, data.Length);
        }

        /// <summary>SM3withSM2 signature of msg under the user id, DER-encoded as SEQUENCE { r, s }.</summary>
        public static byte[] SignSm3WithSm2Asn1Rs(byte[] msg, byte[] userId, AsymmetricKeyParameter privateKey)
        {
            var signer = new SM2Signer();
            signer.Init(true, new ParametersWithID(new ParametersWithRandom(privateKey, new SecureRandom()), userId));
            signer.BlockUpdate(msg, 0, msg.Length);
            return signer.GenerateSignature();
        }
    }
}
