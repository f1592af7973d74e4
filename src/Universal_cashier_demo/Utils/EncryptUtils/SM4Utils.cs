/*
 * Encrypts UTF-8 text with Bouncy Castle's SM4 engine and returns the raw cipher bytes. secretKey
 * and iv must both be set before Encrypt_CBC is called.
 */
using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace Universal_cashier_demo.Utils.EncryptUtils
{
    /// <summary>
    /// SM4 对称加密（CBC，PKCS7 填充）：secretKey 为 16 个字符的密钥，iv 为 Base64 编码的 16 字节向量
    /// </summary>
    public class SM4Utils
    {
        public string secretKey { get; set; }

        public string iv { get; set; }

        public byte[] Encrypt_CBC(string plainText)
        {
            var cipher = new PaddedBufferedBlockCipher(new CbcBlockCipher(new SM4Engine()), new Pkcs7Padding());
            // The key is the UTF-8 bytes of secretKey, so the 16 characters must each be
            // single-byte to give a 16-byte key.
            cipher.Init(true, new ParametersWithIV(new KeyParameter(Encoding.UTF8.GetBytes(secretKey)), Convert.FromBase64String(iv)));
            return cipher.DoFinal(Encoding.UTF8.GetBytes(plainText));
        }
    }
}
