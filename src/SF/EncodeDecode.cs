// SF's message encryption, as SF_DALHelper uses it (new EncodeDecode(token,
// encodingAESKey, appKey), EncryptMsg, DecryptMsg, m_sAppKey, m_sToken). The body is AES-256-CBC with the
// Base64 EncodingAESKey (IV = its first 16 bytes) over random(16) + length(4, big-endian) + message + appKey,
// PKCS#7 padded to 32 bytes; the signature is the SHA-1 hex of token, timestamp, nonce and body sorted.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MIROVIA.Services.LY.DAL.SF
{
    public class EncodeDecode
    {
        public string m_sToken { get; set; }
        public string m_sEncodingAESKey { get; set; }
        public string m_sAppKey { get; set; }

        /// <summary>
        /// The three values are kept for every later call, and the key is Base64-decoded again each
        /// time CreateAes runs.
        /// </summary>
        public EncodeDecode(string sToken, string sEncodingAESKey, string sAppKey)
        {
            m_sToken = sToken;
            m_sEncodingAESKey = sEncodingAESKey;
            m_sAppKey = sAppKey;
        }

        /// <summary>加密消息，返回0成功</summary>
        public int EncryptMsg(string sMsg, string sTimeStamp, string sNonce, out string sEncryptMsg, out string sSignature)
        {
            // Both outputs are set to empty strings first, so on the -1 path callers see empty
            // strings.
            sEncryptMsg = "";
            sSignature = "";
            try
            {
                byte[] msg = Encoding.UTF8.GetBytes(sMsg);
                byte[] app = Encoding.UTF8.GetBytes(m_sAppKey ?? "");
                byte[] random = new byte[16];
                using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(random);
                // HostToNetworkOrder makes the 4-byte length big-endian on little-endian hosts.
                // For example, a 5-byte message gives 00 00 00 05.
                byte[] len = BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(msg.Length));
                byte[] plain = random.Concat(len).Concat(msg).Concat(app).ToArray();
                // This step always adds 1 to 32 bytes. A 28-byte block gets 4 bytes of value 4,
                // and an exact 64-byte block gets a whole extra block of 32s. The cipher runs with
                // PaddingMode.None, so this manual step is what keeps the length a multiple of the
                // AES block size.
                int pad = 32 - plain.Length % 32;
                plain = plain.Concat(Enumerable.Repeat((byte)pad, pad)).ToArray();
                using (var aes = CreateAes())
                using (var enc = aes.CreateEncryptor())
                    sEncryptMsg = Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length));
                sSignature = Signature(sTimeStamp, sNonce, sEncryptMsg);
                return 0;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>解密消息，返回0成功</summary>
        public int DecryptMsg(string sTimeStamp, string sNonce, string sEncryptMsg, out string sMsg)
        {
            sMsg = "";
            try
            {
                byte[] cipher = Convert.FromBase64String(sEncryptMsg);
                byte[] plain;
                using (var aes = CreateAes())
                using (var dec = aes.CreateDecryptor())
                    plain = dec.TransformFinalBlock(cipher, 0, cipher.Length);
                // The last byte holds the pad count. A value outside 1..32 is treated as no
                // padding, so the app key slice still runs to the end of the buffer.
                int pad = plain[plain.Length - 1];
                if (pad < 1 || pad > 32) pad = 0;
                // The offsets follow the layout built by EncryptMsg: 16 random bytes, the 4-byte
                // length at offset 16, the message from offset 20, then the app key up to the
                // padding.
                int length = System.Net.IPAddress.NetworkToHostOrder(BitConverter.ToInt32(plain, 16));
                sMsg = Encoding.UTF8.GetString(plain, 20, length);
                string appKey = Encoding.UTF8.GetString(plain, 20 + length, plain.Length - pad - 20 - length);
                // Returns 0 when the message is decrypted and the app key matches, and -2 when it
                // is decrypted with a different app key. Any exception, such as bad Base64 or a
                // length past the buffer, gives -1.
                return appKey == (m_sAppKey ?? "") ? 0 : -2;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private Aes CreateAes()
        {
            // One '=' is appended before decoding, so a 43-character key decodes to 32 bytes,
            // which selects AES-256.
            byte[] key = Convert.FromBase64String(m_sEncodingAESKey + "=");
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.None;
            aes.Key = key;
            aes.IV = key.Take(16).ToArray();
            return aes;
        }

        private string Signature(string sTimeStamp, string sNonce, string sEncryptMsg)
        {
            var parts = new[] { m_sToken ?? "", sTimeStamp ?? "", sNonce ?? "", sEncryptMsg ?? "" };
            // The sort is ordinal, so the order depends only on character codes and not on
            // culture. The sorted values are joined with no separator, hashed as UTF-8 and written
            // out as lowercase hex.
            Array.Sort(parts, StringComparer.Ordinal);
            using (var sha = SHA1.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(string.Concat(parts))).Select(b => b.ToString("x2")));
        }
    }
}
