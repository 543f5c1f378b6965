/*
 * Popup tab that lists the current game's player stats as label/value rows, and lets player 0
 * scroll them with the UI vertical axis. Init reads Game.Instance.Data, so it needs a running
 * game. HasFinished always returns true, so this tab never keeps the popup open by itself.
 */
using Gameplay;
using JetBrains.Annotations;
using Platforms;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.TabbedPopup
{
    [UsedImplicitly]
    public class StatsTab : TabbedPopupWindowContent
    {
        public StatItem ItemPrefab;
        public Scrollbar Scrollbar;
        public Transform ItemsParent;

        private System.Collections.Generic.List<StatItem> _statItems;

        /// <summary>
        /// Destroys existing rows first, so calling Init again rebuilds the list instead of adding
        /// duplicates.
        /// </summary>
        public void Init()
        {
            _statItems = new System.Collections.Generic.List<StatItem>();

            ItemsParent.DestroyAllChildren();

            // Multipliers are shown as their change from 1 in percent, so 1.25 becomes 25%.
            // Fractions such as critical damage or retained block are scaled by 100, so 1.5
            // becomes 150%. Chance, price reduction and counts are printed as stored. F0 rounds
            // everything to whole numbers.
            AddStat(LocaHelper.GetTranslation("Game/PlayerStats/Damage"), ((Game.Instance.Data.DamageMultiplier - 1d) * 100d).ToString("F0") + "%");
            AddStat(LocaHelper.GetTranslation("Game/PlayerStats/CriticalHitChance"), Game.Instance.Data.CriticalChance.ToString("F0") + "%");
            AddStat(LocaHelper.GetTranslation("Game/PlayerStats/CriticalDamage"), (Game.Instance.Data.CriticalDamageMultiplier * 100d).ToString("F0") + "%");
            AddStat(LocaHelper.GetTranslation("Game/PlayerStats/RetainedBlock"), (Game.Instance.Data.Fighter.RetainedBlock * 100d).ToString("F0") + "%");
            AddStat(LocaHelper.GetTranslation("Game/PlayerStats/RetainedDodge"), Game.Instance.Data.Fighter.RetainedDodge.ToString("F0"));
            AddStat(LocaHelper.GetTranslation("Game/PlayerStats/MagnetStrength"), (Game.Instance.Data.MagnetismMultiplier * 100f).ToString("F0") + "%");
            AddStat(LocaHelper.GetTranslation("Game/PlayerStats/FluffCount"), Game.Instance.Data.FluffSpawnCount.ToString("F0"));
            AddStat(LocaHelper.GetTranslation("Game/PlayerStats/ItemsPerTurn"), Game.Instance.Data.MaxItemsPerRound.ToString("F0"));
            AddStat(LocaHelper.GetTranslation("Game/PlayerStats/PriceReduction"), Game.Instance.Data.PriceReduction.ToString("F0") + "%");
            AddStat(LocaHelper.GetTranslation("Game/PlayerStats/CurrencyIncrease"), ((Game.Instance.Data.CurrencyMultiplier - 1d) * 100d).ToString("F0") + "%");
            AddStat(LocaHelper.GetTranslation("Game/PlayerStats/PetDamage"), ((Game.Instance.Data.PetDamageMultiplier - 1d) * 100d).ToString("F0") + "%");
            AddStat(LocaHelper.GetTranslation("Game/PlayerStats/PerkChoiceCount"), Game.Instance.Data.MaxPerkChoiceCount.ToString("F0"));
            AddStat(LocaHelper.GetTranslation("Game/PlayerStats/RewardClawCount"), Game.Instance.Data.RewardClawCount.ToString("F0"));
        }

        /// <summary>
        /// Creates the prefab under ItemsParent and records it in _statItems, so Init must run
        /// first to create that list.
        /// </summary>
        private StatItem AddStat(string label, string value)
        {
            StatItem statItem = Instantiate(ItemPrefab, ItemsParent);
            statItem.Init(label, value);

            _statItems.Add(statItem);

            return statItem;
        }

        public void Update()
        {
            // The first player's vertical axis scrolls the list, so a gamepad can reach rows that
            // do not fit.
            float axis = ReInput.players.GetPlayer(0).GetAxis(RewiredConsts.Action.UIVertical);
            // The step scales with unscaled frame time, the scroll speed setting and
            // Scrollbar.size, doubled, then clamped to 0..1. Example: axis 1, 0.02 s, speed 5,
            // size 0.25 gives +0.05 per frame. Unscaled time keeps it moving while the game is
            // paused.
            Scrollbar.value = Mathf.Clamp01(Scrollbar.value + axis * Time.unscaledDeltaTime * Runtime.Settings.ActiveSettings.ScrollSpeed * Scrollbar.size * 2);
        }

        public override bool HasFinished()
        {
            return true;
        }
    }
}
