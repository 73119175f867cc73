/*
 * Contract that builds a URL string from a host name URL and an application name.
 */
using System;

namespace TORBETOR.CNext.Agent.BusMessage.Receiver.Action
{
    public interface IUrlBuilder
    {
        String BuildUrl(String hostNameUrl, String applicationName);
    }
}
