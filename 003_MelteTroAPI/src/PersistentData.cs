/*
 * Gives plug-ins a key-value store whose data lives in the service, not in this object. Every
 * method forwards its key to WCFClient.Proxy together with Identifier.StateGuid, so all reads and
 * writes with the same identifier see the same entries. The string Store overload encodes to bytes
 * and goes through the byte overload, while the two Retrieve overloads each call the service
 * directly.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using static MelteTro.API.APIInternalService;

namespace MelteTro.API
{
    /// <summary>
    /// Represents a state object suitable for storing persistent
    /// </summary>
    [DataContract(Name = "PersistentData", Namespace = "PersistentData")]
    public class PersistentData
    {
        public PersistentData()
        {
            // Gives a newly built instance a non-null identifier; a deserialized one gets
            // Identifier from the payload, where it is marked required.
            Identifier = new StateIdentifier();
        }

        /// <summary>
        /// Gets or sets the identifier for the state
        /// </summary>
        [DataMember(IsRequired = true)]
        public virtual StateIdentifier Identifier { get; set; }

        /// <summary>
        /// Store data for the specified <see cref="key"/>
        /// </summary>
        /// <param name="key">a string specifying the key for the specified <see cref="value"/></param>
        /// <param name="value">a string value for the specified <see cref="key"/></param>
        public void Store(string key, string value)
        {
            // The text is stored as its UTF-8 bytes, so "é" becomes two bytes. Because it calls
            // the virtual byte overload, an override of that overload also handles strings. A null
            // value makes GetBytes throw ArgumentNullException before any service call.
            UTF8Encoding encoding = new UTF8Encoding();
            Store(key, encoding.GetBytes(value));
        }

        /// <summary>
        /// Store data for the specified <see cref="key"/>
        /// </summary>
        /// <param name="key">a string specifying the key for the specified <see cref="value"/></param>
        /// <param name="value">bytes for the specified <see cref="key"/></param>
        public virtual void Store(string key, byte[] value)
        {
            WCFClient.Proxy.Store(key, value, Identifier.StateGuid);
        }

        /// <summary>
        /// Retrieves the data for the specified <see cref="key"/>
        /// </summary>
        /// <param name="key">a string specifying the key for the data to retrieve</param>
        /// <param name="value">the output containing the data asociated with the specified <see cref="key"/></param>
        public virtual void Retrieve(string key, out string value)
        {
            // The string is produced by the service call itself; nothing here decodes the stored
            // bytes.
            WCFClient.Proxy.Retrieve(key, out value, Identifier.StateGuid);
        }

        /// <summary>
        /// Retrieves the data for the specified <see cref="key"/>
        /// </summary>
        /// <param name="key">a string specifying the key for the data to retrieve</param>
        /// <param name="value">the output containing the data asociated with the specified <see cref="key"/></param>
        public virtual void Retrieve(string key, out byte[] value)
        {
            WCFClient.Proxy.Retrieve(key, out value, Identifier.StateGuid);
        }

        /// <summary>
        /// Delete data for the specified <see cref="key"/>
        /// </summary>
        /// <param name="key">a string specifying the key for the data to be deleted</param>
        public virtual void Delete(string key)
        {
            WCFClient.Proxy.Delete(key, Identifier.StateGuid);
        }

        /// <summary>
        /// Decides whether the store contains data for the specified key.
        /// </summary>
        /// <param name="key">the key tested for.</param>
        /// <returns>true if the key is present in the store, false if it is not present.</returns>
        public virtual bool ContainsKey(string key)
        {
            // Each check is a separate service round trip; nothing is cached on this object.
            return WCFClient.Proxy.ContainsKey(key, Identifier.StateGuid);
        }

        /// <summary>
        /// Gets a list of string keys for this store
        /// </summary>
        /// <returns>a List of the data keys</returns>
        public virtual List<string> KeyCollection()
        {
            // Returns whatever list the service builds for this state GUID.
            return WCFClient.Proxy.KeyCollection(Identifier.StateGuid);
        }
    }
}
