/*
 * Gives every sender a unique Id, topic prefixes built from the configured TopicPrefix, a
 * 20-second default Timeout and an AutoResetEvent. The event turns an asynchronous reply into a
 * blocking call: the sending method waits on it, while NotifyError, NotifySuccess or a subclass
 * reply handler sets it.
 */
using System;
using System.Threading;
using TORBETOR.CNext.Agent.BusMessage.Interfaces;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.Utility.Web.Model;

namespace TORBETOR.CNext.Agent.BusMessage.Sender
{
    public class MessageSenderBase : IMessageSender
    {
        /// <summary>
        /// Starts unsignalled; each Set releases one wait and then resets itself.
        /// </summary>
        protected readonly AutoResetEvent WaitHandle = new AutoResetEvent(false);

        protected Error Error;

        public MessageSenderBase(IParameters parameters)
        {
            Timeout = TimeSpan.FromSeconds(20);
            // For example, a prefix "x/" gives "x/torbetor/" and "x/torbetor/devices/".
            TopicBase = $"{parameters.TopicPrefix}torbetor/";
            TopicBaseDevice = TopicBase + "devices/";
        }

        public string TopicBase { get; }

        public string TopicBaseDevice { get; }

        public TimeSpan Timeout { get; set; }

        public Guid Id { get; } = Guid.NewGuid();

        /// <summary>
        /// Error is stored before Set, so the released thread sees it.
        /// </summary>
        public void NotifyError(StatusCode errorCode, string errorMessage)
        {
            Error = new Error(errorCode, errorMessage);
            WaitHandle.Set();
        }

        public void NotifySuccess()
        {
            WaitHandle.Set();
        }
    }
}
