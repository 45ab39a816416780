using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace Common.Data.Derv4
{
    /// <summary>
    /// The public data the vendor's earlier modules (module ids 5000-5020) stored in one action:
    /// each measurement's own data under its name, as a JSON object of base64 values.
    /// </summary>
    public class AvantDataWrapper : Dictionary<string, byte[]>
    {
        /// <summary>Null when the bytes are not such a wrapper.</summary>
        public static AvantDataWrapper FromForeignData(byte[] data)
        {
            if (data == null || data.Length == 0)
                return null;
            try
            {
                return JsonConvert.DeserializeObject<AvantDataWrapper>(Encoding.UTF8.GetString(data));
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
