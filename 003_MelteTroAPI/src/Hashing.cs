/*
 * Computes a SHA-1 digest of the UTF-8 bytes of text and returns it as 40 lowercase hex
 * characters. BitConverter yields dash-separated uppercase pairs, so the dashes are removed and
 * the result is lowercased. Null text throws APIArgumentNullException, while an empty string still
 * hashes.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using MelteTro.API.Exceptions;

namespace MelteTro.API
{
    /// <summary>
    /// Provdes a number of hashing functions.
    /// </summary>
    public static class Hashing
    {
        public static string CalculateSHA1(string text) 
        {
            if (text == null)
            {
                throw new APIArgumentNullException("text");
            }
            Logger.LogToAPILogFile("Started Hashing CalculateSHA1");

            byte[] buffer = Encoding.UTF8.GetBytes(text);
            string str;
            using (var cryptoTransformSha1 = new SHA1CryptoServiceProvider())
            {
                str = BitConverter.ToString(cryptoTransformSha1.ComputeHash(buffer)).Replace("-", "");
            }
            Logger.LogToAPILogFile("Finished Hashing CalculateSHA1");
            return str.ToLower();
        
        }
        
    }
}
