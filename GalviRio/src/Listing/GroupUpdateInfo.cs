/*
 * Holds one group-change message deserialized by Json.NET. Each property binds to the snake_case
 * key in its JsonProperty attribute, and Operation selects the ADD, RENAME or DELETE handling.
 */
using Newtonsoft.Json;

namespace GalviRio.Listing
{
    public class GroupUpdateInfo
    {
        [JsonProperty("op")]
        public string Operation { get; set; }

        [JsonProperty("team_user")]
        public string TeamUser { get; set; }

        [JsonProperty("team_id")]
        public string TeamId { get; set; }

        [JsonProperty("type")]
        public string OperationType { get; set; }

        [JsonProperty("team_computer")]
        public string TeamComputer { get; set; }

        [JsonProperty("team_name")]
        public string TeamName { get; set; }

        [JsonProperty("team_oldname")]
        public string OldTeamName { get; set; }
    }
}
