/*
 * Builds the rows of a scrolling statistics list for the current run. Init calls
 * FillStatisticList, which clears the item parent except ListBackground and then adds rows in a
 * fixed order. The first row pairs a translated label with the difficulty level as text. Each
 * later row is a statistic read at run scope from Game.Instance.Data. Show only toggles visibility
 * and does not rebuild the rows.
 */
using System;
using Gameplay;
using Gameplay.Statistics;
using TMPro;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

namespace UI
{
    public class StatistcItemList : ScrollingList
    {
        public GameObject ListBackground;
        public RectTransform ItemListParent;

        public StatisticItem ItemPrefab;
        
        private TextMeshProUGUI _label;
        public void Init()
        {
            FillStatisticList();
        }

        private void FillStatisticList()
        {
            // Runs before any row is added, so a repeated Init starts from a parent holding only
            // ListBackground apart from what this call leaves.
            ItemListParent.DestroyAllChildrenExceptOne(ListBackground);
  
            // Uses the string overload because the difficulty level is not a statistic type.
            AddStatistic(LocaHelper.GetTranslation("MainScene/GameOverScreen/DebtLevel"), Game.Instance.Data.DifficultyLevel.ToCompactNumberString());
            // Rows show in call order, since each new instance becomes the parent's last child.
            AddStatistic(EStatisticType.FloorReached);
            AddStatistic(EStatisticType.EnemiesKilled);
            AddStatistic(EStatisticType.TotalAttackDamageDealt);
            AddStatistic(EStatisticType.TotalSelfDamageDealt);
            AddStatistic(EStatisticType.TotalDamageAvoided);
            AddStatistic(EStatisticType.TotalDamageReflected); 
            AddStatistic(EStatisticType.TotalAmountHealed); 
            AddStatistic(EStatisticType.TotalBlockGained); 
            AddStatistic(EStatisticType.HighestBlock); 
            AddStatistic(EStatisticType.TotalStrengthGained); 
            AddStatistic(EStatisticType.HighestStrength);
            AddStatistic(EStatisticType.TotalCoinsGained);
            AddStatistic(EStatisticType.HighestCoinAmount);
            
            return;

            string TimeFormatter(double value)
            {
                var ts = TimeSpan.FromSeconds(value);
                return $"{ts.TotalHours:F0}h {ts.Minutes}m {ts.Seconds}s";
            }
        }
        
        /// <summary>
        /// A null formatter is passed on unchanged, so the item chooses its own formatting.
        /// </summary>
        private void AddStatistic(EStatisticType stat, Func<double, string> formatter = null)
        {
            var statisticItem = Instantiate(ItemPrefab, ItemListParent);
            double amount = Game.Instance.Data.Statistics.GetStat(stat, EStatisticScope.Run);
            statisticItem.Init(stat, amount, formatter);
        }

        /// <summary>
        /// The value arrives already formatted and is shown as given.
        /// </summary>
        private void AddStatistic(string statName, string value)
        {
            var statisticItem = Instantiate(ItemPrefab, ItemListParent);

            statisticItem.Init(statName, value);
        }
        
        /// <summary>
        /// Only sets the object active or inactive; existing rows stay as built.
        /// </summary>
        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
