/*
 * Extends WebClient so each request it builds carries a per-instance timeout, 60 * 1000 ms (one
 * minute) by default.
 */
using System;
using System.Net;

namespace Lanmeno.Beltaro.Common.SDK.Helpers
{
    internal class CustomWebClient : WebClient
    {
        private int timeoutMilliseconds;

        public CustomWebClient(int timeoutMilliseconds = 60 * 1000)
        {
            this.timeoutMilliseconds = timeoutMilliseconds;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            request.Timeout = timeoutMilliseconds;
            return request;
        }
    }
}
