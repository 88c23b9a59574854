/*
 * Holds a string-to-string set of CMS values for one subsite and form prefix, and converts it to
 * and from a flat text format. The full format is "subsiteID*obj*formPrefix*obj*pairs", where
 * pairs is a run of "*split*key=urlEncodedValue". The single-string constructor splits off the
 * first two fields, and SetupObject stores them, parses the pairs through LoadData and stamps the
 * registration time. SerializedFullObject writes the same shape back out, so its output can be
 * passed to the single-string constructor. The keys ClientID, r, sid and x are dropped both when
 * loading and when serializing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Web;

namespace MelteTro.API
{
    [DataContract(Name = "iDCMSData", Namespace = "iDCMSData")]
    public class iDCMSData
    {
        [DataMemberAttribute]
        private Dictionary<string, string> Data { get; set; }

        [DataMemberAttribute]
        private DateTime UpdateTimeUtc { get; set; }

        [DataMemberAttribute]
        private DateTime RegisterTimeUtc { get; set; }

        [DataMemberAttribute]
        public int SubsiteID { get; set; }

        [DataMemberAttribute]
        public string FormPrefix { get; set; }

        /// <summary>
        /// A null value reaches LoadData through SetupObject, which throws
        /// APIArgumentNullException.
        /// </summary>
        public iDCMSData(string value, int subsiteEntityLocationID, string clientID)
        {       
            Logger.LogToAPILogFile("Started iDCMSData constructor value=" + (value ?? "null") + " subsiteEntityLocationID=" + subsiteEntityLocationID + " clientID=" + clientID, false, 0);
            SetupObject(value, subsiteEntityLocationID, clientID);
        }

        public  iDCMSData(string value)
        {
            // A null input returns with Data still null, so the indexer, Keys and SerializedData
            // throw until ContainsKey has created the dictionary.
            if(value == null)
            {
                return;
            }
            
            // For example, "12*obj*frm*obj**split*a=1" splits into "12", "frm" and "*split*a=1".
            // Any other number of parts leaves the object unset, and a non-numeric first part
            // makes int.Parse throw.
            string[] split = { "*obj*"};
            var strs = value.Split(split, System.StringSplitOptions.None);
            if (strs.Length == 3)
            {
                SetupObject(strs[2], int.Parse(strs[0]), strs[1]);
            }           
        }

        private void SetupObject(string value, int subsiteEntityLocationID, string clientID)
        {
            SubsiteID = subsiteEntityLocationID;
            FormPrefix = clientID;
            LoadData(value);
            // Set only after LoadData succeeds, from the local clock converted to UTC.
            RegisterTimeUtc = System.DateTime.Now.ToUniversalTime();
        }

        public bool ContainsKey(string key)
        {
            if(Data == null)
            {
                // Creates the dictionary here so an instance that never parsed anything answers
                // false instead of throwing.
                Data = new Dictionary<string, string>();
            }
            Logger.LogToAPILogFile("Started iDCMSData ContainsKey key=" + key ?? "Null", false, 0);
            return Data.ContainsKey(key);
        }

        public string this[string key]
        {
            // Reading a missing key throws KeyNotFoundException; call ContainsKey first.
            get { return Data[key]; }
            set { Data[key] = value; }
        }

        public string SerializedData 
        {
            get
            {
                var builder = new StringBuilder();
                foreach (string key in Data.Keys)
                {
                    if (KeyIsOk(key))
                    {
                        // Only values are URL-encoded; keys are written as they are. An empty
                        // dictionary yields an empty string.
                        builder.Append("*split*" + key + "=" + HttpUtility.UrlEncode(Data[key]));
                    }
                }
                return builder.ToString();
            }
        }

        public string SerializedFullObject
        {
            get
            {
                // SubsiteID 12, prefix "frm" and one pair a=1 give "12*obj*frm*obj**split*a=1".
                return SubsiteID.ToString() + "*obj*" + FormPrefix + "*obj*" + SerializedData;
            }
        }

        public IEnumerable<string> Keys
        {
            get { return Data.Keys; }
        }

        private void LoadData(string serializedValue)
        {
            if (serializedValue == null)
                throw new Exceptions.APIArgumentNullException("serializedValue");
            
            Logger.LogToAPILogFile("Started iDCMSData LoadData serializedValue=" + serializedValue ?? "Null", false, 0);
            
            // Each load replaces the dictionary, so values from any earlier load are discarded.
            Data = new Dictionary<string, string>();

            string[] splitter = { "*split*" };
            string[] splitForData;
            var strs = serializedValue.Split(splitter, System.StringSplitOptions.None);
            
            foreach (string pair in strs)
            {
                //the key-value pairs are contiguos like
                //*split*key1=value1*split*key1=value1
                //so we have to ignore the empty value
                if(!string.IsNullOrEmpty(pair))
                {
                    // Only the first two pieces are used, so a raw "a=b=c" keeps "b"; encoded
                    // values carry '=' as %3D and are not cut.
                    splitForData = pair.Split('=');
                    string key = splitForData[0];
                    string value = splitForData.Length > 1 ? splitForData[1] : null;
                    if (!string.IsNullOrEmpty(key) && KeyIsOk(key))
                    {
                        // A pair with no '=' such as "*split*flag" is stored as flag with an empty
                        // value.
                        if (value == null)
                        {
                            value = string.Empty;
                        }
                        Logger.LogToAPILogFile("iDCMSData LoadData key=" + key ?? "Null", false, 0);
                        if (Data.ContainsKey(key))
                        {
                            // A repeated key is joined with a comma, so "*split*a=1*split*a=2"
                            // leaves a as "1,2".
                            Data[key] += "," + HttpUtility.UrlDecode(value);
                        }
                        else
                        {
                            Data.Add(key, HttpUtility.UrlDecode(value));
                        }
                    }
                }
            
                Logger.LogToAPILogFile("Finished iDCMSData LoadData", false, 0);   
            }
        }

        private bool KeyIsOk(string key)
        {
            if (key == null)
                throw new Exceptions.APIArgumentNullException("key");

            // These names are filtered out of both loading and serializing, so they never
            // round-trip through this object.
            return key != "ClientID" && key != "r" && key != "sid" && key != "x";
        }
    }
}
