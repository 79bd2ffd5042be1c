// Stand-in for the SeasideResearch.LibCurlNet wrapper: the members the provider calls, handing on to
// Debian's libcurl (libcurl.so.4) through P/Invoke, with libcurl's own option and info numbers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace SeasideResearch.LibCurlNet
{
    /// <summary>
    /// This enum and the three after it name only the values the provider uses, whereas LibCurl.NET
    /// names all of libcurl's, so any other result from libcurl comes back as an unnamed CURLcode
    /// number.
    /// </summary>
    public enum CURLcode
    {
        CURLE_OK = 0,
    }

    public enum CURLinitFlag
    {
        CURL_GLOBAL_ALL = 3,
    }

    public enum CURLproxyType
    {
        CURLPROXY_HTTP = 0,
    }

    public enum CURLINFO
    {
        CURLINFO_RESPONSE_CODE = 0x200002,
    }

    /// <summary>
    /// Numbers below 10000 take a long, from 10000 on a pointer, as in libcurl.
    /// </summary>
    public enum CURLoption
    {
        CURLOPT_TIMEOUT = 13,
        CURLOPT_POST = 47,
        CURLOPT_PROXYPORT = 59,
        CURLOPT_POSTFIELDSIZE = 60,
        CURLOPT_HTTPPROXYTUNNEL = 61,
        CURLOPT_SSL_VERIFYPEER = 64,
        CURLOPT_HTTPGET = 80,
        CURLOPT_PROXYTYPE = 101,
        CURLOPT_URL = 10002,
        CURLOPT_PROXY = 10004,
        CURLOPT_POSTFIELDS = 10015,
        CURLOPT_HTTPHEADER = 10023,
        CURLOPT_SSLCERT = 10025,
        CURLOPT_SSLCERTPASSWD = 10026,
        CURLOPT_SSLCERTTYPE = 10086,
    }

    internal static class NativeMethods
    {
        private const string LibCurl = "libcurl.so.4";

        internal delegate UIntPtr WriteFunction(IntPtr data, UIntPtr size, UIntPtr count, IntPtr userData);

        [DllImport(LibCurl)] internal static extern int curl_global_init(long flags);
        [DllImport(LibCurl)] internal static extern void curl_global_cleanup();
        [DllImport(LibCurl)] internal static extern IntPtr curl_easy_init();
        [DllImport(LibCurl)] internal static extern void curl_easy_cleanup(IntPtr handle);
        [DllImport(LibCurl)] internal static extern int curl_easy_setopt(IntPtr handle, int option, long value);
        [DllImport(LibCurl)] internal static extern int curl_easy_setopt(IntPtr handle, int option, IntPtr value);
        [DllImport(LibCurl)] internal static extern int curl_easy_setopt(IntPtr handle, int option, WriteFunction value);
        [DllImport(LibCurl)] internal static extern int curl_easy_perform(IntPtr handle);
        [DllImport(LibCurl)] internal static extern int curl_easy_getinfo(IntPtr handle, int info, out long value);
        [DllImport(LibCurl)] internal static extern IntPtr curl_slist_append(IntPtr list, byte[] text);
        [DllImport(LibCurl)] internal static extern void curl_slist_free_all(IntPtr list);

        internal static byte[] Utf8(string text)
        {
            return Encoding.UTF8.GetBytes(text + "\0");
        }
    }

    public static class Curl
    {
        public static CURLcode GlobalInit(int flags)
        {
            return (CURLcode)NativeMethods.curl_global_init(flags);
        }

        public static void GlobalCleanup()
        {
            NativeMethods.curl_global_cleanup();
        }
    }

    public class Slist
    {
        internal IntPtr Handle { get; private set; }

        public void Append(string text)
        {
            Handle = NativeMethods.curl_slist_append(Handle, NativeMethods.Utf8(text));
        }

        public void FreeAll()
        {
            NativeMethods.curl_slist_free_all(Handle);
            Handle = IntPtr.Zero;
        }
    }

    /// <summary>
    /// One libcurl easy handle. The response body is read and dropped rather than written to stdout;
    /// strings handed to libcurl stay alive until the handle is disposed.
    /// </summary>
    public class Easy : IDisposable
    {
        private const int CURLOPT_WRITEFUNCTION = 20011;
        private static readonly NativeMethods.WriteFunction DropBody =
            (data, size, count, userData) => (UIntPtr)((ulong)size * (ulong)count);

        private readonly List<IntPtr> _strings = new List<IntPtr>();
        private IntPtr _handle;

        public Easy()
        {
            _handle = NativeMethods.curl_easy_init();
            if (_handle == IntPtr.Zero)
                throw new InvalidOperationException("curl_easy_init failed");
            NativeMethods.curl_easy_setopt(_handle, CURLOPT_WRITEFUNCTION, DropBody);
        }

        /// <summary>
        /// A long option takes the value as a number (a bool, an enum or numeric text too); a
        /// pointer option takes an Slist or the value's text.
        /// </summary>
        public CURLcode SetOpt(CURLoption option, object parameter)
        {
            int number = (int)option;
            if (number < 10000)
                return (CURLcode)NativeMethods.curl_easy_setopt(_handle, number,
                    Convert.ToInt64(parameter, CultureInfo.InvariantCulture));

            Slist list = parameter as Slist;
            IntPtr pointer = list != null ? list.Handle : Keep(Convert.ToString(parameter, CultureInfo.InvariantCulture));
            return (CURLcode)NativeMethods.curl_easy_setopt(_handle, number, pointer);
        }

        public CURLcode Perform()
        {
            return (CURLcode)NativeMethods.curl_easy_perform(_handle);
        }

        public CURLcode GetInfo(CURLINFO info, ref int value)
        {
            long result;
            CURLcode code = (CURLcode)NativeMethods.curl_easy_getinfo(_handle, (int)info, out result);
            value = (int)result;
            return code;
        }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
            {
                NativeMethods.curl_easy_cleanup(_handle);
                _handle = IntPtr.Zero;
            }
            _strings.ForEach(Marshal.FreeHGlobal);
            _strings.Clear();
        }

        private IntPtr Keep(string text)
        {
            byte[] bytes = NativeMethods.Utf8(text);
            IntPtr pointer = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, pointer, bytes.Length);
            _strings.Add(pointer);
            return pointer;
        }
    }
}
