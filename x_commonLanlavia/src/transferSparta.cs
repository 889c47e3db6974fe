/*
 * Data contract carrying two string identifiers, SparatId and BatteryId, each starting as an empty
 * string when constructed.
 */
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;


namespace x_commonLanlavia
{
    [DataContract]
    public class transferSparta
    {
        [DataMember]
        public string SparatId
        { get; set; } = string.Empty;

        [DataMember]
        public string BatteryId
        { get; set; } = string.Empty;
    }


}
