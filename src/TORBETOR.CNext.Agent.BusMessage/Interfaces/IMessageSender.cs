/*
 * Base sender contract: an Id, a settable timeout, and the error and success signals that
 * receivers use to complete a request.
 */
using System;
using TORBETOR.Utility.Web.Model;

namespace TORBETOR.CNext.Agent.BusMessage.Interfaces
{
    public interface IMessageSender
    {
        Guid Id { get; }
        TimeSpan Timeout { get; set; }
        void NotifyError(StatusCode errorCode, string errorMessage);
        void NotifySuccess();
    }
}
