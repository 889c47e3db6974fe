/*
 * Data contract pairing an Id, which starts at -1, with a Name, which starts empty.
 */
using System.Runtime.Serialization;

namespace x_commonLanlavia
{
    [DataContract]
    public class FleetObject
    {
        [DataMember]
        public int Id { get; set; } = -1;

        [DataMember]
        public string Name { get; set; } = string.Empty;
    }
}
