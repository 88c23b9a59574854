/*
 * Stand-in for the DeployLX.Licensing.v5 library's MachineProfile: only MachineProfile.Profile.Hash,
 * a hash of this machine's identity (its machine id where the system keeps one, and its name).
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DeployLX.Licensing.v5
{
    public class MachineProfile
    {
        private readonly string _hash;

        private MachineProfile()
        {
            string identity = Environment.MachineName;
            foreach (string file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
            {
                if (File.Exists(file))
                {
                    identity = File.ReadAllText(file).Trim() + "|" + identity;
                    break;
                }
            }
            byte[] hash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(identity.ToLowerInvariant()));
            _hash = BitConverter.ToString(hash).Replace("-", "");
        }

        /// <summary>
        /// The profile of the machine this runs on.
        /// </summary>
        public static MachineProfile Profile
        {
            get { return new MachineProfile(); }
        }

        public string Hash
        {
            get { return _hash; }
        }
    }
}
