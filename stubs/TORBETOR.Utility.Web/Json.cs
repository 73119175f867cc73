// Stand-in for the TORBETOR.Utility.Web library (not to be had here): the JSON settings of the web
// APIs and the TimeSpan-as-seconds converter.
using System;
using System.Net.Http.Formatting;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TORBETOR.Utility.Web
{
    public static class JsonMediaTypeFormatterFactory
    {
        /// <summary>
        /// A new JSON formatter with the settings shared by every API and by the errors written
        /// outside Web API: camel-case member names.
        /// </summary>
        public static JsonMediaTypeFormatter Get()
        {
            var formatter = new JsonMediaTypeFormatter();
            formatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            return formatter;
        }
    }

    /// <summary>
    /// Writes a TimeSpan as its whole number of seconds, and reads a number of seconds.
    /// </summary>
    public class ToSecondsTimeSpanConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TimeSpan) || objectType == typeof(TimeSpan?);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((long)((TimeSpan)value).TotalSeconds);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return objectType == typeof(TimeSpan?) ? (object)null : throw new JsonSerializationException("A TimeSpan cannot be null.");
            }

            return TimeSpan.FromSeconds(Convert.ToDouble(reader.Value));
        }
    }

    /// <summary>
    /// Uses a converter to write only: values are read as if it were absent.
    /// </summary>
    internal class WriteOnlyConverter : JsonConverter
    {
        private readonly JsonConverter _converter;

        public WriteOnlyConverter(JsonConverter converter)
        {
            _converter = converter;
        }

        public override bool CanRead => false;

        public override bool CanConvert(Type objectType) => _converter.CanConvert(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            _converter.WriteJson(writer, value, serializer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
