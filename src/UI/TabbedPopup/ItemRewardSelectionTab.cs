/*
 * Runs a reward pick screen. Init sets the reward type, pick count and reroll pricing, then
 * InitItems shows either the given specific items or three requested random rewards as
 * ItemRewardDisplay cards. It wires the cards' wrap-around navigation and plays a sound if any
 * card is epic. Update disables skip, reroll and take while item details are open; on take it
 * copies the items of every picked card into ChosenItems and sets ItemsSelected, which, like
 * Skipped, makes HasFinished true. Rerolls arrive through RerollButton's purchase event,
 * subscribed in OnEnable and removed in OnDisable, and rebuild the cards from fresh random
 * rewards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Gameplay;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Statistics;
using JetBrains.Annotations;
using Platforms;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace UI.TabbedPopup
{
    public class ItemRewardSelectionTab : TabbedPopupWindowContent
    {
        public ItemRewardDisplay ItemRewardPrefab;
        public Transform RewardListParent;
        /// <summary>
        /// Filled when take is clicked; Init and CleanUp reset it to an empty list.
        /// </summary>
        [CanBeNull] internal List<PickupItemData> ChosenItems;
        public TextMeshProUGUI TitleText;
        public ExposedButton SkipButton;
        public BuyButton RerollButton;
        public ExposedButton TakeButton;
        public TextMeshProUGUI TakeButtonText;
        /// <summary>
        /// The rewards currently shown; a reroll passes this list back to the reward generator
        /// together with the stored random source.
        /// </summary>
        public List<PickupItemData> Items;
        internal bool Skipped;
        internal bool ItemsSelected;

        private List<ItemRewardDisplay> _rewardButtonList;
        private List<PickupItemData> _specificItems;
        private ERewardType _rewardType;
        private bool _justBecameActive;
        private ItemRewardDisplay _lastHoveredButton;
        private System.Random _random;
        /// <summary>
        /// A value of 1 means single pick, with single-select markers and each pick replacing the
        /// last; above 1, up to this many cards can be picked at once.
        /// </summary>
        private int _pickCount;
        internal ItemRewardDisplay LastSelectedButton;
        /// <summary>
        /// Number of RerollCoupon perks counted at Init; while it is above zero the reroll cost
        /// shows as 0 and each reroll uses up one coupon instead of doubling the cost.
        /// </summary>
        private int _freeRerolls;
        /// <summary>
        /// The cost before CalculateRerollCost scaling; every paid reroll doubles it.
        /// </summary>
        private double _unscaledRerollCost;


        public void Init(ERewardType rewardType, int pickCount, double rerollCost, System.Random rnd, List<PickupItemData> specificItems = null)
        {
            _rewardType = rewardType;
            _random = rnd;
            _specificItems = specificItems;
            _pickCount = pickCount;
            _unscaledRerollCost = rerollCost;

            double cost = Game.Instance.CalculateRerollCost(_unscaledRerollCost);
            _freeRerolls = Game.GetAllSpecialPerks(ESpecialPerkEffect.RerollCoupon).Count;
            double rerollCost2 = _freeRerolls > 0 ? 0d : cost;
            // Only the three random reward types can be rerolled, and never while the NoRerolls
            // perk is held.
            RerollButton.gameObject.SetActive(!Game.HasSpecialPerk(ESpecialPerkEffect.NoRerolls)
                                              && (rewardType == ERewardType.RandomItem || rewardType == ERewardType.RandomPerk || rewardType == ERewardType.RandomRareItem));
            RerollButton.Init(Runtime.Configuration.MainCurrency, rerollCost2);
            
            ItemsSelected = false;
            ChosenItems = new();
            // The title and take-button texts switch between single and plural forms; the plural
            // title receives the pick count as its Count parameter.
            if (pickCount == 1)
            {
                TitleText.text = LocaHelper.GetTranslation("MainScene/RewardScreen/TitleOneItem");
                TakeButtonText.text = LocaHelper.GetTranslation("MainScene/RewardScreen/ButtonOneItem");
            }
            else
            {
                TitleText.text = LocaHelper.GetTranslation("MainScene/RewardScreen/TitleMultipleItems", ("Count", _pickCount.ToString()));
                TakeButtonText.text = LocaHelper.GetTranslation("MainScene/RewardScreen/ButtonMultipleItems");
            }

            InitItems();
        }

        /// <summary>
        /// A first build shows the specific items when the type is SpecificItem and the list is
        /// non-empty, and otherwise asks for three random rewards of the type. A reroll asks again
        /// for the random types, passing the current Items and the stored random source.
        /// </summary>
        private void InitItems(bool reroll = false)
        {
            if (reroll)
            {
                switch (_rewardType)
                {
                    case ERewardType.RandomItem:
                        Items = Game.Instance.GetRandomItemRewards(3, Items, _random, false, minimumRarity: EItemRarity.Normal);
                        break;
                    case ERewardType.RandomRareItem:
                        Items = Game.Instance.GetRandomItemRewards(3, Items, _random, false, minimumRarity: EItemRarity.Rare);
                        break;
                    case ERewardType.RandomPerk:
                        Items = Game.Instance.GetRandomPerkRewards(3, Items, _random, EPickupItemType.Perk);
                        break;
                }
            }
            else
            {
                // A SpecificItem reward with no items matches no switch case, so Items stays this
                // empty list.
                Items = new();
                if (_rewardType == ERewardType.SpecificItem && _specificItems != null && _specificItems.Count > 0)
                {
                    Items = _specificItems;
                }
                else
                {
                    switch (_rewardType)
                    {
                        case ERewardType.RandomItem:
                            Items = Game.Instance.GetRandomItemRewards(3, minimumRarity: EItemRarity.Normal);
                            break;
                        case ERewardType.RandomRareItem:
                            Items = Game.Instance.GetRandomItemRewards(3, minimumRarity: EItemRarity.Rare);
                            break;
                        case ERewardType.RandomPerk:
                            Items = Game.Instance.GetRandomPerkRewards(3, perkType: EPickupItemType.Perk);
                            break;
                    }
                }
            }

            // CleanUp destroys the old cards and also resets Skipped, ItemsSelected and
            // ChosenItems, so a reroll discards any picks.
            CleanUp();
            bool hadEpics = false;
            foreach (PickupItemData item in Items)
            {
                ItemRewardDisplay newDisplay = Instantiate(ItemRewardPrefab, RewardListParent);
                // Multi-select markers are used whenever more than one item may be picked.
                newDisplay.Init(this, item, _pickCount > 1);
                if (item.Setting.Rarity == EItemRarity.Epic)
                {
                    hadEpics = true;
                }

                _rewardButtonList.Add(newDisplay);
            }

            if (hadEpics)
            {
                AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.EpicItemSound, Vector3.zero, 0.5f);
            }

            // Left and right wrap around: with three cards, card 0 goes left to card 2 and card 2
            // goes right to card 0. Down from every card leads to the take button.
            for (int i = 0; i < _rewardButtonList.Count; i++)
            {
                ItemRewardDisplay button = _rewardButtonList[i];

                int n = i + 1;
                if (n > _rewardButtonList.Count - 1)
                {
                    n = 0;
                }

                int p = i - 1;
                if (p < 0)
                {
                    p = _rewardButtonList.Count - 1;
                }

                Navigation nav = button.navigation;
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnRight = _rewardButtonList[n];
                nav.selectOnLeft = _rewardButtonList[p];
                nav.selectOnDown = TakeButton;
                button.navigation = nav;
            }

            // Up from the take button lands on the middle card, which is index 1 of three cards
            // and index 2 of four or five.
            int middle = _rewardButtonList.Count / 2;
            
            Navigation nav2 = TakeButton.navigation;
            nav2.mode = Navigation.Mode.Explicit;
            nav2.selectOnUp = _rewardButtonList[middle];
            TakeButton.navigation = nav2;
            if (Runtime.CurrentControlScheme == EControlScheme.Gamepad)
            {
                _rewardButtonList.First().Select();
            }
        }

        public override bool HasFinished()
        {
            return ItemsSelected || Skipped;
        }

        public void Update()
        {
            if (!Application.isPlaying) { return; }

            // While the item details view is shown, skip, reroll and take become non-interactable
            // and their clicks are ignored.
            bool itemDetailsActive = Runtime.Instance.ItemDetails.IsShown();

            SkipButton.interactable = !itemDetailsActive;
            RerollButton.Button.interactable = !itemDetailsActive;
            
            if (SkipButton.Clicked() && !Skipped && !itemDetailsActive)
            {
                Skipped = true;
            }
            
            // Take is enabled only once at least one card is picked.
            TakeButton.interactable = _rewardButtonList.Count(r => r.IsPicked) > 0 && !itemDetailsActive;
            if (TakeButton.Clicked() && !ItemsSelected && !itemDetailsActive)
            {
                ChosenItems = _rewardButtonList
                    .Where(r => r.IsPicked)
                    .Select(r => r.ItemDisplay.Item)
                    .ToList();
                ItemsSelected = true;
            }

            // Prefers the card that has navigation focus and falls back to the card under the
            // mouse.
            ItemRewardDisplay selectedButton = _rewardButtonList.FirstOrDefault(b => b.IsSelected()) ?? _rewardButtonList.FirstOrDefault(b => b.IsHovered);
            if (selectedButton != null && selectedButton != _lastHoveredButton)
            {
                _lastHoveredButton = selectedButton;
            }
            else if (selectedButton == null)
            {
                _lastHoveredButton = null;
            }
        }
        
        /// <summary>
        /// Worked example with two coupons: the first reroll leaves one and still shows 0, and the
        /// second leaves none and shows the scaled base cost. The third reroll is paid at that cost
        /// and doubles the unscaled cost for the next one.
        /// </summary>
        private void OnReroll()
        {
            if (_freeRerolls > 0)
            {
                _freeRerolls--;
            }
            else
            {
                _unscaledRerollCost *= 2;
            }
            double scaledRerollCost = Game.Instance.CalculateRerollCost(_unscaledRerollCost);
            double rerollCost = _freeRerolls > 0 ? 0d : scaledRerollCost;
            InitItems(true);
            RerollButton.UpdateCost(rerollCost);
            Game.Instance.Data.Statistics.SetStat(EStatisticType.ItemsRerolled, 1);
        }

        /// <summary>
        /// A card stored by ItemRewardDisplay when its details were opened gets focus back once,
        /// and the reference is then cleared.
        /// </summary>
        public override void OnLayerSelected()
        {
            if (LastSelectedButton != null)
            {
                LastSelectedButton.Select();
                LastSelectedButton = null;
                return;
            }
            
            // A gamepad always gets focus placed. A keyboard gets it only when the tab did not
            // just become active; OnEnable sets _justBecameActive and the first call here clears
            // it.
            bool keyboardOrGamepad = Runtime.CurrentControlScheme == EControlScheme.Gamepad ||
                                     Runtime.CurrentControlScheme == EControlScheme.Keyboard && !_justBecameActive;
            _justBecameActive = false;

            if (keyboardOrGamepad && _rewardButtonList != null)
            {
                // Focus moves to the first card only if no card already holds it.
                if (_rewardButtonList.All(b => EventSystem.current.currentSelectedGameObject != b.gameObject))
                {
                    ItemRewardDisplay firstDisplay = _rewardButtonList.FirstOrDefault();
                    if (firstDisplay != null)
                    {
                        firstDisplay.Select();
                    }
                }
            }
        }

        public void OnEnable()
        {
            RerollButton.OnBuySuccessful += OnReroll;
            _justBecameActive = true;
            
            // With a gamepad, focus is placed at once through OnLayerSelected.
            if (Runtime.CurrentControlScheme == EControlScheme.Gamepad)
            {
                OnLayerSelected();
            }
        }

        public void OnDisable()
        {
            RerollButton.OnBuySuccessful -= OnReroll;
        }

        public void CleanUp()
        {
            Skipped = false;
            ItemsSelected = false;
            ChosenItems = new();
            foreach (Transform t in RewardListParent)
            {
                Destroy(t.gameObject);
            }

            _rewardButtonList = new();
        }

        /// <summary>
        /// In single-pick mode it unpicks every card and allows the pick, so the clicked card
        /// becomes the only one picked. Otherwise it allows a pick while fewer than _pickCount
        /// cards are picked; with a count of 2, a third click is refused until one card is
        /// unpicked.
        /// </summary>
        public bool CanPick(ItemRewardDisplay item)
        {
            if (_pickCount == 1)
            {
                _rewardButtonList.ForEach(r => r.IsPicked = false);
                return true;
            }

            return _rewardButtonList.Count(r => r.IsPicked) < _pickCount;
        }
    }
}
