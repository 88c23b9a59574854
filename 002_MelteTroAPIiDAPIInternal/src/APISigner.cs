/*
 * Signs text with an RSA private key and checks signatures with the matching public key, both kept
 * as XML files in a cfr\api folder under the application base directory. CreateSignature creates
 * and saves a key pair in that folder on first use. VerifySignature reads only the public half
 * from the same folder, so it depends on that file having been written. Text is UTF-8 encoded and
 * hashed with SHA-1, and signatures are passed as Base64.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Web;
using MelteTro.Core;

namespace MelteTro.API.iDAPIInternal
{
    /// <summary>
    /// Provides methods for signing and verifying API requests.
    /// </summary>
    public class APISigner
    {
        /// <summary>
        /// CSP Parameters.
        /// </summary>
        protected static CspParameters Parameters
        {
            // Builds a new CspParameters on every read, for provider type 1 (PROV_RSA_FULL),
            // naming a key container held in the machine key store rather than the user's.
            get
            {
                return new CspParameters(1){KeyContainerName = "iD API Params",
  Flags = CspProviderFlags.UseMachineKeyStore,
  ProviderName = "Microsoft Strong Cryptographic Provider" 
            }; 
            }
        }

        /// <summary>
        /// Signs the requested data with the API's private key.
        /// </summary>
        /// <param name="textData">Text to sign</param>
        /// <returns>Signature</returns>
        public static string CreateSignature(string textData)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started APISigner CreateSignature textData=" + textData ?? "Null");
            string cfrFolder = AppDomain.CurrentDomain.BaseDirectory + "cfr\\api\\";
            string privPath = cfrFolder + "api-private.xml";

            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            // An existing private key file is used first; its XML holds both the private and
            // public parameters, as written by ToXmlString(true) below.
            if (File.Exists(privPath))
            {
                string pData = File.ReadAllText(privPath);
                key.FromXmlString(pData);
            }
            else
            {
                // With no file but an existing folder, a key pair is generated and both halves are
                // saved. If the folder is missing too, nothing is saved and the signature comes
                // from the key made by the parameterless constructor.
                if (Directory.Exists(cfrFolder))
                {
                    // Opening the named machine container gives the key already stored under that
                    // name, or creates one there if none exists.
                    key = new RSACryptoServiceProvider(Parameters);
                    string pData = key.ToXmlString(true);
                    File.WriteAllText(cfrFolder + "api-private.xml", pData);
                    string pubData = key.ToXmlString(false);
                    File.WriteAllText(cfrFolder + "api-public.xml", pubData);
                    // Reloads the key from the file just written, so signing uses exactly what the
                    // file holds.
                    string ppData = File.ReadAllText(privPath);
                    key.FromXmlString(ppData);
                }
            }
            byte[] origBytes = UnicodeEncoding.UTF8.GetBytes(textData);
            // SignData hashes the UTF-8 bytes with SHA-1 and signs the hash with PKCS#1 v1.5
            // padding; for example, a 1024-bit key gives 128 signature bytes, or 172 Base64
            // characters.
            byte[] signBytes = key.SignData(origBytes, new SHA1CryptoServiceProvider());
            string signature = Convert.ToBase64String(signBytes);
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished APISigner CreateSignature signature=" + signature ?? "Null");

            return signature;
        }

        /// <summary>
        /// Verifies a provided signature against the text which it claims to have
        /// been generated from.
        /// </summary>
        /// <param name="textData">The text which the signature claims to have been generated from.</param>
        /// <param name="signatureBase64">The Base64 encoded signature</param>
        /// <returns>Whether the signature is wholly valid or not.</returns>
        public static bool VerifySignature(string textData, string signatureBase64)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started APISigner VerifySignature textData=" + (textData ?? "Null") + " signatureBase64=" + (signatureBase64 ?? "Null"));
            string cfrFolder = AppDomain.CurrentDomain.BaseDirectory + "cfr\\api\\";
            string pubPath = cfrFolder + "api-public.xml";

            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            // Without the public key file, the key stays the one generated by the constructor,
            // which has no relation to any stored pair.
            if (File.Exists(pubPath))
            {
                string pubData = File.ReadAllText(pubPath);
                key.FromXmlString(pubData);
            }

            // A null or malformed Base64 string throws here instead of returning false; a null
            // textData throws on the next line.
            byte[] signBytes = Convert.FromBase64String(signatureBase64);
            byte[] origBytes = UnicodeEncoding.UTF8.GetBytes(textData);

            // Returns false, not an exception, when the signature does not match the SHA-1 hash of
            // the text.
            bool verified = key.VerifyData(origBytes, new SHA1CryptoServiceProvider(), signBytes);
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished APISigner VerifySignature verified=" + (verified.ToString() ?? "Null"));

            return verified;
        }
    }
}
