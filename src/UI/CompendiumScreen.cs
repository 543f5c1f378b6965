/*
 * Runs the compendium menu, where a sticker list shows enemies, items, perks, tokens or paws from
 * the configuration, and a detail panel shows the selected sticker. Each Update moves the selected
 * category's button onto a highlight parent. A category button click or the toggle action rebuilds
 * the sticker list. The detail panel refreshes whenever the list's selected sticker changes. Past
 * the base call, Update does nothing while the item details panel is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gameplay;
using Gameplay.Enemies.Settings;
using Gameplay.Items.Settings;
using static Platforms.Runtime;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public sealed class CompendiumScreen : MenuScreen
    {
        public StickerList StickerList;
        public int Seed;

        public RectTransform CategoryButtonParent;
        public RectTransform HighlightedCategoryButtonParent;

        public BigItemDisplay ItemDisplay;
        public BigEnemyDisplay EnemyDisplay;

        public List<CompendiumCategoryButton> AllButtons;

        ECompendiumCategory _selectedCategory;
        Sticker _selectedSticker;
        float _categoryHeight;

        protected override void Init()
        {
            // Each time the screen initialises, it starts on the enemy category with no sticker
            // selected.
            _selectedCategory = ECompendiumCategory.Enemies;
            _selectedSticker = null;

            // The first button's local y becomes the baseline height: Update restores unselected
            // buttons to it and raises the selected one 10 above it. AllButtons must not be empty.
            _categoryHeight = AllButtons.First().transform.localPosition.y;

            InitItemsForSelectedCategory();
        }

        protected override void Update()
        {
            base.Update();
            if (Instance.ItemDetails.IsShown()) { return; }

            foreach (CompendiumCategoryButton button in AllButtons)
            {
                if (button.Category == _selectedCategory)
                {
                    // Reparenting and repositioning happen only when the parent differs, so each
                    // button moves once per selection change rather than every frame. SetParent
                    // keeps the world position, and then only the local y is overwritten.
                    if (button.transform.parent != HighlightedCategoryButtonParent)
                    {
                        button.transform.SetParent(HighlightedCategoryButtonParent);
                        button.transform.localPosition = new Vector3(button.transform.localPosition.x, _categoryHeight + 10f, button.transform.localPosition.z);
                    }
                }
                else
                {
                    if (button.transform.parent != CategoryButtonParent)
                    {
                        button.transform.SetParent(CategoryButtonParent);
                        button.transform.localPosition = new Vector3(button.transform.localPosition.x, _categoryHeight, button.transform.localPosition.z);
                    }
                }

                if (button.Button.Clicked())
                {
                    _selectedCategory = button.Category;
                    InitItemsForSelectedCategory();
                }
            }

            Player input = ReInput.players.GetPlayer(0);

            if (input.GetButtonDown(RewiredConsts.Action.ToggleCompendiumCategories))
            {
                //Switch next Category
                _selectedCategory = (ECompendiumCategory) ((int) _selectedCategory + 1);
                // Moves to the next enum value by number and wraps back to Enemies once the value
                // passes 5.
                if ((int) _selectedCategory > 5)
                {
                    _selectedCategory = ECompendiumCategory.Enemies;
                }

                InitItemsForSelectedCategory();
            }

            // The selection is compared by reference each frame, so the detail panel is rebuilt
            // only when it changes, including a change to null.
            if (StickerList.SelectedSticker != _selectedSticker)
            {
                _selectedSticker = StickerList.SelectedSticker;
                FillInStickerDetailPanel();
            }
        }

        private void FillInStickerDetailPanel()
        {
            // Both displays are hidden first. A null or hidden sticker, or one whose object is
            // neither an item setting nor an enemy setting, leaves the panel empty.
            ItemDisplay.gameObject.SetActive(false);
            EnemyDisplay.gameObject.SetActive(false);

            if (_selectedSticker != null && !_selectedSticker.IsHidden())
            {
                if (_selectedSticker.RelatedObject is PickupItemSetting item)
                {
                    ItemDisplay.gameObject.SetActive(true);
                    // The item data is generated anew from the setting on every selection change.
                    ItemDisplay.Init(item.GenerateData(false));
                    ItemDisplay.ShowDetailsButtonActive = true;
                }

                if (_selectedSticker.RelatedObject is EnemySetting enemy)
                {
                    EnemyDisplay.gameObject.SetActive(true);
                    EnemyDisplay.Init(enemy);
                }
            }
        }

        private void InitItemsForSelectedCategory()
        {
            // Scale and spacing default to 1 and 0, and only the enemy category sets a spacing, of
            // -15.
            float scale = 1;
            float spacing = 0;
            List<Sticker> stickers = null;
            switch (_selectedCategory)
            {
                case ECompendiumCategory.Enemies:
                    stickers = new List<Sticker>();
                    foreach (EnemySetting enemy in Configuration.Enemies.Where(e => e.ShowInCompendium))
                    {
                        Sprite sprite = enemy.DefaultSprite;
                        if (enemy.HasStickerSpriteOverride)
                        {
                            sprite = enemy.StickerSpriteOverride;
                        }

                        stickers.Add(new Sticker() { Sprite = sprite, RelatedObject = enemy });
                    }

                    scale = 0.9f;
                    spacing = -15f;
                    break;
                case ECompendiumCategory.Items:
                    stickers = new List<Sticker>();
                    // Combat items are filtered by CanDrop(false), while perks and tokens below
                    // are filtered by the DontDrop flag and the rarity instead.
                    foreach (PickupItemSetting item in Configuration.Items.Where(i => i.Type == EPickupItemType.Combat && i.CanDrop(false)))
                    {
                        stickers.Add(new Sticker() { Sprite = item.Image, RelatedObject = item });
                    }

                    scale = 1.5f;
                    break;
                case ECompendiumCategory.Perks:
                    stickers = new List<Sticker>();
                    foreach (PickupItemSetting pickupItem in Configuration.Items.Where(i => i.Type == EPickupItemType.Perk && !i.DontDrop && i.Rarity != EItemRarity.DontDrop))
                    {
                        stickers.Add(new Sticker() { Sprite = pickupItem.Image, RelatedObject = pickupItem });
                    }

                    scale = 1f;
                    break;
                case ECompendiumCategory.Tokens:
                    stickers = new List<Sticker>();
                    foreach (PickupItemSetting pickupItem in Configuration.Items.Where(i => i.Type == EPickupItemType.FortuneCard && !i.DontDrop && i.Rarity != EItemRarity.DontDrop))
                    {
                        stickers.Add(new Sticker() { Sprite = pickupItem.Image, RelatedObject = pickupItem });
                    }

                    scale = 1.2f;
                    break;
                case ECompendiumCategory.Paws:
                    stickers = new List<Sticker>();
                    foreach (Gameplay.Fighters.Settings.FighterSetting pickupItem in Configuration.Fighters)
                    {
                        // One sticker per fighter, showing and linking that fighter's reward paw.
                        stickers.Add(new Sticker() { Sprite = pickupItem.RewardPaw.Image, RelatedObject = pickupItem.RewardPaw });
                    }

                    scale = 0.8f;
                    break;
            }

            // A category with no case above leaves stickers null, which hides the list instead of
            // initialising it.
            if (stickers != null)
            {
                StickerList.gameObject.SetActive(true);
                StickerList.Scale = scale;
                StickerList.Spacing = spacing;
                // The same Seed is passed for every category.
                StickerList.Init(stickers, Seed);
            }
            else
            {
                StickerList.gameObject.SetActive(false);
            }
        }
    }
}
