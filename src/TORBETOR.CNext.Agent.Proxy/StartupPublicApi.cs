/*
 * Shared startup base that configures the public Web API pipeline. It sets up error translation,
 * license middleware, a TimeSpan JSON converter, API versioning and message handlers. Its static
 * logger, parameters and license validator are resolved from DependencyResolver when the type is
 * first used, so the container must already be populated by then.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using TORBETOR.CNext.Agent.Api.Common;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.Logging;
using TORBETOR.Utility;
using TORBETOR.Utility.Exceptions;
using TORBETOR.Utility.Licensing;
using TORBETOR.Utility.Validation;
using TORBETOR.Utility.Web;
using TORBETOR.Utility.Web.Model;
using Unity;
using Newtonsoft.Json;
using DependencyResolver = TORBETOR.Utility.DependencyResolver;

namespace TORBETOR.CNext.Agent.Proxy
{
    public abstract class StartupPublicApi : Startup
    {
        private static readonly ILogger Log = DependencyResolver.Resolve<ILoggerProvider>().GetLogger(typeof(StartupPublicApi));

        private static readonly IParameters Parameters = DependencyResolver.Resolve<IParameters>();

        private static readonly ILicenseValidation LicenseValidation = DependencyResolver.Resolve<ILicenseValidation>();

        protected StartupPublicApi()
        {
            // Each validation message becomes its own invalid_parameter detail under one
            // invalid_request error.
            AddExceptionHandler<DataValidationException>(exception => new Error(
                ErrorCode.invalid_request,
                "Request Invalid",
                exception.ValidationResult.ErrorMessages.Select(em => new StatusDetail(Level.Error, ErrorCode.invalid_parameter, em.Message))
                    .ToList()));

            // Database update failures report the message of the innermost exception, which
            // usually names the real cause, rather than the generic outer wrapper.
            AddExceptionHandler<DbUpdateException>(exception =>
            {
                var lastInnerException = GetLastInnerException(exception);
                if (lastInnerException == null)
                {
                    return new Error(ErrorCode.unhandled_exception, exception.Message ?? "");
                }

                return new Error(ErrorCode.unhandled_exception, lastInnerException.Message ?? "");
            });

            AddMiddleware<LicenseMiddleware>(LicenseValidation, Parameters);
            AddJsonConverter(new ToSecondsTimeSpanConverter());
            AddApiVersionning();
        }

        /// <summary>
        /// Follows the InnerException chain to its end. For A wrapping B wrapping C, it returns C;
        /// an exception with no inner exception is returned as-is.
        /// </summary>
        private static Exception GetLastInnerException(Exception exception)
        {
            if (exception.InnerException != null)
            {
                return GetLastInnerException(exception.InnerException);
            }

            return exception;
        }

        protected override void ExtendedConfiguration(HttpConfiguration configuration)
        {
            // Web API runs handlers in the order they were added, so the correlation handler
            // processes each request before the logging handler does.
            configuration.MessageHandlers.Add(new CorrelationHandler());
            configuration.MessageHandlers.Add(new LoggingHandler());
        }

        protected override IUnityContainer UnityContainer => DependencyResolver.UnityContainer;

        /// <summary>
        /// Every error the base class reports is logged together with its original exception.
        /// </summary>
        protected override void OnError(Error error, Exception exception)
        {
            Log.Error(exception, error.Description);
        }
    }
}
