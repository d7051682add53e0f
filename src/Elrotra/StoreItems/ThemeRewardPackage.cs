/*
 * Store reward package that carries one extra public Theme string.
 */
using UnityEngine;
using EvneDor.Store.Core;

namespace EvneDor.Elrotra.StoreItems
{
    public class ThemeRewardPackage : StoreRewardPackage
    {
        public string Theme;
    }
}
