/*
 * Wraps BouncyCastle ciphers and digests. Instance methods do AES-CBC and SM4-CBC with PKCS7
 * padding, using a Key and IV string pair; static methods give MD5 and SM3 hashes. Key and IV are
 * turned into bytes with UTF-8 on every call, so their byte lengths, not their character counts,
 * must suit the cipher. AES results travel as Base64, while SM4 results and hashes are upper-case
 * hexadecimal.
 */
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using System.Text;

namespace sysaRen.Mobile.Class.Helper
{
    public class EncryptHelper
    {
        private const string CRYPTO_METHOD = "AES";
        private const string CRYPTO_MODE = "CBC";
        private const string CRYPTO_PADDING = "PKCS7PADDING";

        /// <summary>
        /// AES uses all UTF-8 bytes of Key, so it must encode to 16, 24 or 32 bytes. IV must encode
        /// to 16 bytes for both ciphers.
        /// </summary>
        public string Key { get; set; } = "REPLACE_WITH_32_CHARACTER_KEY___";
        public string IV { get; set; } = "REPLACE_IV_16CH_";
        public EncryptHelper() { }
        public EncryptHelper(string key, string iv)
        {
            this.Key = key;
            this.IV = iv;
        }
        /// <summary>
        /// AES 加密
        /// </summary>
        public string Encrypt(string plainStr)
        {
            // Empty input returns an empty string instead of an encrypted padding block, and
            // Decrypt maps an empty string back to empty.
            if (string.IsNullOrEmpty(plainStr))
                return "";

            // 创建加密器
            IBufferedCipher cipher = CipherUtilities.GetCipher(string.Format("{0}/{1}/{2}", CRYPTO_METHOD, CRYPTO_MODE, CRYPTO_PADDING));
            // A key or IV of the wrong length throws here; unlike Decrypt, Encrypt catches no
            // exceptions.
            cipher.Init(true, new ParametersWithIV(ParameterUtilities.CreateKeyParameter(CRYPTO_METHOD, Encoding.UTF8.GetBytes(Key)), Encoding.UTF8.GetBytes(IV)));
            byte[] result = cipher.DoFinal(Encoding.UTF8.GetBytes(plainStr));
            // 转成 base64 编码
            return Convert.ToBase64String(result);
        }
        /// <summary>
        /// AES 解密
        /// </summary>
        public string Decrypt(string encryptStr)
        {
            if (string.IsNullOrEmpty(encryptStr))
                return "";
            try
            {
                // 创建解密器
                IBufferedCipher cipher = CipherUtilities.GetCipher(string.Format("{0}/{1}/{2}", CRYPTO_METHOD, CRYPTO_MODE, CRYPTO_PADDING));
                cipher.Init(false, new ParametersWithIV(ParameterUtilities.CreateKeyParameter(CRYPTO_METHOD, Encoding.UTF8.GetBytes(Key)), Encoding.UTF8.GetBytes(IV)));
                byte[] encryptedBytes = Convert.FromBase64String(encryptStr);
                byte[] result = cipher.DoFinal(encryptedBytes);
                return Encoding.UTF8.GetString(result);
            }
            catch (Exception)
            {
                // Bad Base64, a wrong key or IV, and broken padding all end here, so an empty
                // result looks the same as an empty plaintext.
                return "";
            }
        }
        /// <summary>
        /// SM4 加密
        /// </summary>
        public string SM4Encrypt(string plainStr)
        {
            // SM4 takes a 16-byte key, so only the first 16 characters of Key are used; a Key
            // shorter than 16 characters makes Substring throw.
            byte[] key = Encoding.UTF8.GetBytes(Key.Substring(0, 16));
            byte[] iv = Encoding.UTF8.GetBytes(IV);
            byte[] raw = Encoding.UTF8.GetBytes(plainStr);
            ParametersWithIV parameters = new ParametersWithIV(ParameterUtilities.CreateKeyParameter("SM4", key), iv);

            IBufferedCipher cipher = CipherUtilities.GetCipher("SM4/CBC/PKCS7Padding");
            cipher.Init(true, parameters);

            // 加密，输出十六进制密文字符串
            return Hex.ToHexString(cipher.DoFinal(raw)).ToUpper();
        }
        /// <summary>
        ///SM4 解密
        /// </summary>
        public string SM4Decrypt(string encryptStr)
        {
            byte[] key = Encoding.UTF8.GetBytes(Key.Substring(0, 16));
            byte[] iv = Encoding.UTF8.GetBytes(IV);

            // 先从十六进制呈现形式转成字节数组
            byte[] encrypt = Hex.Decode(encryptStr);

            ParametersWithIV parameters = new ParametersWithIV(ParameterUtilities.CreateKeyParameter("SM4", key), iv);

            IBufferedCipher cipher = CipherUtilities.GetCipher("SM4/CBC/PKCS7Padding");
            cipher.Init(false, parameters);
            // 解密再转成普通字符串
            byte[] output = cipher.DoFinal(encrypt);
            return Encoding.UTF8.GetString(output);
        }
        // MD5 加密
        public static string MD5Encrypt(string text)
        {
            byte[] raw = Encoding.UTF8.GetBytes(text);
            Org.BouncyCastle.Crypto.Digests.MD5Digest digest = new Org.BouncyCastle.Crypto.Digests.MD5Digest();
            digest.BlockUpdate(raw, 0, raw.Length);
            byte[] result = new byte[digest.GetDigestSize()];
            digest.DoFinal(result, 0);
            // MD5 gives 16 bytes, returned as 32 upper-case hex characters; an empty string is
            // hashed, not skipped.
            return Hex.ToHexString(result).ToUpper();
        }
        // SM3 加密
        public static string SM3Encrypt(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            byte[] raw = Encoding.UTF8.GetBytes(text);
            // SM3 digests are 32 bytes, returned as 64 hex characters; unlike MD5Encrypt, empty or
            // null text returns an empty string.
            byte[] result = new byte[32];
            Org.BouncyCastle.Crypto.Digests.SM3Digest digest = new Org.BouncyCastle.Crypto.Digests.SM3Digest();
            digest.BlockUpdate(raw, 0, raw.Length);
            digest.DoFinal(result, 0);
            return Hex.ToHexString(result).ToUpper();
        }
    }
}
