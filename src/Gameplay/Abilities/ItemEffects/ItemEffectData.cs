/*
 * Runtime instance of an item effect, linking its setting with a count and a list of sources.
 */
using System.Collections.Generic;

namespace Gameplay.Abilities.ItemEffects
{
    public class ItemEffectData
    {
        internal ItemEffectSetting Setting;
        public int Count;
        public List<object> Sources;

        public void Init(ItemEffectSetting setting)
        {
            Setting = setting;
        }
    }
}
