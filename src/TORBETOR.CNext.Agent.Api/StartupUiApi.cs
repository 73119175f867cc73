/*
 * Configures the UI REST API on the Startup base. The constructor registers one handler per
 * exception type that turns the exception into an Error, then adds license middleware, a TimeSpan
 * JSON converter and API versioning. ExtendedConfiguration adds optional CORS plus correlation and
 * logging message handlers, and OnError logs each error with its exception. Codes reported by the
 * media location and transfer service clients are parsed into local error codes, falling back to
 * unhandled_exception.
 */
namespace TORBETOR.CNext.Agent.Api
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Infrastructure;
    using System.Linq;
    using System.Web.Http;
    using CNext.Agent.DataLayer;
    using IoTClient.CustomException;
    using Utility.Web.Model;
    using Utility.Web;
    using Logging;
    using Utility.Licensing;
    using Utility.Exceptions;
    using Utility.Validation;
    using MQTTnet.Exceptions;
    using Newtonsoft.Json;
    using CNext.Agent.Api.Properties;

    public class StartupUiApi : Startup
    {
        private static readonly ILogger Log = Utility.DependencyResolver.Resolve<ILoggerProvider>().GetLogger(typeof(StartupUiApi));
        private static readonly IParameters Parameters = Utility.DependencyResolver.Resolve<IParameters>();
        private static readonly ILicenseValidation LicenseValidation = Utility.DependencyResolver.Resolve<ILicenseValidation>();

        public StartupUiApi()
        {
            // Each validation message becomes an invalid_parameter detail under one
            // invalid_request error.
            AddExceptionHandler<DataValidationException>((exception) => new Error(ErrorCode.invalid_request, "Request Invalid",
                exception.ValidationResult.ErrorMessages.Select(em => new StatusDetail(Level.Error, ErrorCode.invalid_parameter, em.Message)).ToList()));

            //Handle FK Error
            AddExceptionHandler<DbUpdateException>((exception) => new Error(ErrorCode.unhandled_exception, exception.InnerException?.Message ?? exception.Message));

            //Handle connection error
            AddExceptionHandler<ConnectionException>((exception) => new Error(ErrorCode.unhandled_exception, exception.InnerException?.Message ?? exception.Message));

            AddExceptionHandler<TORBETOR.Common.MediaLocationService.Client.MediaLocationServiceException>(
                exception =>
                {
                    var errorCode = ConvertStringToErrorCode(exception.Code);

                    // A null InnerErrors list leaves statusDetails null rather than empty.
                    var statusDetails = exception.InnerErrors?.Select(MapErrorToStatusDetail).ToList();
                    // For service_unavailable, the service's own description is replaced by a
                    // generic message naming the service.
                    if (errorCode == AgentApiErrorCode.service_unavailable)
                    {
                        return new Error(errorCode,
                            string.Format(Resources.ExternServiceUnavailable, "Media Location Service"),
                            statusDetails);
                    }

                    return new Error(errorCode, exception.Description, statusDetails);
                });

            AddExceptionHandler<TORBETOR.Common.TransferService.Client.TransferServiceException>(
                exception =>
                {
                    var errorCode = ConvertStringToErrorCode(exception.Code);
                    // The transfer client's details are converted through AutoMapper, so a mapping
                    // for that type must be configured.
                    var statusDetails = AutoMapper.Mapper.Map<List<StatusDetail>>(exception.StatusDetails);

                    if (errorCode == AgentApiErrorCode.service_unavailable)
                    {
                        return new Error(errorCode, string.Format(Resources.ExternServiceUnavailable, "Transfer Service"), statusDetails);
                    }

                    return new Error(errorCode, exception.Description, statusDetails);
                });

            // Every MQTT communication failure is reported as unauthorized, with a hint about the
            // access and secret keys appended to its message.
            AddExceptionHandler<MqttCommunicationException>(
                exception => new Error(
                    ErrorCode.unauthorized,
                    $"{exception.Message} with your Access Key and Secret Key"));

            // The license middleware receives the license validator and parameters resolved at
            // type initialization.
            AddMiddleware<LicenseMiddleware>(LicenseValidation, Parameters);

            AddJsonConverter(new ToSecondsTimeSpanConverter(), false);
            AddApiVersionning();
        }

        private static StatusDetail MapErrorToStatusDetail(TORBETOR.Common.MediaLocationService.Client.Error clientError)
        {
            return new StatusDetail(
                Level.Error,
                ConvertStringToErrorCode(clientError.Code),
                clientError.Description);
        }

        /// <summary>
        /// Any string that fails to parse maps to unhandled_exception, so an unknown remote code
        /// still yields a valid Error.
        /// </summary>
        private static StatusCode ConvertStringToErrorCode(string errorCodeAsString)
        {
            if (!ErrorCode.TryParse(errorCodeAsString, true, out var errorCode))
            {
                return ErrorCode.unhandled_exception;
            }

            return errorCode;
        }

        /// <summary>
        /// Supplies the shared static Unity container to the base Startup.
        /// </summary>
        protected override Unity.IUnityContainer UnityContainer => Utility.DependencyResolver.UnityContainer;

        protected override void ExtendedConfiguration(HttpConfiguration configuration)
        {
            // Setup Cors
            if (!string.IsNullOrWhiteSpace(Parameters.CorsAllowedOrigins))
            {
                // The origins string is passed as configured, and any header and any method are
                // allowed for those origins.
                var corsAttribute = new System.Web.Http.Cors.EnableCorsAttribute(Parameters.CorsAllowedOrigins, "*", "*");
                configuration.EnableCors(corsAttribute);
            }

            // Handlers run in the order added, so correlation handling precedes logging.
            configuration.MessageHandlers.Add(new Common.CorrelationHandler());
            configuration.MessageHandlers.Add(new Common.LoggingHandler());
        }

        protected override void OnError(Error error, Exception exception)
        {
            // The error's description is logged alongside the exception.
            Log.Error(exception, error.Description);
        }
    }
}
