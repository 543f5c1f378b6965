/*
 * Fills a deck tab with a localized title and one or two labelled item sections, each handed to
 * the SwitchableItemList as a pair of a localization term and a list of items. The items come from
 * the caller, from a fighter's start configuration or from a fighter's generated reward items.
 * HasFinished always returns true, so the tab reports itself finished whenever it is asked.
 */
using System.Collections.Generic;
using Gameplay.Fighters.Settings;
using Gameplay.Items.Data;
using TMPro;
using UI.TabbedPopup;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI.TabbedPopup
{
    public class DeckTab : TabbedPopupWindowContent
    {
        public TextMeshProUGUI TitleLabel;
        public SwitchableItemList Items;

        public void Init(List<PickupItemData> items)
        {
            TitleLabel.text = LocaHelper.GetTranslation("MainScene/RewardScreen/DeckTitle");
            Items.Init(("MainScene/General/ItemsTitle", items));
        }
        
        /// <summary>
        /// Adds a perks section after the items section by passing two term and list pairs instead
        /// of one.
        /// </summary>
        public void Init(List<PickupItemData> items, List<PickupItemData> perks)
        {
            TitleLabel.text = LocaHelper.GetTranslation("MainScene/RewardScreen/DeckTitle");
            Items.Init(("MainScene/General/ItemsTitle", items), ("MainScene/General/PerksTitle", perks));
        }

        public override bool HasFinished()
        {
            return true;
        }

        public void InitFromStartDeck(FighterSetting fighter)
        {
            TitleLabel.text = LocaHelper.GetTranslation("MainScene/RewardScreen/DeckTitle");
            Items.Init(("MainScene/General/ItemsTitle", fighter.StartConfiguration.GenerateDeck(true)));
        }
        
        public void InitFromRewards(FighterSetting fighter)
        {
            TitleLabel.text = LocaHelper.GetTranslation("StartScene/RewardItemsTitle");
            // Unlike the other initializers it uses a start-scene title term and passes an empty
            // section term.
            Items.Init(("", fighter.GenerateRewardItems()));
        }
    }
}
