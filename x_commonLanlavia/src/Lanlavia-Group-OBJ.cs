/*
 * Data contracts for serializing lists of fleets and groups. Each group is built from a DataRow,
 * and the row's name and id columns fill its two members.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

namespace x_commonLanlavia
{
    [DataContract]
    public class LanlaviaFleetList
    {
        [DataMember]
        public List<FleetObject> Fleets { get; set; } = new List<FleetObject>();
    }

    [DataContract]
    public class LanlaviaGroupList
    {
        [DataMember]
        public List<LanlaviaGroup> Groups { get; set; } = new List<LanlaviaGroup>();
    }

    [DataContract]
    public class LanlaviaGroup
    {
        [DataMember]
        public string Name { get; set; } = string.Empty;

        [DataMember]
        public int Id { get; set; } = -1;

        public LanlaviaGroup(DataRow row)
        {
            this.Name = row["name"].ToString();
            // A DBNull name turns into an empty string through ToString, but a DBNull or
            // non-numeric id makes Convert.ToInt32 throw.
            this.Id = Convert.ToInt32(row["id"]);
        }
    }
}
