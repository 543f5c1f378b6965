/*
 * Rebuilds the reward list for a fighter. Old entries are destroyed first, then one display is
 * spawned for the fighter's reward paw if it has one.
 */
using Gameplay.Fighters.Settings;
using Utils;
using UnityEngine;
using UnityEngine.Serialization;

namespace UI {
    public class RewardItemList : MonoBehaviour {
        public RectTransform ListParent;
        public RewardItemDisplay ItemPrefab;

        public void Init(FighterSetting fighter) {
            // Clearing first makes a repeated Init replace the entries rather than append to them.
            ListParent.DestroyAllChildren();
            if (fighter.RewardPaw != null) {
                RewardItemDisplay display = Instantiate(ItemPrefab, ListParent);
                display.Init(fighter.RewardPaw);
            }
        }
    }
}
