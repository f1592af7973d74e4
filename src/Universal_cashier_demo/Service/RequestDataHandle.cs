/*
 * Builds an encrypted and signed request message. A random 16-character symmetric key is generated
 * and encrypted with SM2 under the public key of a configured certificate. The data is encrypted
 * with SM4-CBC under that key and a fixed IV. The Base64 ciphertext is signed with SM3-with-SM2
 * using a private key taken from a configured PKCS#12 file. The results are wrapped in a SendData
 * and serialized to JSON. Every call to Convert reads both key files from disk again.
 */
using Newtonsoft.Json;

using Org.BouncyCastle.Crypto;

using Org.BouncyCastle.Pkcs;

using Org.BouncyCastle.Utilities.Encoders;

using SM2Crypto.Lib;

using System;



using System.IO;




using System.Security.Cryptography;

using System.Security.Cryptography.X509Certificates;

using System.Text;




using Universal_cashier_demo.Utils;

using Universal_cashier_demo.Utils.EncryptUtils;


using Universal_cashier_demo.vo.request;

using MIROVIA.Services.LY.Library;

namespace Universal_cashier_demo.Service
{
    public class RequestDataHandle
    {
        /// <summary>
        /// Key length in characters; each character comes from the 62-entry alphabet below (digits
        /// at 0-9, lowercase at 10-35, uppercase at 36-61).
        /// </summary>
        private static int DEFAULT_KEY_LENGTH = 16;
        private static string ALL_CHAR = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// 生成随机对称秘钥
        /// </summary>
        /// <returns></returns>
        public static string GenerateRandomKey()
        {
            string sb = "";

            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                byte[] buffer = new byte[4];
                for(int i = 0; i < DEFAULT_KEY_LENGTH; i++)
                {
                    random.GetBytes(buffer);
                    // A fresh random 32-bit value, taken modulo 62, picks each character; for
                    // example 100 % 62 = 38, which selects 'C'.
                    sb += ALL_CHAR[(int)(BitConverter.ToUInt32(buffer, 0) % (uint)ALL_CHAR.Length)];
                }
            }

            return sb;
        }

        /// <summary>
        /// 获取公钥

        /// </summary>

        /// <returns></returns>
        public static byte[] GetPublicKey()

        {
            // Loads the certificate from the configured path; its raw public key bytes are what
            // the SM2 encryptor receives in Convert.
            X509Certificate2 x509Certificate2 = new X509Certificate2(ConfigHelper.GetConfigValue("hlbrsapublickeypath"));
            return x509Certificate2.GetPublicKey();
        }

        /// <summary>
        /// 获取私钥

        /// </summary>

        /// <returns></returns>
        public static AsymmetricKeyParameter GetPrivateKey()

        {
            #region 根据p12读取私钥
            byte[] derr = File.ReadAllBytes(ConfigHelper.GetConfigValue("hlbrsaprivatekeypath"));
            var pfx = new MemoryStream(derr, writable: false);

            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            string keyName = "";
            // Opens the PKCS#12 store with the configured password, converted to a char array.
            store.Load(pfx, Encoding.UTF8.GetChars(Encoding.UTF8.GetBytes(ConfigHelper.GetConfigValue("hlbrsaprivatekeypwd"))));
            // When several aliases hold keys, the last one enumerated is kept.
            foreach (string n in store.Aliases)
            {
                if (store.IsKeyEntry(n))
                {
                    keyName = n;
                }
            }

            AsymmetricKeyEntry key = store.GetKey(keyName);
            #endregion
            return key.Key;
        }

        /// <summary>
        /// A fixed IV, passed as text to SM4Utils, so every message uses the same IV and only the
        /// random key changes.
        /// </summary>
        public const string iv = "AQ4Zvt54xKn9QaW86ZzWdg==";
        /// <summary>
        /// 生成加密并签名后的请求报文
        /// </summary>
        /// <returns></returns>
        public static String Convert(string data)
        {
            //字段加密请求串
            #region 核心报文处理
            string secretKey = RequestDataHandle.GenerateRandomKey();
            byte[] publicKey = RequestDataHandle.GetPublicKey();
            #region 生成报文体encryptionKey
            // No private key is given because this instance only encrypts; C1C3C2 sets the
            // ciphertext layout the receiver must expect.
            SM2CryptoUtil sM2CryptoUtil1 = new SM2CryptoUtil(publicKey, null, SM2CryptoUtil.Mode.C1C3C2);
            var result1 = sM2CryptoUtil1.Encrypt(Encoding.UTF8.GetBytes(secretKey));
            var encryptionKey = Base64.ToBase64String(result1);
            #endregion
            #region 使用对称秘钥加密data
            SM4Utils sM4Utils = new SM4Utils();
            sM4Utils.secretKey = secretKey;
            sM4Utils.iv = iv;
            var dataString = data;
            // This Base64 text becomes the message's data field, and it is also the exact input to
            // the signature below.
            var encryptdata1 = Base64.ToBase64String(sM4Utils.Encrypt_CBC(dataString));
            #endregion
            #region 对data进行签名处理
            AsymmetricKeyParameter privateKey = RequestDataHandle.GetPrivateKey();
            // Signs the UTF-8 bytes of the Base64 ciphertext, not the plaintext; the receiver
            // therefore has to verify before it decrypts.
            var result3 = SM2CryptoUtil.SignSm3WithSm2Asn1Rs(Encoding.UTF8.GetBytes(encryptdata1), Encoding.UTF8.GetBytes("1234567812345678"), privateKey);
            var sign = Base64.ToBase64String(result3);
            #endregion
            //请求报文包
            var sendData = new SendData(encryptdata1, ConfigHelper.GetConfigValue("hlbcustomernumber"), encryptionKey, "SM3WITHSM2", sign, DateTime.Now.ToString("yyyyMMddHHmmss"), "1.0");
            #endregion
            return sendData.ToString();

        }
    }
}
