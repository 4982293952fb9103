/*
 * Carries one error string that maps to and from a JSON field named error.
 */
using Newtonsoft.Json;

public class ResultObject
{
    [JsonProperty("error")]
    public string Error { get; set; }
}
