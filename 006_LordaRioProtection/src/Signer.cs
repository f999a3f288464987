using System;
using System.Security.Cryptography;
using System.Text;

namespace LordaRio.Protection
{
    /// <summary>
    /// Signature of the signed part of a product XML. XmlManager loads protection.dll and calls GetSign
    /// by reflection, then compares the result with the file's Signature element.
    /// </summary>
    public static class Signer
    {
        private static readonly byte[] _signKey = Encoding.ASCII.GetBytes("LordaRio.Protection.Signer/1");

        public static string GetSign(string toSign)
        {
            using (var hmac = new HMACSHA256(_signKey))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(toSign)));
            }
        }
    }
}
