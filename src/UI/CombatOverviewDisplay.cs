/*
 * Drives an inspection panel for the combatants in the current fight. Opening it through Show
 * builds the combatant list: the fighter, then pets, then enemies in reverse order. Left and right
 * input from player 0, or a click on a combatant, changes the selected index, and each change
 * rebuilds the panel from scratch. The panel shows the combatant's name and description, an
 * enemy's intents, health, block, strength and status effects. Opening it also closes the claw
 * machine overview.
 */
using System.Collections.Generic;
using System.Linq;
using Gameplay;
using Gameplay.Abilities;
using Gameplay.Combatants;
using Gameplay.Enemies;
using Gameplay.Enemies.Settings;
using Gameplay.Fighters;
using Gameplay.Pets;
using Gameplay.Stats;
using static Platforms.Runtime;
using StatusEffects = Gameplay.Abilities.StatusEffects;
using Rewired;
using TMPro;
using UnityEngine;
using Utils;

namespace UI
{
    public class CombatOverviewDisplay : MonoBehaviour
    {
        public TextMeshProUGUI NameLabel;
        public TextMeshProUGUI DescriptionLabel;
        public RectTransform EnemyIntentList;
        public RectTransform EffectList;
        public EffectListItem EffectItemPrefab;
        public EnemyIntentListItem IntentItemPrefab;
        public HoverSprite SelectionSprite;

        bool _isShown;

        List<Combatant> _combatants;
        int _selectedIndex;
        Combatant _selectedCombatant;
        bool _initialized;

        /// <summary>
        /// Holds the last combatant that passed the index check; an invalid index does not clear
        /// it.
        /// </summary>
        internal Combatant GetSelectedCombatant => _selectedCombatant;

        /// <summary>
        /// Runs only when Show goes from hidden to shown, so each opening rebuilds the list from
        /// the dungeon's current fighter, pets and enemies and resets the selection to the fighter
        /// at index 0.
        /// </summary>
        void Init()
        {
            _combatants = new List<Combatant>();
            _combatants.Add(Game.Instance.Dungeon.Fighter);
            if (Game.Instance.Dungeon.Pets != null)
            {
                _combatants.AddRange(Game.Instance.Dungeon.Pets);
            }
            if (Game.Instance.Dungeon.Enemies != null)
            {
                List<Enemy> enemies = Game.Instance.Dungeon.Enemies.ToList();
                // The reverse is done on a copy, so the dungeon's own enemy collection keeps its
                // order.
                enemies.Reverse();
                _combatants.AddRange(enemies);
            }
            _selectedIndex = 0;
            UpdateCombatantDetails();
            _initialized = true;
        }

        public void Update()
        {
            // Input is read only after the first opening and while the panel is shown. GetButtonUp
            // fires once on release, so holding a direction moves one step.
            if (!_initialized || !IsShown()){ return; }

            Player input = ReInput.players.GetPlayer(0);
            if (input.GetButtonUp(RewiredConsts.Action.UIRightButton))
            {
                NavigateRight();
            }

            if (input.GetButtonUp(RewiredConsts.Action.UILeftButton))
            {
                NavigateLeft();
            }

            if (input.GetButtonUp(RewiredConsts.Action.UICancel))
            {
                Show(false);
            }
        }

        private void NavigateLeft()
        {
            _selectedIndex--;
            // Wraps around: stepping left from index 0 with four combatants lands on index 3.
            if (_selectedIndex < 0)
            {
                _selectedIndex += _combatants.Count;
            }

            UpdateCombatantDetails();
        }

        private void NavigateRight()
        {
            _selectedIndex++;
            // Wraps around: stepping right from index 3 with four combatants gives 4 - 4 = 0.
            if (_selectedIndex >= _combatants.Count)
            {
                _selectedIndex -= _combatants.Count;
            }

            UpdateCombatantDetails();
        }

        private void UpdateCombatantDetails()
        {
            // Everything is cleared first, so if the index check below fails, the panel stays
            // empty and the selection marker stays hidden. This happens when OnCombatantClicked
            // passes -1.
            DescriptionLabel.text = "";
            NameLabel.text = "";
            EnemyIntentList.DestroyAllChildren();
            EffectList.DestroyAllChildren();
            SelectionSprite.gameObject.SetActive(false);

            if (_combatants != null && _selectedIndex >= 0 && _combatants.Count > _selectedIndex)
            {
                Combatant combatant = _combatants[_selectedIndex];
                _selectedCombatant = combatant;

                SelectionSprite.gameObject.SetActive(true);
                // The marker sits 0.2 world units below the combatant's health bar.
                SelectionSprite.Reposition(combatant.HealthBar.transform.position - new Vector3(0, 0.2f, 0));

                if (combatant is Fighter fighter)
                {
                    NameLabel.text = fighter.FighterData.Setting.Name.ToString();
                    DescriptionLabel.text = fighter.FighterData.Setting.FighterPerk.GetDescription();
                }
                else if (combatant is Pet pet)
                {
                    NameLabel.text = pet.PetData.Setting.Name.ToString();
                    DescriptionLabel.text = pet.PetData.Setting.GetDescription();
                }
                else if (combatant is Enemy enemy)
                {
                    NameLabel.text = enemy.EnemyData.Setting.Name.ToString();
                    DescriptionLabel.text = "";

                    List<EnemyIntent> intents = enemy.EnemyData.GetAllIntents();
                    for (int i = 0; i < intents.Count; i++)
                    {
                        EnemyIntent intent = intents[i];
                        EnemyIntent oldIntent = null;
                        if (i > 0)
                        {
                            oldIntent = intents[i - 1];
                        }

                        // Only neighbouring intents with the same description are merged:
                        // descriptions A, A, B, A produce three rows, A, B, A.
                        if (oldIntent == null || oldIntent.Description != intent.Description)
                        {
                            EnemyIntentListItem intentItem = Instantiate(IntentItemPrefab, EnemyIntentList);
                            intentItem.Init(intent);
                        }
                    }
                }

                //Health
                EffectListItem healthItem = Instantiate(EffectItemPrefab, EffectList);
                // Health is always listed, while block and strength are listed only when above
                // zero. First throws if Configuration.Stats has no matching setting.
                StatSetting healthSetting = Configuration.Stats.First(s => s.Stat == EStatType.Health);
                healthItem.Init(healthSetting.Icon, healthSetting.Name.ToString(), combatant.Data.Health.ToCompactNumberString(), healthSetting.Description.ToString(), Color.clear);
                healthItem.NameLabel.color = healthSetting.TextColor;

                if (combatant.Data.Block > 0)
                {
                    EffectListItem blockItem = Instantiate(EffectItemPrefab, EffectList);
                    StatSetting blockSetting = Configuration.Stats.First(s => s.Stat == EStatType.Block);
                    blockItem.Init(blockSetting.Icon, blockSetting.Name.ToString(), combatant.Data.Block.ToCompactNumberString(), blockSetting.Description.ToString(), Color.clear);
                    blockItem.NameLabel.color = blockSetting.TextColor;
                }
                if (combatant.Data.Strength > 0)
                {
                    EffectListItem strengthItem = Instantiate(EffectItemPrefab,EffectList);
                    StatSetting strengthSetting = Configuration.Stats.First(s=>s.Stat==EStatType.Strength);
                    strengthItem.Init(strengthSetting.Icon,strengthSetting.Name.ToString(), combatant.Data.Strength.ToCompactNumberString(),strengthSetting.Description.ToString(),Color.clear);
                    strengthItem.NameLabel.color = strengthSetting.TextColor;
                }

                //Effects
                List<StatusEffects.StatusEffectData> handled = new List<StatusEffects.StatusEffectData>();
                foreach (StatusEffects.StatusEffectData effect in combatant.Data.StatusEffects)
                {
                    // Skips null entries and effects already listed, using List.Contains equality,
                    // so each effect object appears once.
                    if (effect != null && !handled.Contains(effect))
                    {
                        EffectListItem effectListItem = Instantiate(EffectItemPrefab, EffectList);
                        effectListItem.Init(effect.GetIcon(), effect.GetName(), effect.Amount.ToCompactNumberString(), effect.GetDescription(), effect.GetIconColor(), true);
                        effectListItem.NameLabel.color = effect.Setting.TextColor;
                        handled.Add(effect);
                    }
                }
            }
        }

        public void Show(bool show)
        {
            // Init runs only on the hidden-to-shown transition, so calling Show(true) while
            // already shown keeps the current selection.
            if(!_isShown && show)
            {
                Init();
            }
            SelectionSprite.gameObject.SetActive(show);
            _isShown = show;
            if (show && Game.Instance.ClawMachineOverview.IsShown())
            {
                Game.Instance.ClawMachineOverview.Show(false);
            }
            gameObject.SetActive(show);
        }

        public void OnCombatantClicked(Combatant combatant)
        {
            // IndexOf returns -1 for a combatant that is not in the list, and
            // UpdateCombatantDetails treats that as no selection. Navigating right from -1 then
            // selects index 0.
            _selectedIndex = _combatants.IndexOf(combatant);
            UpdateCombatantDetails();
        }

        public bool IsShown()
        {
            return _isShown;
        }
    }
}
