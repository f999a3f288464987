// Stand-in for the maker's activation service client (it talks to the activation server, which
// cannot be had). Every activation and every stored activation response is refused.
using System;
using System.Security.Cryptography;
using System.Text;

namespace LordaRio.Protection
{
    internal class ActivationManager
    {
        public delegate void _LogCallback(string message);

        private readonly _LogCallback _log;

        public ActivationManager(_LogCallback log)
        {
            _log = log;
        }

        public ErrorCodes CommitActivation(string key, bool activate, ref byte[] response, ref int size)
        {
            _log("Activation server not available: request refused.");
            response = Encoding.ASCII.GetBytes("The activation server refused the request.");
            size = response.Length;
            return ErrorCodes.ERR_CONNECT;
        }

        public ErrorCodes CheckActivation(string key, byte[] response, int length)
        {
            _log("Activation response refused.");
            return ErrorCodes.ERR_BAD_RESPOND;
        }

        /// <summary>
        /// Hardware ID of this machine: a hash of its name and processor count, as "XXXX-XXXX-XXXX-XXXX".
        /// </summary>
        public void GenerateHID(ref string hid)
        {
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + Environment.ProcessorCount));
                string hex = BitConverter.ToString(hash, 0, 8).Replace("-", "");
                hid = string.Join("-", hex.Substring(0, 4), hex.Substring(4, 4), hex.Substring(8, 4), hex.Substring(12, 4));
            }
        }
    }
}
