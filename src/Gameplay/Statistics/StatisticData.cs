/*
 * Keeps game statistics in a table of scope by statistic type. SetStat records values only in the
 * Turn scope, and EndScope folds each narrower scope into the next wider one before zeroing it, so
 * totals move up from Turn toward Run. ShouldIncrement decides whether a type is a counter, whose
 * values are added, or a record, where the larger value is kept. Init or Load must run first so
 * that every scope and type exists, and Save and Load share one binary layout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Gameplay.Fighters;
using Gameplay.Fighters.Settings;
using Platforms;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Sirenix.Utilities;
using UI.Colors;
using UnityEngine;
using Utils;
using Application = UnityEngine.Device.Application;

namespace Gameplay.Statistics
{
    [Serializable]
    public class StatisticData
    {
        /// <summary>
        /// The outer key is the scope; the inner dictionary maps each statistic type to its value
        /// in that scope.
        /// </summary>
        public Dictionary<EStatisticScope, Dictionary<EStatisticType, double>> Statistics;

        public void Init()
        {
            Statistics = new Dictionary<EStatisticScope, Dictionary<EStatisticType, double>>();

            foreach (EStatisticScope scope in Enum.GetValues(typeof(EStatisticScope)))
            {
                var statDict = new Dictionary<EStatisticType, double>();
                Statistics.Add(scope, statDict);
                
                foreach (EStatisticType stat in Enum.GetValues(typeof(EStatisticType)))
                {
                    statDict.Add(stat, 0);
                    
                }
            }
        }

        /// <summary>
        /// The scope must already be present, which Init and Load ensure; a type missing from it
        /// reads as 0.
        /// </summary>
        public double GetStat(EStatisticType stat, EStatisticScope scope)
        {
            if (Statistics[scope].ContainsKey(stat))
                return Statistics[scope][stat];

            return 0;
        }

        /// <summary>
        /// Records into the Turn scope only. Example: with TotalBlockGained at 5,
        /// SetStat(TotalBlockGained, 3) gives 8. With HighestBlock at 5, SetStat(HighestBlock, 3)
        /// leaves it at 5 and SetStat(HighestBlock, 7) sets it to 7. A type not yet present is
        /// stored as given.
        /// </summary>
        public void SetStat(EStatisticType type, double value)
        {
            if (!Statistics[EStatisticScope.Turn].ContainsKey(type))
            {
                Statistics[EStatisticScope.Turn].Add(type, value);
                return;
            }
            
            if (ShouldIncrement(type))
            {
                Statistics[EStatisticScope.Turn][type] += value;
            }
            else
            {
                // Check how much we did this turn if higher we set it if not dont
                var currentStat = Statistics[EStatisticScope.Turn][type];
                if(value > currentStat)
                    Statistics[EStatisticScope.Turn][type] = value;
            }
        }

        /// <summary>
        /// Folds Turn into Fight and Fight into the scope after it.
        /// </summary>
        public void CollectStatistics()
        {
            EndScope(EStatisticScope.Fight);
        }

        /// <summary>
        /// Relies on EStatisticScope values being consecutive and ordered from Turn up to Run,
        /// since i + 1 must be the next wider scope.
        /// </summary>
        public void EndScope(EStatisticScope scopeToEnd)
        {
            // Goes from the narrowest scope upward, so a value just folded into a scope is carried
            // on in the same call. Example: EndScope(Fight) with a counter at 3 in Turn, 10 in
            // Fight and 20 in the next scope ends with 0, 0 and 33.
            for (var i = EStatisticScope.Turn; i <= scopeToEnd; i++)
            {
                foreach (EStatisticType stat in Enum.GetValues(typeof(EStatisticType)))
                {
                    // Run is the top scope and has nowhere to fold into, so its values are never
                    // carried up or reset here.
                    if (i < EStatisticScope.Run)
                    {
                        if (ShouldIncrement(stat))
                        {
                            Statistics[i + 1][stat] += Statistics[i][stat];
                        }
                        else
                        {
                            // Check what is higher, and set the higher one as the new scopes current stat
                            var newScopeStat = Statistics[i+1][stat];
                            var currentScopeStat = Statistics[i][stat];

                            if (currentScopeStat > newScopeStat)
                                Statistics[i+1][stat] = currentScopeStat;
                        }
                        // Zeroed after folding, so a second EndScope call doesn't add the same
                        // values again.
                        Statistics[i][stat] = 0;
                    } 
                }
            }
        }

        /// <summary>
        /// True for counters and false for record values kept as a maximum; any type not listed is
        /// treated as a counter.
        /// </summary>
        private bool ShouldIncrement(EStatisticType stat)
        {
            switch (stat)
            {
                case EStatisticType.EnemiesKilled:
                case EStatisticType.TotalAttackDamageDealt:
                case EStatisticType.TotalDamageAvoided:
                case EStatisticType.TotalSelfDamageDealt:
                case EStatisticType.TotalBlockGained:
                case EStatisticType.TotalStrengthGained:
                case EStatisticType.TotalDamageReflected:
                case EStatisticType.TotalAmountHealed:
                case EStatisticType.TotalTimeInSeconds:
                case EStatisticType.TotalCoinsGained:
                case EStatisticType.ItemsRerolled:
                case EStatisticType.TotalTimesWaterFilled:
                    return true;
                case EStatisticType.HighestBlock:
                case EStatisticType.HighestStrength:
                case EStatisticType.HighestCoinAmount:
                case EStatisticType.FloorReached:
                case EStatisticType.HighestItemUseCount:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Layout: the scope count, then for each scope its int key, its entry count, and that many
        /// pairs of int type and double value. Load reads the same order.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(Statistics.Count);
            foreach (var scope in Statistics)
            {
                writer.Write((int)scope.Key);
                writer.Write(scope.Value.Count);
                foreach (var stat in scope.Value)
                {
                    writer.Write((int)stat.Key);
                    writer.Write(stat.Value);
                }
            }
        }

        public void Load(BinaryReader reader, uint version)
        {
            Statistics = new Dictionary<EStatisticScope, Dictionary<EStatisticType, double>>();

            var statCount = reader.ReadInt32();
            for (var i = 0; i < statCount; i++)
            {
                // Keys are read as plain ints, so a value with no matching enum member is kept and
                // written back on Save. A scope or type that appears twice in the stream makes
                // Dictionary.Add throw.
                var stat = (EStatisticScope) reader.ReadInt32();
                var valueCount = reader.ReadInt32();
                var dict = new Dictionary<EStatisticType, double>();
                Statistics.Add(stat, dict);
                for (var n = 0; n < valueCount; n++)
                {
                    var innerStat = (EStatisticType) reader.ReadInt32();
                    var val = reader.ReadDouble();
                    dict.Add(innerStat, val);
                }
            }
            
            // Verify all scopes and stats to fill out empty ones for new added types
            foreach (EStatisticScope statisticScope in Enum.GetValues(typeof(EStatisticScope)))
            {
                // After this pass every scope holds every type, as after Init, and the loaded
                // values are kept.
                if (!Statistics.ContainsKey(statisticScope))
                {
                    Statistics.Add(statisticScope, new Dictionary<EStatisticType, double>());
                }

                foreach (EStatisticType statisticType in Enum.GetValues(typeof(EStatisticType)))
                {
                    if (!Statistics[statisticScope].ContainsKey(statisticType))
                    {
                        Statistics[statisticScope].Add(statisticType, 0);
                    }
                }
            }
        }
    }
}
