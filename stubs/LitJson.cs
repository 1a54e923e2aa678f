// Stand-in for LitJson, which the package registry does not serve: JsonMapper.ToObject hands the
// parsing on to Newtonsoft.Json, filling the public fields of the type asked for.
using Newtonsoft.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
