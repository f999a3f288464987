/*
 * Holds two public counters, checked_nodes and checked_itemes, starting at zero.
 */
using belrara;
using WELVATOR;

namespace WELVATOR.ServiceClasses
{
    public class CheckedElementsCnt
    {
        public int   checked_nodes = 0;
        public int   checked_itemes = 0;
    };
}
