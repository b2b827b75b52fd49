// Stand-in for the SimpleJson source package, which is not served here: the two calls
// that BB2StatsGrabber makes, handed on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace SimpleJson
{
    public static class SimpleJson
    {
        public static T DeserializeObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
