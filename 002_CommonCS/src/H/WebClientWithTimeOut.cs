/*
 * Extends WebClient so that each request it creates gets a timeout in milliseconds: 50000 by
 * default, or the constructor argument.
 */
using System;
using System.Net;

namespace H {
    public class WebClientWithTimeOut : WebClient {
        private readonly int _iTimeout = 50000;
        public WebClientWithTimeOut() {
        }

        public WebClientWithTimeOut(int iTimeout) {
            _iTimeout = iTimeout;
        }

        protected override WebRequest GetWebRequest(Uri uri) {
            var lWebRequest = base.GetWebRequest(uri);
            lWebRequest.Timeout = _iTimeout;
            return lWebRequest;
        }
    }
}
