/*
 * Gives the shape of one analytics record as Newtonsoft.Json serializes it. Every field except
 * type_id carries NullValueHandling.Ignore, so unset fields are left out of the JSON, while a null
 * type_id is still written out as null.
 */
using Newtonsoft.Json;

public class AnalyticsJsonClass
{
    public string type_id { get; set; }
    [JsonProperty("is_success", NullValueHandling = NullValueHandling.Ignore)]
    public string is_success { get; set; }
    [JsonProperty("conn_type", NullValueHandling = NullValueHandling.Ignore)]
    public string conn_type { get; set; }
    [JsonProperty("count", NullValueHandling = NullValueHandling.Ignore)]
    public string count { get; set; }
    [JsonProperty("desc", NullValueHandling = NullValueHandling.Ignore)]
    public string desc { get; set; }
    [JsonProperty("pt", NullValueHandling = NullValueHandling.Ignore)]
    public string pt { get; set; }
    [JsonProperty("br_s", NullValueHandling = NullValueHandling.Ignore)]
    public string br_s { get; set; }
    [JsonProperty("pr_s", NullValueHandling = NullValueHandling.Ignore)]
    public string pr_s { get; set; }
    [JsonProperty("v_type", NullValueHandling = NullValueHandling.Ignore)]
    public string v_type { get; set; }
    [JsonProperty("h_type", NullValueHandling = NullValueHandling.Ignore)]
    public string h_type { get; set; }
    [JsonProperty("v_ver", NullValueHandling = NullValueHandling.Ignore)]
    public string v_ver { get; set; }
    [JsonProperty("h_ver", NullValueHandling = NullValueHandling.Ignore)]
    public string h_ver { get; set; }
    /// <summary>
    /// Nullable so that a missing or unparsable round-trip time is omitted; when set, it serializes
    /// as a JSON number, unlike the string fields.
    /// </summary>
    [JsonProperty("rtt", NullValueHandling = NullValueHandling.Ignore)]
    public int? rtt { get; set; }
}
