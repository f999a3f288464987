// Stand-in for the maker's licence key decoder (native code that cannot be had). It decodes no key:
// every key is refused as invalid, so the licence check stays in force.
namespace LordaRio.Protection
{
    internal class FullProductInfo
    {
        public int nGenID;
        public int nLicenseID;
        public int nProductCount;
        public int nIsValidCheckSumm;

        public FullProductInfo(int productCount)
        {
            nProductCount = productCount;
        }
    }

    internal class xSerialChecker
    {
        private const int InvalidKey = 1;

        /// <summary>
        /// Refuses the key: returns INVALID_KEY and grants no product any days.
        /// </summary>
        public int GetSerialInfo(char[] key, int productCode, long ticks, ref int licenseType,
            ref int[] productDays, ref FullProductInfo info, ref char[] message)
        {
            licenseType = -1;
            message = "The key decoder is not available.".ToCharArray();
            return InvalidKey;
        }
    }
}
