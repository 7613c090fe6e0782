/*
 * Maps a JSON object whose keys are three full URLs onto three string properties, so
 * Newtonsoft.Json fills each property from the value stored under its URL key.
 */
using Newtonsoft.Json;

namespace GalviRio
{
    public class BackupDcflagsAvailable
    {

        [JsonProperty("https://evsoregon.brivedor.com/evs/test.jpg")]
        public string httpsevsoregonidrivecomevstestjpg { get; set; }

        [JsonProperty("https://evsvirginia.brivedor.com/evs/test.jpg")]
        public string httpsevsvirginiaidrivecomevstestjpg { get; set; }

        [JsonProperty("https://evsireland.brivedor.com/evs/test.jpg")]
        public string httpsevsirelandidrivecomevstestjpg { get; set; }
    }
}
