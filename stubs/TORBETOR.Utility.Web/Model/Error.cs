// Stand-in for the TORBETOR.Utility.Web library (not to be had here): the error model that the
// web APIs answer with.
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace TORBETOR.Utility.Web.Model
{
    /// <summary>
    /// An error code, written in JSON by its name, with the HTTP status it is answered with.
    /// </summary>
    [JsonConverter(typeof(StatusCodeConverter))]
    public class StatusCode : PolymorphicEnum.PolymorphicEnum<int, StatusCode>
    {
        public HttpStatusCode HttpStatusCode { get; internal set; } = HttpStatusCode.InternalServerError;
    }

    /// <summary>
    /// The shared codes. Codes that other assemblies register themselves are answered with 500.
    /// </summary>
    public class ErrorCode
    {
        public static StatusCode unhandled_exception = Register(HttpStatusCode.InternalServerError);
        public static StatusCode action_not_allowed = Register(HttpStatusCode.Forbidden);
        public static StatusCode id_not_found = Register(HttpStatusCode.NotFound);
        public static StatusCode request_timeout = Register(HttpStatusCode.RequestTimeout);
        public static StatusCode invalid_request = Register(HttpStatusCode.BadRequest);
        public static StatusCode invalid_parameter = Register(HttpStatusCode.BadRequest);
        public static StatusCode missing_parameter = Register(HttpStatusCode.BadRequest);
        public static StatusCode incomplete_parameter = Register(HttpStatusCode.BadRequest);
        public static StatusCode linked_resource_not_found = Register(HttpStatusCode.NotFound);
        public static StatusCode service_unavailable = Register(HttpStatusCode.ServiceUnavailable);
        public static StatusCode unauthorized = Register(HttpStatusCode.Unauthorized);
        public static StatusCode method_not_allowed = Register(HttpStatusCode.MethodNotAllowed);
        public static StatusCode resource_gone = Register(HttpStatusCode.Gone);
        public static StatusCode internal_server_error = Register(HttpStatusCode.InternalServerError);

        /// <summary>
        /// Explicit, so that TryParse, which reads no field, still finds every shared code.
        /// </summary>
        static ErrorCode()
        {
        }

        private static StatusCode Register(HttpStatusCode httpStatusCode, [CallerMemberName] string name = null)
        {
            var code = StatusCode.Register(null, name);
            code.HttpStatusCode = httpStatusCode;
            return code;
        }

        public static bool TryParse(string name, bool ignoreCase, out StatusCode code)
        {
            return StatusCode.TryParse(name, ignoreCase, out code);
        }
    }

    public enum Level
    {
        Information,
        Warning,
        Error
    }

    public class StatusDetail
    {
        public StatusDetail()
        {
        }

        public StatusDetail(Level level, StatusCode code, string description)
        {
            Level = level;
            Code = code;
            Description = description;
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public Level Level { get; set; }

        public StatusCode Code { get; set; }

        public string Description { get; set; }
    }

    public class Error
    {
        public Error()
        {
        }

        public Error(StatusCode code, string description) : this(code, description, null)
        {
        }

        public Error(StatusCode code, string description, List<StatusDetail> statusDetails)
        {
            Code = code;
            Description = description;
            StatusDetails = statusDetails;
        }

        public StatusCode Code { get; set; }

        public string Description { get; set; }

        public List<StatusDetail> StatusDetails { get; set; }
    }

    /// <summary>
    /// Thrown by a controller to answer with this error and the HTTP status of its code.
    /// </summary>
    public class ControllerException : Exception
    {
        public ControllerException(Error error) : base(error.Description)
        {
            Error = error;
        }

        public Error Error { get; }
    }

    public class StatusCodeConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(StatusCode);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((StatusCode)value).Name);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            return ErrorCode.TryParse(reader.Value?.ToString(), true, out var code) ? code : ErrorCode.unhandled_exception;
        }
    }
}
