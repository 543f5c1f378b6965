/*
 * Drives the character selection menu: a list of fighters plus one daily challenge entry added at
 * the end, whose selection Update polls every frame. When the selected entry changes,
 * UpdateSelectedFighter or UpdateDailyChallange refreshes the labels, skin display and info panel.
 * The sprite and material callbacks decorate the list buttons from saved progress. Skin choices
 * live in a per-fighter cache that Init fills and that is kept in sync with the saved default
 * skins. Pressing start writes Runtime.ActiveSaveSettings, then either opens difficulty selection
 * for a normal run or, for a daily challenge, loads the main scene directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Gameplay;
using Gameplay.Difficulty;
using Gameplay.Fighters.Settings;
using Gameplay.Items.Settings;
using Platforms;
using Platforms.Persistency;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;
using Object = UnityEngine.Object;

namespace UI
{
    public sealed class CharacterSelectionScreen : MenuScreen
    {
        public ExposedButton StartButton;
        public DifficultySelectionScreen DifficultySelectionScreen;
        public NavigationLayer Layer;
        public TextMeshProUGUI CharacterNameLabel;
        public TextMeshProUGUI CharacterLoreLabel;
        public FighterSkinSelector FighterDisplay;
        public CharacterInformationPanel CharacterInfoPanel;
        public Platforms.Audio.SoundEffectSetting CharacterSwitchSound;
        public DynamicItemList CharacterList;

        public Sprite LockedSprite;
        public Sprite UnlockedSprite;
        public Sprite RunWonSprite;
        public Sprite DebtLevel10Sprite;
        public Sprite DebtLevel20Sprite;
        public Sprite DailyChallengeSprite;
        public Sprite DailyChallengeSpriteCompleted;

        public Material NormalMaterial;
        public Material LockedMaterial;

        public RectTransform UnlockedDisplay;
        public TextMeshProUGUI UnlockLabel;

        /// <summary>
        /// Skin currently shown for each fighter. Init builds it once for every configured fighter,
        /// including hidden locked ones, so a lookup by any fighter succeeds.
        /// </summary>
        private Dictionary<FighterSetting, SkinSetting> _temporarySkinCache;


        private FighterSetting _selectedFighter;
        /// <summary>
        /// Lock state seen at the last refresh. Update compares against it so the screen refreshes
        /// when a fighter unlocks or locks while it is shown.
        /// </summary>
        private bool _isSelectedFighterLocked;

        private bool _dailyChallengeUnlocked;
        
        /// <summary>
        /// Daily challenge entry currently on display. It is reset to null whenever a fighter is
        /// selected, so returning to the entry rebuilds it.
        /// </summary>
        private DailyChallengeMode _selectedDailyChallenge;


        protected override void Init()
        {
            // Hidden characters are listed only once unlocked, while every non-hidden fighter is
            // listed even if locked.
            List<FighterSetting> sortedFighters = Runtime.Configuration.Fighters.Where(f =>
                    (f.IsHiddenCharacter && !f.IsLocked)
                    || !f.IsHiddenCharacter)
                .ToList();


            List<FighterSetting> fighters = Runtime.Configuration.Fighters.ToList();
            // The cache is only filled on the first Init, so skins chosen earlier survive
            // reopening the screen.
            if (_temporarySkinCache == null)
            {
                _temporarySkinCache = new Dictionary<FighterSetting, SkinSetting>();
                foreach (FighterSetting fighter in fighters)
                {
                    _temporarySkinCache.Add(fighter, Runtime.Progress.ProgressData.GetDefaultSkin(fighter));
                }
            }


            // The daily challenge unlocks after at least 10 floor records with a completed run.
            // The unlock text in UpdateDailyChallange shows the same count.
            _dailyChallengeUnlocked = Runtime.Progress.ProgressData.FloorRecords.Count(r => r.HasCompletedARun()) >= 10;
            
            
            CharacterList.Init(sortedFighters, GetSprite, GetBackgroundSprite, GetColor, GetMaterial);

            // Added after the fighters, so it is the last list entry. Its material reflects the
            // unlock state computed just above.
            CharacterList.AddItem(new DailyChallengeMode(), GetDailyChallengeSprite(), GetDailyChallengeBGSprite(),
                Color.white, _dailyChallengeUnlocked ? NormalMaterial : LockedMaterial);

            _selectedFighter = CharacterList.GetSelectedItem<FighterSetting>();


            // Runs even if the selected item is not a fighter. In that case it plays the switch
            // sound and returns early on null.
            UpdateSelectedFighter();

            StartButton.interactable = true;
        }

        private Sprite GetDailyChallengeBGSprite()
        {
            if (!_dailyChallengeUnlocked)
            {
                return LockedSprite;
            }

            // A highscore whose MaxFloor exceeds the configured end floor counts as a won
            // challenge, and the highest such difficulty picks the badge. For example, a best won
            // level of 12 gives DebtLevel10Sprite, 25 gives DebtLevel20Sprite and 3 gives
            // RunWonSprite.
            DifficultyLevelHighscore data =Runtime.Progress.ProgressData.DailyChallengeHigscores
                .Where(fr => fr.MaxFloor > Runtime.Configuration.EndFloor).OrderByDescending(d => d.DifficultyLevel)
                .FirstOrDefault();

            if (data != null)
            {
                if (data.DifficultyLevel >= 20)
                {
                    return DebtLevel20Sprite;
                }

                if (data.DifficultyLevel >= 10)
                {
                    return DebtLevel10Sprite;
                }

                return RunWonSprite;
            }

            return UnlockedSprite;
        }

        private Sprite GetDailyChallengeSprite()
        {
            // Uses the same won-challenge test as the background, but only switches the icon to
            // its completed variant and ignores the unlock state.
            var data =Runtime.Progress.ProgressData.DailyChallengeHigscores
                .Where(fr => fr.MaxFloor > Runtime.Configuration.EndFloor).OrderByDescending(d => d.DifficultyLevel)
                .FirstOrDefault();

            if (data != null)
            {
                return DailyChallengeSpriteCompleted;
            }

            return DailyChallengeSprite;
        }

        private Color GetColor(FighterSetting fighter)
        {
            return Color.white;
        }

        /// <summary>
        /// Locked fighters get the locked frame. Otherwise the badge follows the highest completed
        /// difficulty, with the same 20 and 10 thresholds as the daily challenge.
        /// </summary>
        private Sprite GetBackgroundSprite(FighterSetting fighter)
        {
            if (fighter.IsLocked)
            {
                return LockedSprite;
            }

            FighterHighScoreData data = Runtime.Progress.ProgressData.GetHighScores(fighter);

            if (data.HasCompletedARun())
            {
                if (data.GetHighestCompletedDifficultyLevel() >= 20)
                {
                    return DebtLevel20Sprite;
                }

                if (data.GetHighestCompletedDifficultyLevel() >= 10)
                {
                    return DebtLevel10Sprite;
                }

                return RunWonSprite;
            }

            return UnlockedSprite;
        }

        private Sprite GetSprite(FighterSetting fighter)
        {
            // Shows the perk sprite of the skin the player chose, so a skin change only appears
            // after the button visuals are refreshed.
            return _temporarySkinCache != null ? _temporarySkinCache[fighter].PerkSprite : fighter.DefaultSkin.PerkSprite;
        }

        private Material GetMaterial(FighterSetting fighter)
        {
            if (fighter.IsLocked)
            {
                return LockedMaterial;
            }

            return NormalMaterial;
        }

        public void OnLayerSelected()
        {
            CharacterList.Select();
        }

        protected override void Update()
        {
            base.Update();
            // With a gamepad and a visible highscore scrollbar, the list is limited to primary
            // navigation input.
            if (CharacterInfoPanel.HighscoreDisplay.Scrollbar.gameObject.activeInHierarchy == true &&
                Runtime.CurrentControlScheme == EControlScheme.Gamepad)
            {
                CharacterList.UsePrimaryNavigationInputOnly = true;
            }
            else
            {
                CharacterList.UsePrimaryNavigationInputOnly = false;
            }

            // The fighter sprite is hidden while the difficulty screen or the deck popup covers
            // it.
            FighterDisplay.ShowSprite(!DifficultySelectionScreen.IsShown() && !CharacterInfoPanel.DeckPopup.IsShown());

            if (DifficultySelectionScreen.IsShown())
            {
                return;
            }

            if (!IsShown())
            {
                return;
            }

            // Takes list focus back when this layer is active and no skin popup is open, so
            // gamepad navigation never ends with nothing selected.
            if (FighterDisplay.SkinSelectionPopup.IsShown() == false &&
                NavigationLayer.IsCurrentLayer(Layer.gameObject)
                && CharacterList.IsSelected() == false)
            {
                CharacterList.Select();
            }



            FighterSetting listFighter = CharacterList.GetSelectedItem<FighterSetting>();


            if (listFighter != null)
            {
                // Clearing this makes the daily challenge entry count as newly selected next time,
                // which rebuilds it.
                _selectedDailyChallenge = null;

                if (_selectedFighter != listFighter)
                {
                    _selectedFighter = listFighter;
                    UpdateSelectedFighter();
                }

                StartButton.interactable = !_selectedFighter.IsLocked;
                if (StartButton.Clicked() && _selectedFighter.IsLocked == false)
                {
          
                    // A normal run uses the fighter's own start configuration and the cached skin.
                    // Difficulty is chosen next, on the difficulty screen.
                    Runtime.ActiveSaveSettings.Fighter = _selectedFighter;
                    Runtime.ActiveSaveSettings.Skin = _temporarySkinCache[_selectedFighter];
                    Runtime.ActiveSaveSettings.Deck = _selectedFighter.StartConfiguration;
                    Runtime.ActiveSaveSettings.Mode = EGameMode.Normal;

                    DifficultySelectionScreen.Show(true);
                }

                // Catches lock changes that happen while the same fighter stays selected.
                if (_selectedFighter.IsLocked != _isSelectedFighterLocked)
                {
                    _isSelectedFighterLocked = _selectedFighter.IsLocked;
                    UpdateSelectedFighter();
                }
            }
            else
            {
             
                // Any entry that is not a fighter is treated as the daily challenge.
                _selectedFighter = null;

                DailyChallengeMode dailyChallenge = CharacterList.GetSelectedItem<DailyChallengeMode>();
                
                
                // Rebuilds only when the selection changes, so the random draws in
                // UpdateDailyChallange run once per visit rather than every frame.
                if (dailyChallenge != null && _selectedDailyChallenge != dailyChallenge)
                {
                    _selectedDailyChallenge = dailyChallenge;
                    UpdateDailyChallange();
              }
                StartButton.interactable = _selectedDailyChallenge != null && _dailyChallengeUnlocked;
                if (StartButton.Clicked() && _selectedDailyChallenge != null)
                {
                    Runtime.ActiveSaveSettings.Fighter = _selectedDailyChallenge.Fighter;
                    Runtime.ActiveSaveSettings.Skin = _selectedDailyChallenge.Skin;
                    Runtime.ActiveSaveSettings.Mode = EGameMode.DailyChallenge;
                    Runtime.ActiveSaveSettings.Deck = _selectedDailyChallenge.Deck;
                    Runtime.ActiveSaveSettings.ExtraPerks = _selectedDailyChallenge.DailyChallengePerks;
                    Runtime.ActiveSaveSettings.LuckyPaws = _selectedDailyChallenge.LuckyPaws;
                    // Daily challenges skip difficulty selection: level 0 is fixed and the scene
                    // loads straight away.
                    Runtime.ActiveSaveSettings.DifficultyLevel = 0;
                    SceneManager.LoadScene("MainScene");
                }
            }
        }

        private void UpdateDailyChallange()
        {
            // Everything is hidden first, and the unlocked branch turns the fighter display and
            // info panel back on once the challenge is built.
            FighterDisplay.gameObject.SetActive(false);
            UnlockedDisplay.gameObject.SetActive(false);
            CharacterInfoPanel.gameObject.SetActive(false);
            CharacterNameLabel.gameObject.SetActive(true);

            if (_dailyChallengeUnlocked)
            {
                
                
                
                CharacterLoreLabel.gameObject.SetActive(true);
                
                CharacterNameLabel.text =
                    LocaHelper.GetTranslation("StartScene/CharacterSelectionScreen/DailyChallenge");
                CharacterLoreLabel.text =
                    LocaHelper.GetTranslation("StartScene/CharacterSelectionScreen/DailyChallengeDescription");


                    
                // Seeded with the number of whole days since a fixed reference day, so every
                // rebuild on the same local date gives the same perk, fighter, deck and paws. The
                // draws below must keep their order, since each one advances the same generator.
                var rnd = new System.Random((int)(DateTime.Today - new DateTime(2000, 1, 1)).TotalDays);

                // The default perk is always granted, so it is excluded here and paired with one
                // random other perk below.
                PickupItemSetting challengePerk = Runtime.Configuration.Items.Where(f =>
                        f.Type == EPickupItemType.DailyChallengePerk
                        && f != Runtime.Configuration.DefaultDailyChallengePerk)
                    .ToList().RandomItem(rnd);
                
                _selectedDailyChallenge.DailyChallengePerks = new List<PickupItemSetting>{Runtime.Configuration.DefaultDailyChallengePerk, challengePerk};
                
                List<FighterSetting> sortedFighters = Runtime.Configuration.Fighters.ToList();
                
                // Drawn before the main fighter even when it is not used, which keeps the sequence
                // of draws fixed. It replaces a hidden fighter the player has not unlocked.
                FighterSetting altFighter = sortedFighters.Where(f =>
                    !f.IsHiddenCharacter).ToList().RandomItem(rnd);
 
                _selectedDailyChallenge.Fighter = sortedFighters.RandomItem(rnd);
                
                if (_selectedDailyChallenge.Fighter.IsHiddenCharacter && _selectedDailyChallenge.Fighter.IsLocked)
                {
                    _selectedDailyChallenge.Fighter = altFighter;
                }
                
                _selectedDailyChallenge.Skin = _temporarySkinCache[_selectedDailyChallenge.Fighter];
                    
                // Keeps only decks flagged for daily challenges that do not list the chosen
                // fighter as incompatible. First below needs at least one deck to remain.
                var deckSelectionOptions = Runtime.Configuration.Decks.Where(d => d.UseAsDailyChallengeDeck &&
                                                                          (d.NotCompatibleFighters == null || !d.NotCompatibleFighters.Contains(_selectedDailyChallenge.Fighter))).ToList();
                    
                deckSelectionOptions.Shuffle(rnd);

                // Lucky paw candidates are the non-claw reward paws of all fighters.
                var pawOptions = sortedFighters.Where(i => i.RewardPaw != null && !i.RewardPaw.IsClaw)
                    .Select(i => i.RewardPaw).ToList();

                _selectedDailyChallenge.Deck = deckSelectionOptions.First();

                // There are three paw patterns. With a 0.3 chance, one paw appears three times.
                // Otherwise a second draw below 0.6 gives two copies of one paw plus one more, an
                // overall chance of 0.7 × 0.6 = 0.42. The remaining 0.28 gives three independent
                // picks. Picks are drawn with replacement, so they may repeat.
                if (rnd.NextDouble() < 0.3)
                {
                    PickupItemSetting item = pawOptions[rnd.Next(pawOptions.Count)];
                    _selectedDailyChallenge.LuckyPaws = new List<PickupItemSetting>
                    {
                        item, item, item
                    };
                }
                else if (rnd.NextDouble() < 0.6)
                {
                    PickupItemSetting item1 = pawOptions[rnd.Next(pawOptions.Count)];
                    PickupItemSetting item2 = pawOptions[rnd.Next(pawOptions.Count)];
                    _selectedDailyChallenge.LuckyPaws = new List<PickupItemSetting>
                    {
                        item1, item1, item2
                    };
                }
                else
                {
                    PickupItemSetting item1 = pawOptions[rnd.Next(pawOptions.Count)];
                    PickupItemSetting item2 = pawOptions[rnd.Next(pawOptions.Count)];
                    PickupItemSetting item3 = pawOptions[rnd.Next(pawOptions.Count)];
                    _selectedDailyChallenge.LuckyPaws = new List<PickupItemSetting>
                    {
                        item1, item2, item3
                    };
                }

                FighterDisplay.gameObject.SetActive(true);
                FighterDisplay.Init(_selectedDailyChallenge.Fighter, _selectedDailyChallenge.Skin);
                CharacterInfoPanel.gameObject.SetActive(true);
                CharacterInfoPanel.Init(this, _selectedDailyChallenge);
            }
            else
            {
                CharacterLoreLabel.gameObject.SetActive(false);
                
                CharacterNameLabel.text =
                    LocaHelper.GetTranslation("StartScene/CharacterSelectionScreen/DailyChallenge");
                UnlockedDisplay.gameObject.SetActive(true);
                // The count parameter matches the unlock threshold in Init.
                string unlockText =
                    LocaHelper.GetTranslation("StartScene/CharacterSelectionScreen/DailyChallengeUnlockDescription");
                LocaHelper.ApplyParameters(ref unlockText, ("Count", "10"));
                UnlockLabel.text = unlockText;
            }
            
        }


        /// <summary>
        /// Creates a fresh save settings object for the slot before showing the screen.
        /// BackButtonClicked discards it again.
        /// </summary>
        public void InitFromSaveSlot(int slot)
        {
            Runtime.ActiveSaveSettings = new SaveSettings { SaveSlot = slot };
            Show(true);
        }

        private void UpdateSelectedFighter()
        {
            AudioSystem.PlaySoundEffect(CharacterSwitchSound);
            if (_selectedFighter == null)
            {
                return;
            }

            // Synced here so the lock comparison in Update does not fire again for the state just
            // shown.
            _isSelectedFighterLocked = _selectedFighter.IsLocked;

            FighterDisplay.gameObject.SetActive(!_selectedFighter.IsLocked);
            UnlockedDisplay.gameObject.SetActive(_selectedFighter.IsLocked);
            CharacterInfoPanel.gameObject.SetActive(!_selectedFighter.IsLocked);
            CharacterNameLabel.gameObject.SetActive(!_selectedFighter.IsLocked);
            CharacterLoreLabel.gameObject.SetActive(!_selectedFighter.IsLocked);

            // Keeps focus on the list, since the fighter controls are hidden for a locked fighter.
            if (_selectedFighter.IsLocked)
            {
                CharacterList.Select();
            }

            if (_selectedFighter.IsLocked && _selectedFighter.CharacterUnlockCondition != null)
            {
                UnlockLabel.text = _selectedFighter.CharacterUnlockCondition.GetDescription();
            }
            else
            {
                // Locked fighters without an unlock condition show a placeholder.
                UnlockLabel.text = "???";
            }


            if (!_selectedFighter.IsLocked)
            {
                FighterDisplay.Init(_selectedFighter, _temporarySkinCache[_selectedFighter]);
                CharacterInfoPanel.Init(this, _selectedFighter);
                CharacterNameLabel.text = _selectedFighter.Name.ToString();
                CharacterLoreLabel.text = _selectedFighter.Description.ToString();
            }

            // Refreshes every button, because the selected skin and the lock states change perk
            // sprites, badges and materials.
            CharacterList.UpdateButtonVisuals<FighterSetting>(GetSprite, GetBackgroundSprite, GetColor, GetMaterial);
            Runtime.PlatformHandler.OnCharacterSelectionChanged();
        }

        /// <summary>
        /// Paired with OnDisable so the skin callback is only registered while the screen is
        /// enabled.
        /// </summary>
        public void OnEnable()
        {
            FighterDisplay.OnSkinChanged += OnSkinChanged;
        }

        private void OnSkinChanged()
        {
            FighterSetting fighter = FighterDisplay.GetSelectedFighter();
            SkinSetting skin = FighterDisplay.GetSelectedSkin();
            // Updates both the screen cache and the saved default skin, so the choice persists
            // into the next Init.
            _temporarySkinCache[fighter] = skin;
            Runtime.Progress.ProgressData.SetDefaultSkin(fighter, skin);
            UpdateSelectedFighter();
        }

        public void OnDisable()
        {
            FighterDisplay.OnSkinChanged -= OnSkinChanged;
        }

        protected override void BackButtonClicked()
        {
            base.BackButtonClicked();
            // Drops the settings created for this slot when leaving the screen.
            Runtime.ActiveSaveSettings = null;
        }
    }

    /// <summary>
    /// Holds one day's generated challenge. UpdateDailyChallange fills its fields, and they are
    /// read when the run starts.
    /// </summary>
    public class DailyChallengeMode{
        public FighterSetting Fighter;
        public SkinSetting Skin;
        public StartConfiguration Deck;
        public List<PickupItemSetting> DailyChallengePerks;
        public List<PickupItemSetting> LuckyPaws;
        
        /// <summary>
        /// Builds the starting item list in this order: the chosen deck, then the fighter's
        /// character-specific items, then the challenge perks and lucky paws. Both lists must be
        /// set before this is called.
        /// </summary>
        public List<Gameplay.Items.Data.PickupItemData> GenerateDeck()
        {
            List<Gameplay.Items.Data.PickupItemData> data = Deck.GenerateDeck();

            // Unseeded, so character-specific items can differ between calls even on the same day,
            // unlike the seeded challenge choices.
            var rnd = new System.Random();

            if (Fighter.StartConfiguration.CharacterSpecificItems != null)
            {
                foreach (StartItem item in Fighter.StartConfiguration.CharacterSpecificItems)
                {
                    if (item.ShouldAddItem(rnd))
                    {
                        for (int i = 0; i < item.Amount; i++)
                        {
                            Gameplay.Items.Data.PickupItemData pickup = item.GetItem(rnd);
                            data.Add(pickup);
                        }
                    }
                }
            }
            
            foreach (PickupItemSetting perk in DailyChallengePerks)
            {
                Gameplay.Items.Data.PickupItemData pickup = perk.GenerateData();
                data.Add(pickup);
            }
      
            foreach (PickupItemSetting perk in LuckyPaws)
            {
                Gameplay.Items.Data.PickupItemData pickup = perk.GenerateData();
                data.Add(pickup);
            }
            
            return data;
        }
    }
}
