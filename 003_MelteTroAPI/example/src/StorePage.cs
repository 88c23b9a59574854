/*
 * Store.aspx: the app's own data store on the main site.
 *   job=store&key=K&value=V | text&key=K | bytes&key=K | keys | has&key=K | delete&key=K
 */
using System;
using MelteTro.API;

namespace ExampleApp
{
    public class StorePage : TextPage
    {
        protected override void Answer(string job)
        {
            // The store and the key are read once before the switch; the keys job ignores the key.
            PersistentData store = Intranet.ApplicationDataStore;
            string key = Input("key");
            // An unknown or missing job matches no case and writes nothing.
            switch (job)
            {
                case "store":
                    store.Store(key, Input("value"));
                    Line("stored", key);
                    break;
                case "text":
                    string text;
                    // The string overload of Retrieve is used here and the byte array overload
                    // under bytes, so the same key can be read either way.
                    store.Retrieve(key, out text);
                    Line("text", key, text);
                    break;
                case "bytes":
                    byte[] bytes;
                    store.Retrieve(key, out bytes);
                    // BitConverter writes the bytes as dash-separated hex pairs, so {1, 171} shows
                    // as "01-AB"; the word null is written when nothing comes back.
                    Line("bytes", key, bytes == null ? "null" : BitConverter.ToString(bytes));
                    break;
                case "keys":
                    foreach (string each in store.KeyCollection())
                    {
                        Line("key", each);
                    }
                    break;
                case "has":
                    Line("has", key, store.ContainsKey(key));
                    break;
                case "delete":
                    store.Delete(key);
                    Line("deleted", key);
                    break;
            }
        }
    }
}
