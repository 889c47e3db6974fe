// Stand-in for the Lanlavia server, for running and testing the syroNex app on this machine.
// The server's data, read from a plain JSON file (data.json beside the dll by default).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace LanlaviaServer
{
    public sealed class ServerData
    {
        /// <summary>
        /// Apps older than this (compared as System.Version) are told to upgrade.
        /// </summary>
        public string LowestSupportedVersion { get; set; } = "1.00";
        public List<UserData> Users { get; set; } = new List<UserData>();
        public List<FleetData> Fleets { get; set; } = new List<FleetData>();
        public List<UnitData> Units { get; set; } = new List<UnitData>();

        public static ServerData Load(string file)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, AllowTrailingCommas = true };
            return JsonSerializer.Deserialize<ServerData>(File.ReadAllText(file), options);
        }
    }

    public sealed class UserData
    {
        public string Username { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public bool PasswordExpired { get; set; }
        /// <summary>
        /// Ids of the fleets this user may see.
        /// </summary>
        public List<int> Fleets { get; set; } = new List<int>();
    }

    public sealed class FleetData
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public List<GroupData> Groups { get; set; } = new List<GroupData>();
    }

    public sealed class GroupData
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    public sealed class UnitData
    {
        public string SparatId { get; set; } = string.Empty;
        public bool Online { get; set; }
        public bool GpsFix { get; set; }
        public bool BitPasses { get; set; }
    }
}
