/*
 * Holds the starting setup for a run and builds its starting items and perks. GenerateDeck and
 * GeneratePerks each create a new System.Random and walk lists of StartItem entries. Each entry
 * decides through ShouldAddItem whether it spawns, and through GetItem produces either its fixed
 * item or a weighted random pick from the configured items that pass its filters. Everything both
 * methods return is flagged as a starting item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Abilities;
using Gameplay.Claws.Settings;
using Gameplay.Fighters.Settings;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Utils;
using Newtonsoft.Json;
using UnityEngine;
using Random = System.Random;

namespace Gameplay
{
    public class StartConfiguration : ScriptableObjectGUID
    {
        public bool UseAsDailyChallengeDeck;
        public List<FighterSetting> NotCompatibleFighters;
        public int MaxItemsPerRound;
        
        public float ClawTimer;
        public float ItemScale;

        public int ClawSlots;

        public int FluffCount;
        
        public List<StartItem> Items;
        public List<StartItem> CharacterSpecificItems;
        public List<StartCurrency> Currency;
        public List<ClawSetting> Claws;
        public List<StartItem> Perks;

        public ClawSetting DefaultClaw;
        
        /// <summary>
        /// Each entry rolls its spawn chance once. If the roll passes, Amount items are created,
        /// and a random-filter entry rolls a separate item for each copy. For example, Amount 3
        /// with RandomItemThatMeetsFilter can yield three different items, while a failed roll adds
        /// none. Character-specific entries follow the same rule when includeCharacterSpecificItems
        /// is true.
        /// </summary>
        public List<PickupItemData> GenerateDeck(bool includeCharacterSpecificItems = false)
        {
            Random rnd = new Random();
            var deck = new List<PickupItemData>();

            foreach (var startItem in Items)
            {
                if (!startItem.ShouldAddItem(rnd))
                {
                    continue;
                }

                for (int i = 0; i < startItem.Amount; i++)
                {
                    var item = startItem.GetItem(rnd);
                    deck.Add(item);
                }
            }

            if (includeCharacterSpecificItems)
            {
                foreach (var startItem in CharacterSpecificItems)
                {
                    if (!startItem.ShouldAddItem(rnd))
                    {
                        continue;
                    }

                    for (int i = 0; i < startItem.Amount; i++)
                    {
                        var item = startItem.GetItem(rnd);
                        deck.Add(item);
                    }
                }
            }
            
            foreach (var i in deck)
            {
                i.IsStartingItem = true;
            }
            
            return deck;
        }

        public List<PickupItemData> GeneratePerks()
        {
            var deck = new List<PickupItemData>();
            
            Random rnd = new Random();

            // With AllItems set, the Perks list is ignored and every perk in the configuration is
            // included, with three stacks for stackable perks and one otherwise.
            if (Platforms.Runtime.Configuration.AllItems)
            {
                var perks = Platforms.Runtime.Configuration.Items.Where(i => i.Type == EPickupItemType.Perk);

                foreach (var p in perks)
                {
                    var item = p.GenerateData();
                    if (p.IsStackable)
                    {
                        item.PerkCount = 3;
                    }
                    else
                    {
                        item.PerkCount = 1;
                    }
                
                    deck.Add(item);
                }
            }
            else
            {
                foreach (var startItem in Perks)
                {
                    if (!startItem.ShouldAddItem(rnd))
                    {
                        continue;
                    }

                    var item = startItem.GetItem(rnd);
                    // Unlike the deck, Amount here becomes the stack count of one perk, not a
                    // number of copies.
                    item.PerkCount = startItem.Amount;
                    deck.Add(item);
                }
            }

            foreach (var i in deck)
            {
                i.IsStartingItem = true;
            }

            return deck;
        }
    }
    
    [Serializable]
    public struct StartItem
    {
        public bool RandomItemThatMeetsFilter;
        public EffectTarget[] Filters;
        public PickupItemSetting Item;
        public int Amount;
        private bool NotRandom => !RandomItemThatMeetsFilter;
        public bool Upgraded;
        public bool CustomSpawnChance;
        public float SpawnChancePercentage;
        
        /// <summary>
        /// Candidates must be droppable, not locked, and match every filter. IsLocked counts a
        /// temporary unlock as unlocked. With an empty Filters array, All returns true, so only the
        /// first two tests apply. The pick is weighted by each candidate's drop probability.
        /// </summary>
        public PickupItemData GetItem(Random rnd)
        {
            if (RandomItemThatMeetsFilter)
            {
                var finalFilter = Filters;

                var candidates = Platforms.Runtime.Configuration.Items.Where(i => i.CanDrop(true) && !i.IsLocked && finalFilter.All(f => f.IsTarget(i))).ToList();

                var random = candidates.RandomItemProbability(b => b.CalculateDropProbability(true), rnd);

                return random.GenerateData(Upgraded);
            }

            return Item.GenerateData(Upgraded);
        }

        /// <summary>
        /// Entries without a custom chance always spawn. Otherwise NextDouble()*100 falls in
        /// [0,100), so a SpawnChancePercentage of 25 passes about one time in four and 100 always
        /// passes.
        /// </summary>
        public bool ShouldAddItem(Random rnd)
        {
            return !CustomSpawnChance || (rnd.NextDouble() * 100 <= SpawnChancePercentage);
        }
    }

}
