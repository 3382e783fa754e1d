// Stand-in for LitJson's JsonMapper: reads JSON into the public fields of T, names matched exactly,
// handing on to System.Text.Json.
using System.Text.Json;

namespace LitJson
{
    public class JsonMapper
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T ToObject<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, options);
        }
    }
}
