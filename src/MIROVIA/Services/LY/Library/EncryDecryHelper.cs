/*
 * Provides MD5 hex digests and DES encryption with Base64 text. Both MD5 methods share MD5Hex and
 * differ only in letter case. Both DES methods build their provider through CreateDes, so a given
 * key string maps to the same key bytes in each direction.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MIROVIA.Services.LY.Library
{
    /// <summary>
    /// 摘要与加解密：MD5、DES
    /// </summary>
    public static class EncryDecryHelper
    {
        private static string MD5Hex(string str)
        {
            using (MD5 md5 = MD5.Create())
            {
                // Null is hashed as an empty string. "x2" writes each of the 16 bytes as two
                // lowercase hex digits, giving 32 characters.
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(str ?? "")).Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// MD5（UTF8），大写十六进制
        /// </summary>
        public static string MD5ToString(string str)
        {
            return MD5Hex(str).ToUpper();
        }

        /// <summary>
        /// MD5（UTF8），小写十六进制
        /// </summary>
        public static string MD5ToLowerString(string str)
        {
            return MD5Hex(str);
        }

        private static DESCryptoServiceProvider CreateDes(string key)
        {
            // The key is padded with '0' or cut to 8 characters: "abc" becomes "abc00000",
            // "abcdefghij" becomes "abcdefgh". Those 8 characters must be ASCII so that they
            // encode to the 8 bytes DES requires. The same bytes also serve as the IV.
            byte[] k = Encoding.UTF8.GetBytes((key ?? "").PadRight(8, '0').Substring(0, 8));
            return new DESCryptoServiceProvider { Key = k, IV = k };
        }

        /// <summary>
        /// DES 加密（密钥取前8位，IV同密钥），返回 Base64
        /// </summary>
        public static string DESEncrypt(string text, string key)
        {
            using (DESCryptoServiceProvider des = CreateDes(key))
            using (MemoryStream ms = new MemoryStream())
            {
                // The CryptoStream must be disposed before ms.ToArray(). Disposing writes the
                // final padded block, and reading earlier would lose it.
                using (CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text ?? "");
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// DES 解密（DESEncrypt 的逆运算）
        /// </summary>
        public static string DESDecrypt(string base64, string key)
        {
            using (DESCryptoServiceProvider des = CreateDes(key))
            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write))
                {
                    // The input must be valid Base64, or Convert.FromBase64String throws.
                    // Decrypting then needs the same key string used to encrypt.
                    byte[] data = Convert.FromBase64String(base64 ?? "");
                    cs.Write(data, 0, data.Length);
                }
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }
}
