/*
 * HTTPS transport built on the curl wrapper. Connect performs one GET to the service's about URL
 * as a reachability check and keeps no open connection. Each PublishMessage builds the payload
 * with CheckMessage and posts it on a worker thread with a client certificate, blocking until the
 * post finishes. Both requests go through the system proxy when it names a different host. Both
 * replace any failure with an Exception carrying a fixed message from SAPIoTErrorDefine.
 */
using System;
using System.Net;
using ORiN2.CAO.Provider.Utility;
using SeasideResearch.LibCurlNet;
using static CaoProvSAPIoTPlatform.SAPIoTDefine;

namespace CaoProvSAPIoTPlatform
{
    internal class SAPIoTHttpCtrl : SAPIoTCtrlBase
    {
        public SAPIoTHttpCtrl(SAPIoTController sapCtrl, SAPIoTDefine.ConnectParam param) : base(sapCtrl, param)
        {
        }

        #region  connect
        public override void Connect()
        {
            Slist slist = null;
            int statusCode = 0;
            try
            {
                Curl.GlobalInit((int)CURLinitFlag.CURL_GLOBAL_ALL);
                using (Easy httpEasy = new Easy())
                {
                    // Split on '.' always yields at least one element, so splitted[0] exists even
                    // for a host without dots.
                    var splitted = _connectParam.Hostname.Split(new char[] { SAPIoTDefine.OPTION_SPLIT });
                    string theURL = string.Format(SAPIoTDefine.HTTP_CONNECT_URL, _connectParam.Hostname, splitted[0]);
                    httpEasy.SetOpt(CURLoption.CURLOPT_URL, theURL);
                    // The timeout is passed as the raw option string.
                    httpEasy.SetOpt(CURLoption.CURLOPT_TIMEOUT, _connectParam.RequestTimeOut);

                    // set header
                    slist = new Slist();
                    slist.Append(HTTP_GET_REQUEST);
                    slist.Append(HTTP_GET_CONTENT_TYPE);
                    httpEasy.SetOpt(CURLoption.CURLOPT_HTTPHEADER, slist);

                    // set param
                    httpEasy.SetOpt(CURLoption.CURLOPT_HTTPGET, 1L);
                    // Peer certificate verification is on, and no client certificate is sent for
                    // this check.
                    httpEasy.SetOpt(CURLoption.CURLOPT_SSL_VERIFYPEER, true);

                    // set proxy
                    Uri requestUri = new Uri(theURL);
                    // GetProxy returns the request URI itself when no proxy applies, so equal
                    // hosts mean a direct connection.
                    Uri systemProxy = WebRequest.GetSystemWebProxy().GetProxy(requestUri);
                    if (requestUri.Host != systemProxy.Host)
                    {
                        httpEasy.SetOpt(CURLoption.CURLOPT_PROXY, systemProxy.Host);
                        httpEasy.SetOpt(CURLoption.CURLOPT_PROXYPORT, systemProxy.Port);
                        // Tunnels the TLS traffic through the HTTP proxy.
                        httpEasy.SetOpt(CURLoption.CURLOPT_HTTPPROXYTUNNEL, true);
                        httpEasy.SetOpt(CURLoption.CURLOPT_PROXYTYPE, CURLproxyType.CURLPROXY_HTTP);
                    }

                    CURLcode result = httpEasy.Perform();
                    httpEasy.GetInfo(CURLINFO.CURLINFO_RESPONSE_CODE, ref statusCode);
                    // Success needs both a clean transfer and status 401; for example, a 200 reply
                    // fails the check.
                    if (result != CURLcode.CURLE_OK || statusCode != SAPIoTDefine.HTTP_COMMUNICATION_CHECK)
                    {
                        throw new Exception();
                    }
                }
            }
            catch (Exception)
            {
                // The underlying exception is discarded, and callers see only the fixed connect
                // message.
                throw new Exception(SAPIoTErrorDefine.E_EXCEPTION_FAILED_CONNECT_HTTP);
            }
            finally
            {
                // Global init and cleanup are paired per request; slist is still null when the
                // failure comes before it is assigned.
                Curl.GlobalCleanup();
                slist?.FreeAll();
            }
        }
        #endregion

        #region  put propety
        /// <summary>
        /// Wait wraps task failures in AggregateException, and the loop rethrows the first inner
        /// one, which is the fixed post message from SendMessageAsync. Other errors, such as a
        /// non-string value rejected by CheckMessage, become the same message.
        /// </summary>
        public override void PublishMessage(object objValue)
        {
            try
            {
                string strMsg = CheckMessage(objValue);

                SendMessageAsync(strMsg).Wait();
            }
            catch (AggregateException expAggregate)
            {
                foreach (var exp in expAggregate.InnerExceptions)
                {
                    throw exp;
                }
            }
            catch (Exception)
            {
                throw new Exception(SAPIoTErrorDefine.E_EXCEPTION_FAILED_POST_HTTP);
            }
        }

        private async System.Threading.Tasks.Task SendMessageAsync(String strMsg)
        {
            // The blocking curl call runs on a thread-pool thread, while the caller still blocks
            // on it through Wait.
            await System.Threading.Tasks.Task.Run(() =>
            {
                Slist slist = null;
                int statusCode = 0;
                try
                {
                    Curl.GlobalInit((int)CURLinitFlag.CURL_GLOBAL_ALL);
                    using (Easy httpEasy = new Easy())
                    {
                        string theURL = string.Format(SAPIoTDefine.HTTP_SEND_URL, _connectParam.Hostname, _connectParam.AlternateId);
                        httpEasy.SetOpt(CURLoption.CURLOPT_URL, theURL);
                        httpEasy.SetOpt(CURLoption.CURLOPT_TIMEOUT, _connectParam.RequestTimeOut);
                        httpEasy.SetOpt(CURLoption.CURLOPT_SSL_VERIFYPEER, true);

                        // set header
                        slist = new Slist();
                        slist.Append(HTTP_POST_REQUEST);
                        slist.Append(HTTP_POST_CONTENT_TYPE);
                        httpEasy.SetOpt(CURLoption.CURLOPT_HTTPHEADER, slist);

                        // set param
                        httpEasy.SetOpt(CURLoption.CURLOPT_POST, true);
                        httpEasy.SetOpt(CURLoption.CURLOPT_POSTFIELDS, strMsg);
                        // The size is the byte count of the UTF-8 text that is posted.
                        httpEasy.SetOpt(CURLoption.CURLOPT_POSTFIELDSIZE, System.Text.Encoding.UTF8.GetByteCount(strMsg));
                        // The client certificate file is read as PEM, with SecretKey as its
                        // password.
                        httpEasy.SetOpt(CURLoption.CURLOPT_SSLCERT, _connectParam.CertPath);
                        httpEasy.SetOpt(CURLoption.CURLOPT_SSLCERTTYPE, SAPIoTDefine.HTTP_SSL_TYPE);
                        httpEasy.SetOpt(CURLoption.CURLOPT_SSLCERTPASSWD, _connectParam.SecretKey);

                        // set proxy
                        Uri requestUri = new Uri(theURL);
                        Uri systemProxy = WebRequest.GetSystemWebProxy().GetProxy(requestUri);
                        if (requestUri.Host != systemProxy.Host)
                        {
                            httpEasy.SetOpt(CURLoption.CURLOPT_PROXY, systemProxy.Host);
                            httpEasy.SetOpt(CURLoption.CURLOPT_PROXYPORT, systemProxy.Port);
                            httpEasy.SetOpt(CURLoption.CURLOPT_HTTPPROXYTUNNEL, true);
                            httpEasy.SetOpt(CURLoption.CURLOPT_PROXYTYPE, CURLproxyType.CURLPROXY_HTTP);
                        }

                        CURLcode result = httpEasy.Perform();
                        httpEasy.GetInfo(CURLINFO.CURLINFO_RESPONSE_CODE, ref statusCode);
                        // Only 202 counts as sent; any other status or curl error becomes the
                        // fixed post message.
                        if (result != CURLcode.CURLE_OK || statusCode != SAPIoTDefine.HTTP_SEND_SUCCESS)
                        {
                            throw new Exception();
                        }
                    }
                }
                catch
                {
                    throw new Exception(SAPIoTErrorDefine.E_EXCEPTION_FAILED_POST_HTTP);
                }
                finally
                {
                    Curl.GlobalCleanup();
                    slist?.FreeAll();
                }
            });
        }

        #endregion

    }
}
