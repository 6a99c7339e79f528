/*
 * Writes double values into JSON as raw numeric text with at most six decimal places; reading is
 * turned off, so this converter only serializes.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace RbService
{
    public class CustomDoubleConverter : JsonConverter<double>
    {
        /// <summary>
        /// Json.NET does not call ReadJson on a converter whose CanRead is false, so the throw
        /// below is not reached during deserialization.
        /// </summary>
        public override bool CanRead => false;

        public override double ReadJson(JsonReader reader, Type objectType, double existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The invariant culture keeps the decimal point a period, and the format drops trailing
        /// zeros: 2.0 becomes 2 and 0.1234567 becomes 0.123457.
        /// </summary>
        public override void WriteJson(JsonWriter writer, double value, JsonSerializer serializer)
        {
            // Write the double value with up to six decimal places
            writer.WriteRawValue(value.ToString("0.######", CultureInfo.InvariantCulture));
        }
    }
}
