/*
 * Provides two Json.NET converters for fields the JSON carries as strings. One turns numeric
 * strings into int or int? and writes ints back as strings. The other gives string fields a "-1"
 * placeholder when they are null or empty.
 */
using Newtonsoft.Json;
using System;

namespace GalviRio
{
    public class ParseStringToIntConverter : JsonConverter
    {
        public override bool CanConvert(Type t) => t == typeof(int) || t == typeof(int?);

        /// <summary>
        /// Reads the token as a string and parses it, so "42" becomes 42. A JSON null, text that
        /// does not parse such as "abc", or a token that cannot be read as a string all leave
        /// existingValue unchanged.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            try
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return existingValue;
                }
                var value = serializer.Deserialize<string>(reader);
                if (int.TryParse(value, out int answer))
                {
                    return answer;
                }
            }
            catch (Exception)
            {
            }
            return existingValue;
        }

        /// <summary>
        /// Writes the int in quoted form, so 7 is written as "7", keeping the wire format the
        /// reader expects.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }
            int value = (int)untypedValue;
            serializer.Serialize(writer, value.ToString());
        }
    }

    public class ParseGroupInfoConverter : JsonConverter
    {
        public override bool CanConvert(Type t) => t == typeof(string);

        /// <summary>
        /// A JSON null or an empty string both come back as "-1", any other text comes back
        /// unchanged, and an exception while reading returns existingValue.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            try
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return "-1";
                }
                var value = serializer.Deserialize<string>(reader);
                if (string.IsNullOrEmpty(value))
                {
                    return "-1";
                }
                return value;
            }
            catch (Exception)
            {
            }
            return existingValue;
        }

        /// <summary>
        /// Null is written as JSON null, and any other value is cast to string and written as-is.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }
            string value = (string)untypedValue;
            serializer.Serialize(writer, value.ToString());
        }
    }
}
