/*
 * Gathers string utilities: a DES encrypt and decrypt pair that round-trips text through Base64,
 * an extension getter, and a hashed name for a URL. Encrypt and Decrypt share the static key and
 * iv strings and the same cipher mode, and both use Encoding.Default for the plain text, so text
 * encrypted by one decrypts with the other. Every failure in the pair is swallowed and reported as
 * an empty string.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace Vallevik.Helper
{
    public static class StringHelper
    {
        //默认密钥
        private static string key = "PLACEHOLDER_KEY";
        /// <summary>
        /// Only the first eight characters of key and iv are used; a shorter string makes Substring
        /// throw, which the methods turn into an empty result.
        /// </summary>
        private static string iv = "PLACEHOLDER_IV";

        /// <summary>
        /// DES解密
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string Decrypt(string val)
        {
            try
            {
                // UTF-8 of those eight characters gives the eight-byte key DES requires only when
                // each is a single-byte character; any other length fails when assigned to Key and
                // ends in an empty result.
                byte[] byKey = System.Text.Encoding.UTF8.GetBytes(key.Substring(0, 8));
                byte[] byIV = System.Text.Encoding.UTF8.GetBytes(iv.Substring(0, 8));

                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                cryptoProvider.Mode = CipherMode.ECB;
                cryptoProvider.Key = byKey;
                cryptoProvider.IV = byIV;
                ICryptoTransform ct = cryptoProvider.CreateDecryptor(cryptoProvider.Key, cryptoProvider.IV);

                // Invalid Base64 throws here and, like every other failure, ends in an empty
                // string, so an empty result can mean bad input as well as empty plain text.
                byte[] byt = Convert.FromBase64String(val);

                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write);
                cs.Write(byt, 0, byt.Length);
                cs.FlushFinalBlock();
                cs.Close();
                // ms.ToArray still returns the bytes after closing the crypto stream has closed
                // the memory stream.
                return System.Text.Encoding.Default.GetString(ms.ToArray());
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// DES加密
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string Encrypt(string val)
        {
            try
            {
                byte[] byKey = System.Text.Encoding.UTF8.GetBytes(key.Substring(0, 8));
                byte[] byIV = System.Text.Encoding.UTF8.GetBytes(iv.Substring(0, 8));

                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                cryptoProvider.Mode = CipherMode.ECB;
                cryptoProvider.Key = byKey;
                cryptoProvider.IV = byIV;
                ICryptoTransform ct = cryptoProvider.CreateEncryptor(cryptoProvider.Key, cryptoProvider.IV);

                // This encoding has to match the one in Decrypt; characters the system default
                // encoding cannot represent will not come back unchanged.
                byte[] byt = System.Text.Encoding.Default.GetBytes(val);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, ct, CryptoStreamMode.Write);
                cs.Write(byt, 0, byt.Length);
                cs.FlushFinalBlock();
                cs.Close();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 获取文件扩展名
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetExtension(this string str)
        {
            // Returns the part from the last dot, dot included, with its case kept:
            // "photo.final.JPG" gives ".JPG". Null, empty or dotless input gives an empty string.
            if (string.IsNullOrEmpty(str) || !str.Contains("."))
                return string.Empty;
            return str.Substring(str.LastIndexOf("."));
        }

        /// <summary>
        /// 七牛文件保存的文件名
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string HashQiniuUrl(this string str)
        {
            var url = str;
            // The query string is dropped so the same file with different parameters hashes alike,
            // e.g. "a.jpg?v=2" and "a.jpg"; a '?' at index 0 is kept.
            var questIndex = str.IndexOf('?');
            if (questIndex > 0)
            {
                url = str.Substring(0, questIndex);
            }
            // The MD5 of the UTF-8 bytes is written as 32 uppercase hex digits, two per byte.
            var hashValue = System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.UTF8Encoding.UTF8.GetBytes(url));
            StringBuilder sb = new StringBuilder();
            foreach (var d in hashValue)
            {
                sb.Append(d.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
