/*
 * Declares plain serialisable data for two kinds of store reward package: one whose parts give a
 * reward count and cap per rarity, and one whose parts name specific craftables with counts.
 */
using EvneDor;
using EvneDor.Store.Core;
using UnityEngine;

namespace EvneDor.Elrotra.StoreItems
{
    public class CraftablePossibility : EvneDorSerialisable
    {
        public int RewardCount;
        public string Rarity;
        public int MaxCap;
    }

    public class CraftableSpecific : EvneDorSerialisable
    {
        public string CraftableName;
        public int Count;
    }

    public class CraftableRewardPackage : StoreRewardPackage
    {
        public CraftablePossibility[] Parts;
    }

    public class CraftableSpecificRewardPackage : StoreRewardPackage
    {
        public CraftableSpecific[] Parts;
    }
}
