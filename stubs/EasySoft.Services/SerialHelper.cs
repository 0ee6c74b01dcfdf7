// Stand-in for the maker's EasySoft.Services serial helper, which can't be had: only the member LibRro calls.
using System;

namespace EasySoft.Services.Utils
{
    public static class SerialHelper
    {
        /// <summary>
        /// The serial ports of the USB device with these ids. No USB device exists here, so the
        /// ports are read from the environment variable VID_&lt;vid&gt;_PID_&lt;pid&gt;, separated
        /// by ';'. Unset: no ports.
        /// </summary>
        public static string[] ComPortNames(string vid, string pid)
        {
            string ports = Environment.GetEnvironmentVariable("VID_" + vid + "_PID_" + pid) ?? "";
            return ports.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
