/*
 * Holds what a bundle purchase grants: two currency amounts, a chest count, and lists of module,
 * ship and modification ids. The lists start empty, so readers need no null check unless a setter
 * replaces them.
 */
using System.Collections.Generic;

namespace Purchases
{
    public class BundlePurchaseReward
    {
        public int Soft { get; set; }
        public int Hard { get; set; }
        public int ChestsAmount { get; set; }
        public List<string> Modules { get; set; } = new List<string>();
        public List<string> Ships { get; set; } = new List<string>();
        public List<string> Modifications { get; set; } = new List<string>();
        public bool ContainsAnyCurrency()
        {
            // Zero or negative amounts count as no currency, and so does a reward that has only
            // items or chests.
            return Soft > 0 || Hard > 0;
        }
    }
}
