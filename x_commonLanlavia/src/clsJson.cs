/*
 * Turns a JSON string into an instance of T by running DataContractJsonSerializer over the
 * string's UTF-8 bytes in memory.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace x_commonLanlavia
{
    public class clsJson
    {
        public static T Deserialize<T>(string json)
        {
            T obj;
            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                // The cast is needed because ReadObject returns object, and ReadObject throws on
                // malformed JSON.
                obj = (T)serializer.ReadObject(ms);
            }
            return obj;
        }
    }
}
