/*
 * Shows a popup with details of either a pickup item or an enemy. Each Init overload sets up one
 * mode, hides the other mode's widgets, clears the other mode's fields and hides the tooltip list.
 * The next Update then shows and fills that list from whichever of _item or _enemy is set.
 * Releasing submit, cancel or the item-details action on player 0, or the left or right mouse
 * button, deactivates the popup.
 */
using Gameplay.Enemies.Settings;
using Gameplay.Items.Data;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ItemDetailPopup : MonoBehaviour
    {
        public BigItemDisplay   ItemDisplay;
        public BigItemDisplay   UpgradedDisplay;
        public AnimatedUICharacter Enemy;
        public LayoutElement    EnemyPlaceHolder;
        public TooltipExplanationList TooltipExplanation;

        /// <summary>
        /// After an Init, at most one of _item and _enemy is non-null, and Update uses them to pick
        /// what the tooltip list explains.
        /// </summary>
        private PickupItemData _item;
        private EnemySetting _enemy;
        private TextMeshProUGUI _enemyDescription;

        public void Init(EnemySetting enemy, TextMeshProUGUI enemyDescription)
        {
            _item = null;
            _enemy = enemy;
            _enemyDescription = enemyDescription;
            Show(true);
            
            EnemyPlaceHolder.gameObject.SetActive(true);
            // Reserves layout width equal to the enemy's attack sprite rect, so a 64-pixel-wide
            // sprite gives minWidth 64.
            EnemyPlaceHolder.minWidth = enemy.GetAnimation(EAnimation.Attack, false).EnemySprite.rect.width;
            Enemy.gameObject.SetActive(true);
            Enemy.Init(enemy);
            
            ItemDisplay.gameObject.SetActive(false);
            UpgradedDisplay.gameObject.SetActive(false);

            // Hidden here so the next Update finds it not shown and fills it for this enemy.
            TooltipExplanation.Show(false);
        }
        public void Init(PickupItemData itemData, bool showUpgrade = false)
        {
            _item = itemData;
            _enemyDescription = null;
            _enemy = null;
            
            ItemDisplay.gameObject.SetActive(true);
            ItemDisplay.Init(itemData, false, false, false);
            
            EnemyPlaceHolder.gameObject.SetActive(false);
            Enemy.gameObject.SetActive(false);
            
            // The second display shows the item made by upgrading or crafting, only when asked for
            // and the item allows it.
            if (showUpgrade && _item.CanBeUpgradedOrCrafted())
            {
                UpgradedDisplay.Init(_item.GenerateUpdateOrCraftNextItem(), true, false, false);
                UpgradedDisplay.gameObject.SetActive(true);
            }
            else
            {
                UpgradedDisplay.gameObject.SetActive(false);
            }

            TooltipExplanation.Show(false);
            
            Show(true);
        }

        public void Update()
        {
            Player player = ReInput.players.GetPlayer(0);
            if (player.GetButtonUp(RewiredConsts.Action.UISubmit) || player.GetButtonUp(RewiredConsts.Action.UICancel) || player.GetButtonUp(RewiredConsts.Action.ShowItemDetails))
            {
                Show(false);
            }
            
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
            {
                Show(false);
            }

            // The IsShown check makes the fill run once per Init, and the enemy branch re-checks
            // it after this one may have shown the list.
            if (!TooltipExplanation.IsShown() && _item != null)
            {
                TooltipExplanation.Show(true);
                TooltipExplanation.Init(_item, ItemDisplay.DescriptionLabel);
            }
            if (!TooltipExplanation.IsShown() && _enemy != null)
            {
                TooltipExplanation.Show(true);
                TooltipExplanation.Init(_enemy, _enemyDescription);
            }
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }
        
        public bool IsShown()
        {
            // activeInHierarchy is false while a parent is inactive, even after Show(true).
            return gameObject.activeInHierarchy;
        }
    }
}
