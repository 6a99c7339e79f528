/*
 * OS2L packet shapes that Newtonsoft.Json writes with the keys evt, trigger and value. The double
 * form writes its value through CustomDoubleConverter.
 */
namespace RbService;

using Newtonsoft.Json;

public struct OS2LPacket<T> : IOS2LPacket
{
    [JsonProperty("evt")] public string Event;
    [JsonProperty("trigger")] public string Trigger;
    [JsonProperty("value")] public T Value;
}

public struct DoubleOS2L : IOS2LPacket
{
    [JsonProperty("evt")] public string Event;
    [JsonProperty("trigger")] public string Trigger;

    [JsonProperty("value")]
    [JsonConverter(typeof(CustomDoubleConverter))]
    public double Value;
}
