/*
 * Holds the state of one run: session basics, the player's items, claws and perks, currencies, tag
 * and material weights, map progress and a long set of numeric modifiers. InitFreshGame builds a
 * new run from Runtime.ActiveSaveSettings and the fighter's start configuration. Load restores a
 * run from a binary stream and then rebuilds Runtime.ActiveSaveSettings from what it read. Save
 * and Load share one field order behind a version header, and Load fills in defaults for fields
 * that older versions lacked. GetTopTags and GetPreferredMaterial cache their results and
 * recompute only when their change flags are set, and PostLoad finishes a restore, so it is called
 * after Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Gameplay.Claws.Data;
using Gameplay.Claws.Settings;
using Gameplay.Currencies;
using Gameplay.Difficulty;
using Gameplay.Fighters.Data;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Rooms.Data;
using Gameplay.Rooms.Settings;
using Gameplay.Statistics;
using Platforms;
using Platforms.Persistency;
using UnityEngine;
using Random = UnityEngine.Random;
using Utils;

namespace Gameplay
{
    public class GameData
    {
        /// <summary>
        /// Save writes this value first, and Load throws for any header greater than it, so it has
        /// to rise whenever the field order shared by Save and Load changes.
        /// </summary>
        public static readonly uint SaveVersion = 43;
        public static readonly uint LastVersionWithItemChange = 38;
        /// <summary>
        /// Load throws for any header below this, so only files with versions 20 through
        /// SaveVersion are read.
        /// </summary>
        public static readonly uint MinimumCompatibleVersion = 20;
        
        //basic session start data
        public int SaveSlot;
        /// <summary>
        /// InitFreshGame draws this from UnityEngine.Random rather than from the rng it receives;
        /// Save and Load persist it.
        /// </summary>
        public int Seed;
        public int DifficultyLevel;
        public EGameMode GameMode;
        
        /// <summary>
        /// Nothing in this class assigns this; it is only carried through Save and Load.
        /// </summary>
        public int CurrentRoomSeed;
        /// <summary>
        /// InitFreshGame derives this from the fighter's high scores. It has been saved since
        /// version 39, and Load recomputes it the same way for older files.
        /// </summary>
        public bool IsFirstRunWithThisCharacter;
        
        public double SavedRunTime;
        /// <summary>
        /// Total run time across sessions: 120 saved seconds plus 30 in this session give 150. Save
        /// writes this sum, and Load stores it back into SavedRunTime while resetting the session
        /// part to zero.
        /// </summary>
        public double RunTime => SavedRunTime + CurrentSessionRunTime;
        public StatisticData Statistics;
        
        //player data
        public List<PickupItemData> Items;
        public List<ClawData> Claws;
        public List<PickupItemData> Perks;
        /// <summary>
        /// Save writes this as a string (since version 41), and Load turns an absent or unparsable
        /// value into Guid.Empty.
        /// </summary>
        public Guid SavedOnDeviceGuid = Guid.Empty;
        
        /// <summary>
        /// Weights accumulated per material and per item tag; the highest weights drive
        /// GetPreferredMaterial and GetTopTags.
        /// </summary>
        public Dictionary<ItemMaterialSetting, int> MaterialPreference;
        public Dictionary<EItemTag, int> ItemTags;
        
        /// <summary>
        /// Caches for GetTopTags and GetPreferredMaterial, rebuilt when null or when the matching
        /// change flag is set.
        /// </summary>
        private List<EItemTag> _topTags;
        private ItemMaterialSetting _preferredMaterial;
        
        public MapData MapData;
        public FighterData Fighter;
        public ClawSetting DefaultClaw;
        public Dictionary<CurrencySetting, double> Currencies;
        public List<EMapType> VisitedMaps;
        public List<string> FoughtBosses;
        
        public double CurrentSessionRunTime;
        public double CurrentSessionStartTime;
        
        /// <summary>
        /// Code that changes ItemTags or MaterialPreference has to set these flags, or the cached
        /// top tags and preferred material stay as they were.
        /// </summary>
        public bool TagsChanged;
        public bool PreferredMaterialChanged;

        /// <summary>
        /// Neither Save nor Load touches these counters.
        /// </summary>
        public double CoinsAdded;
        public double CoinsRemoved;

        public bool HasExitedRun;
        public bool HasKilledEnemyThisFight;
        
        public PickupItemData LastUsedItem;

        public DifficultyData Difficulty;
        
        public int MaxRewardCount;
        public int MaxPerkChoiceCount;
        public int FluffSpawnCount;
        public int MaxItemsPerRound;
        /// <summary>
        /// Starts at 3 and is overwritten with the fighter's slot count in InitFreshGame, where it
        /// caps how many fighter claws are taken.
        /// </summary>
        public int MaxClawSlots = 3;
        public int RewardClawCount;
        public float ClawTimer;
        public float MagnetismMultiplier;
        public double CriticalChance;
        public double PriceReduction;
        public float ItemScale;
        public double CurrencyMultiplier;
        public int MaxPetSpots = 3;
        public double PetDamageMultiplier;
        public double DamageMultiplier;
        public double BlockMultiplier;
        public double CriticalDamageMultiplier;
        public double CriticalHealingMultiplier;
        public double HealingMultiplier;
        public double AdditionalPoison;
        public double EtherealStayChance;
        public double FrostDamageIncrease;
        public double SpikeDamageIncrease;
        public float FortuneMultiplier;
        
        public bool ClawTimerActive;
        public float MinimumWaterLevel;
        public bool HasRecuedHareLeQuinn;
        public bool HasDefeatedLastEnemy;
        public int LuckyChance;
        public bool MadeFortuneTokenDecision;
        public bool HasFortuneTokens;
        public double RareDropChanceIncrease;
        public bool HasEnteredSecretRoom;
        
        public float EnemyDamageIncrease;
        public float EnemyHealthIncrease;
        
        public float PropellerTime;
        public float DuplicationChance;

        /// <summary>
        /// Builds a flat, unsorted list from all fortune-card perks, repeating each card's tags
        /// once per stack. A card with PerkCount 2 and tags A, B contributes A, B, A, B. With no
        /// fortune cards the result is empty, and nothing is cached.
        /// </summary>
        public List<EItemTag> GetTopTagsFromFortuneCards()
        {
            var tags = new List<EItemTag>();
            
            var fortuneCards = Perks.Where(p => p.Setting.Type == EPickupItemType.FortuneCard).ToList();
            if (fortuneCards.Count > 0)
            {
                foreach (var card in fortuneCards)
                {
                    for (int i = 0; i < card.PerkCount; i++)
                    {
                        tags.AddRange(card.Setting.FortuneCardTags);
                    }
                }
            }

            return tags;
        }

        public List<EItemTag> GetTopTags()
        {
            // Recomputes only when nothing is cached yet or the tag weights were flagged as
            // changed.
            if (_topTags == null || TagsChanged)
            {
                var nonMaterialTags = ItemTags.Where(t => !IsMaterialTag(t.Key));
                // Sorts the non-material tags by weight ascending, keeps the last four and
                // reverses them so the heaviest comes first. Weights A=1, B=5, C=3, D=2, E=4 sort
                // to A, D, C, E, B; keeping the last four gives D, C, E, B, and the result is B,
                // E, C, D. With fewer than four tags, all of them are returned.
                _topTags = nonMaterialTags.OrderBy(t => t.Value).Select(i => i.Key).TakeLast(4).ToList();
                _topTags.Reverse();

                TagsChanged = false; //we have updated top tags, set flag to false
            }

            // The cached list instance itself is returned, so a caller that modifies it changes
            // what later calls see until the next rebuild.
            return _topTags;
        }

        public bool HasAnyTags(List<EItemTag> tagList)
        {
            // True when at least one listed tag has a weight of 1 or more. An empty list gives
            // false.
            return tagList.Any(t => ItemTags.ContainsKey(t) && ItemTags[t] >= 1);
        }

        /// <summary>
        /// These six tags count as materials. GetTopTags leaves them out, while materials are
        /// ranked separately through MaterialPreference.
        /// </summary>
        private bool IsMaterialTag(EItemTag tag)
        {
            if (tag == EItemTag.Plastic ||
                tag == EItemTag.Glass ||
                tag == EItemTag.Cloth ||
                tag == EItemTag.Metal ||
                tag == EItemTag.Wood ||
                tag == EItemTag.Ice)
            {
                return true;
            }

            return false;
        }

        public ItemMaterialSetting GetPreferredMaterial()
        {
            if (_preferredMaterial == null || PreferredMaterialChanged)
            {
                // Picks the material with the highest weight. OrderByDescending is stable, so on a
                // tie the entry enumerated first wins. An empty dictionary yields null, and
                // because null triggers a recompute, the lookup then repeats on every call.
                _preferredMaterial = MaterialPreference.OrderByDescending(m => m.Value).Select(i => i.Key)
                    .FirstOrDefault();
                PreferredMaterialChanged = false;
            }

            return _preferredMaterial;
        }
        
        /// <summary>
        /// Resets and rebuilds all run state for a new game from Runtime.ActiveSaveSettings. The
        /// rng argument drives only the choice and generation of the first map; start items come
        /// from a new unseeded System.Random.
        /// </summary>
        public void InitFreshGame(System.Random rng)
        {
            HasExitedRun = false;
            Difficulty = new DifficultyData();
            // Difficulty has to be initialised here because the start-item loop further down reads
            // Difficulty.StartItems.
            Difficulty.Init(Runtime.ActiveSaveSettings.DifficultyLevel);
            //set basic data
            DifficultyLevel = Runtime.ActiveSaveSettings.DifficultyLevel;
            Seed = Random.Range(int.MinValue, int.MaxValue);
            SaveSlot = Runtime.ActiveSaveSettings.SaveSlot;
            MadeFortuneTokenDecision = false;
            HasFortuneTokens = true;
            
            var fighter = Runtime.ActiveSaveSettings.Fighter.StartConfiguration;
            var deck = Runtime.ActiveSaveSettings.Deck;
            
            //init runtime data
            SavedRunTime = 0;
            CurrentSessionRunTime = 0;
            // Session time is measured from this timestamp; this class only resets
            // CurrentSessionRunTime and never advances it.
            CurrentSessionStartTime = Time.realtimeSinceStartupAsDouble;

            Currencies = new Dictionary<CurrencySetting, double>();
            Statistics = new StatisticData();
            Statistics.Init();
            FortuneMultiplier = 1;

            // Every configured currency gets a zero entry before the fighter's start currency is
            // granted further down.
            foreach (var currency in Runtime.Configuration.Currencies)
            {
                Currencies.Add(currency, 0);
            }
            
            GameMode = Runtime.ActiveSaveSettings.Mode;
            MaxRewardCount = 3;
            MaxPerkChoiceCount = 2;
            MaxPetSpots = 3;

            FluffSpawnCount = fighter.FluffCount;
            Claws = new List<ClawData>();
            // The empty Perks list is replaced later by deck.GeneratePerks. ItemTags has to exist
            // before the lucky paw and fighter tag weights are added.
            Perks = new List<PickupItemData>();
            ItemTags = new Dictionary<EItemTag, int>();
            MaterialPreference = new Dictionary<ItemMaterialSetting, int>();

            MaxItemsPerRound = fighter.MaxItemsPerRound;
            
            ClawTimer = fighter.ClawTimer;
            ItemScale = fighter.ItemScale;
            MaxClawSlots = fighter.ClawSlots;

            HasDefeatedLastEnemy = false;
            
            //add claws
            var clawCounter = 0;
            // Takes fighter claws in order up to MaxClawSlots. With 3 slots and 5 configured
            // claws, the first 3 are kept and the loop stops at the fourth.
            foreach (var claw in fighter.Claws)
            {
                clawCounter++;
                if (clawCounter <= MaxClawSlots)
                {
                    Claws.Add(claw.GenerateData());
                }
                else
                {
                    break;
                }
            }

            //add sigils
            Perks = deck.GeneratePerks();
            //add items
            Items = deck.GenerateDeck();
            //add character-specific items
            var itemRng = new System.Random();
            // Items has just been filled from the deck, which AddNewItem needs because it appends
            // to that list. Each character-specific entry decides through ShouldAddItem whether it
            // applies, then adds Amount items, each drawn separately by GetItem.
            if (fighter.CharacterSpecificItems != null)
            {
                foreach (var item in fighter.CharacterSpecificItems)
                {
                    if (item.ShouldAddItem(itemRng))
                    {
                        for (var n = 0; n < item.Amount; n++)
                        {
                            var newItem = item.GetItem(itemRng);
                            AddNewItem(newItem);
                        }
                    }
                }
            }
            //add difficulty specific items
            foreach (var item in Difficulty.StartItems)
            {
                // Difficulty start items follow the same rule: ShouldAddItem first, then Amount
                // separate draws.
                if (item.ShouldAddItem(itemRng))
                {
                    for (var n = 0; n < item.Amount; n++)
                    {
                        var newItem = item.GetItem(itemRng);
                        AddNewItem(newItem);
                    }
                }
            }
            
            //mark starting items
            foreach (var item in Items)
            {
                // This runs after the character and difficulty items were appended, so those are
                // flagged as starting items along with the deck.
                item.IsStartingItem = true;
            }
            //add start currency
            foreach (var curr in fighter.Currency)
            {
                // Start currency goes through Game.Instance.AddCurrency rather than being written
                // into Currencies directly.
                Game.Instance.AddCurrency(curr.Currency, curr.Amount);
            }
            
            //add fighter perk
            Fighter = Runtime.ActiveSaveSettings.Fighter.GenerateData();
            // The fighter's data is generated only here, after the items, so the fighter perk and
            // start tags below read from it.
            Fighter.CurrentSkin = Runtime.ActiveSaveSettings.Skin;
            // The fighter perk, and the extra perks below, are appended directly and bypass
            // AddNewPerk, so they are neither stacked nor counted as encounters.
            Perks.Add(Fighter.Setting.FighterPerk.GenerateData());
            
            //add transition perks
            if (Runtime.ActiveSaveSettings.ExtraPerks != null)
            {
                foreach (var p in Runtime.ActiveSaveSettings.ExtraPerks)
                {
                    Perks.Add(p.GenerateData());
                }
            }
            
            //add lucky paws
            if (Runtime.ActiveSaveSettings.LuckyPaws != null)
            {
                foreach (var lp in Runtime.ActiveSaveSettings.LuckyPaws)
                {
                    // Lucky paws go through AddNewPerk with forceAdd. Each one is counted as an
                    // encountered perk and appended as its own entry, even if the same setting is
                    // already present.
                    AddNewPerk(lp.GenerateData(),true);
                    foreach (var t in lp.Tags)
                    {
                        // Adds the tag's weight, creating the entry on first sight: a tag that
                        // weighs 2 and is seen twice ends at 4.
                        if (!ItemTags.TryAdd(t,PickupItemSetting.GetTagWeight(t)))
                        {
                            ItemTags[t] += PickupItemSetting.GetTagWeight(t);
                        }
                    }
                }
            }

            //add fighter tags
            foreach (var t in Fighter.Setting.StartTags)
            {
                // Fighter start tags accumulate the same way, on top of any weight the lucky paws
                // already gave them.
                if (!ItemTags.TryAdd(t,PickupItemSetting.GetTagWeight(t)))
                {
                    ItemTags[t] += PickupItemSetting.GetTagWeight(t);
                }
            }
            
            //add claws from fighter perk
            var bonusClaws = new List<ClawData>();
            // Scans every perk, including the fighter and lucky paw perks just added, and
            // generates one claw for each ReplaceClaw effect.
            foreach (var perk in Perks)
            {
                foreach (var effect in perk.Setting.SpecialPerkEffects)
                {
                    if (effect.SpecialEffect == ESpecialPerkEffect.ReplaceClaw)
                    {
                        bonusClaws.Add(effect.ClawReplacement.GenerateData());
                    }
                }
            }
            // Bonus claws overwrite existing claws by index, and any extra ones are appended. With
            // 2 claws and 3 replacements, slots 0 and 1 are replaced and a third claw is added;
            // this step does not compare against MaxClawSlots.
            for (var i = 0; i < bonusClaws.Count; i++)
            {
                if (i < Claws.Count)
                {
                    Claws[i] = bonusClaws[i];
                }
                else
                {
                    Claws.Add(bonusClaws[i]);
                }
            }
            
            DefaultClaw = fighter.DefaultClaw;
            
            //generate first room
            FoughtBosses = new List<string>();
            // The start map comes from GetNextMap with no previous map, empty histories and depth
            // 1. Its type goes into VisitedMaps before GenerateData receives that list.
            var startMapSetting = MapData.GetNextMap(null, new List<EMapType>(), new List<MapSetting>(), 1, rng);
            VisitedMaps = new List<EMapType> { startMapSetting.MapType };
            MapData = startMapSetting.GenerateData(rng, 1, VisitedMaps, new List<string>());

            //init fixed values
            PetDamageMultiplier = 1;
            DamageMultiplier = 1;
            RewardClawCount = 1;
            HasRecuedHareLeQuinn = false;
            LuckyChance = 20;
            
            // The run counts as the first with this character while the fighter's high scores show
            // no completed run.
            var highScores = Runtime.Progress.ProgressData.GetHighScores(Fighter.Setting);
            IsFirstRunWithThisCharacter = !highScores.HasCompletedARun();
        }

        public void AddNewItem(PickupItemData item)
        {
            // Appends with no stacking and no tag bookkeeping; Items has to exist already.
            Items.Add(item);
        }

        public void AddNewPerk(PickupItemData perk, bool forceAdd = false)
        {
            // The encounter count rises on every call, even when the perk is then ignored or its
            // stack is already full.
            Runtime.Progress.ProgressData.IncreaseEncounterCount(perk.Setting);
            var alreadyHasPerk = Perks.FirstOrDefault(i => i.Setting == perk.Setting);
            
            // Without forceAdd, a duplicate never becomes a new entry. A stackable perk gains one
            // stack while under its limit: with StackLimit 3, a count of 2 becomes 3 and a count
            // of 3 stays. A non-stackable duplicate is ignored.
            if (!forceAdd && alreadyHasPerk != null)
            {
                if (perk.Setting.IsStackable)
                {
                    if (!perk.Setting.HasStackLimit || alreadyHasPerk.PerkCount < perk.Setting.StackLimit)
                    {
                        alreadyHasPerk.PerkCount++;
                    }
                }
            }
            else
            {
                Perks.Add(perk);
            }
        }
        
        /// <summary>
        /// Writes the run as a flat binary record whose order Load mirrors field for field. Each
        /// collection is preceded by its count, enums are written as ints, and settings go through
        /// WriteSetting. A new field means appending a write here, reading it at the same position
        /// in Load behind a version check, and raising SaveVersion.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            writer.Write(SaveVersion);
            
            writer.Write(SaveSlot);
            writer.Write(Seed);
            writer.Write((int)GameMode);
            
            writer.Write(MaxRewardCount);
            writer.Write(MaxPerkChoiceCount);
            writer.Write(FluffSpawnCount);

            writer.Write(CurrentRoomSeed);
            
            writer.Write(Items.Count);
            foreach (var item in Items)
            {
                item.Save(writer);
            }
            writer.Write(Claws.Count);
            foreach (var claw in Claws)
            {
                claw.Save(writer);
            }
            writer.Write(Perks.Count);
            foreach (var perk in Perks)
            {
                perk.Save(writer);
            }
            MapData.Save(writer);
            Fighter.Save(writer);
            // Settings are stored through WriteSetting and resolved on load against the matching
            // list in Runtime.Configuration.
            writer.WriteSetting(DefaultClaw);
            
            //Save v6
            writer.Write(MaxClawSlots);
            writer.Write(MaxItemsPerRound);
            writer.Write(ClawTimer);
            writer.Write(MagnetismMultiplier);
            writer.Write(Currencies.Count);
            foreach (var kvp in Currencies)
            {
                writer.WriteSetting(kvp.Key);
                writer.Write(kvp.Value);
            }
            writer.Write(ItemScale);
            writer.Write(PriceReduction);
            writer.Write(CriticalChance);
            writer.Write(CurrencyMultiplier);
            writer.Write(MaxPetSpots);
            writer.Write(PetDamageMultiplier);
            writer.Write(DamageMultiplier);
            writer.Write(BlockMultiplier);
            
            //Save v8
            writer.Write(RewardClawCount);
            
            //Save v9
            Statistics.Save(writer);
            
            //Save v10
            writer.Write(ItemTags.Count);
            foreach (var kvp in ItemTags)
            {
                writer.Write((int)kvp.Key);
                writer.Write(kvp.Value);
            }
            writer.Write(MaterialPreference.Count);
            foreach (var kvp in MaterialPreference)
            {
                writer.WriteSetting(kvp.Key);
                writer.Write(kvp.Value);
            }
            
            //Save v11
            writer.Write(VisitedMaps.Count);
            foreach (var map in VisitedMaps)
            {
                writer.Write((int)map);
            }
            
            //Save v14
            writer.Write(FoughtBosses.Count);
            foreach (var bossId in FoughtBosses)
            {
                writer.Write(bossId);
            }
            
            //Save v16
            writer.Write(CriticalDamageMultiplier);
            
            //Save v17
            writer.Write(HasRecuedHareLeQuinn);
            
            //Save v18
            writer.Write(MinimumWaterLevel);
            
            //Save v20
            writer.Write(DifficultyLevel);
            
            //Save v21
            writer.Write(AdditionalPoison);
            
            //Save v24
            writer.Write(EtherealStayChance);
            writer.Write(CriticalHealingMultiplier);
            
            //Save v26
            writer.Write(FrostDamageIncrease);
            
            //Save v28
            writer.Write(FortuneMultiplier);
            
            //Save v29
            writer.Write(HasDefeatedLastEnemy);
            
            //Save v30
            writer.Write(LuckyChance);
            
            //Save v31
            writer.WriteSetting(Runtime.ActiveSaveSettings.Deck);
            // The deck written just before comes from Runtime.ActiveSaveSettings, since GameData
            // keeps no deck field; Load puts it back into the rebuilt settings.
            writer.Write(MadeFortuneTokenDecision);
            writer.Write(HasFortuneTokens);
            
            //Save v32
            writer.Write(RareDropChanceIncrease);
            
            //Save v33
            writer.Write(HasEnteredSecretRoom);
            
            //Save v34
            writer.Write(SpikeDamageIncrease);
            
            //Save v35
            writer.Write(EnemyDamageIncrease);
            writer.Write(EnemyHealthIncrease);
            
            //Save v36
            writer.Write(PropellerTime);

            //Save v37
            writer.Write(DuplicationChance);
            
            //Save v39
            writer.Write(IsFirstRunWithThisCharacter);
            
            //Save v40
            writer.Write(RunTime);
            
            //Save v41
            writer.Write(SavedOnDeviceGuid.ToString());
            
            //Save v42
            writer.Write(HealingMultiplier);
        }

        /// <summary>
        /// Reads the record written by Save, using the header to decide which trailing fields exist
        /// and supplying defaults for the rest. It overwrites all run state and ends by replacing
        /// Runtime.ActiveSaveSettings.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            var version = reader.ReadUInt32();
            var compat = MinimumCompatibleVersion;
            // Both checks throw a plain Exception before anything beyond the header is read, so
            // the fields keep their previous values.
            if (version < compat)
            {
                //not compatible with save
                throw new Exception("Save not compatible");
            }

            var save = SaveVersion;
            if (version > save)
            {
                //not compatible with save
                throw new Exception("Save not compatible");
            }
            
            SaveSlot = reader.ReadInt32();
            Seed = reader.ReadInt32();
            GameMode = (EGameMode)reader.ReadInt32();
            
            MaxRewardCount = reader.ReadInt32();
            MaxPerkChoiceCount = reader.ReadInt32();
            FluffSpawnCount = reader.ReadInt32();
            CurrentRoomSeed = reader.ReadInt32();
            
            Items = new List<PickupItemData>();
            var itemCount = reader.ReadInt32();
            for (var i = 0; i < itemCount; i++)
            {
                // Each element loader gets the file version so it can apply its own format rules.
                Items.Add(PickupItemData.Load(reader, version));
            }
            Claws = new List<ClawData>();
            itemCount = reader.ReadInt32();
            for (var i = 0; i < itemCount; i++)
            {
                Claws.Add(ClawData.Load(reader, version));
            }
            Perks = new List<PickupItemData>();
            itemCount = reader.ReadInt32();
            for (var i = 0; i < itemCount; i++)
            {
                Perks.Add(PickupItemData.Load(reader, version));
            }
            
            // Fighter has to be read here because the deck fallback for pre-32 files uses
            // Fighter.Setting.
            MapData = MapData.Load(reader, version);
            Fighter = FighterData.Load(reader, version);
            DefaultClaw = reader.ReadSetting<ClawSetting>(Runtime.Configuration.Claws);
            // Files older than version 23 hold an extra setting here and at two places below;
            // ReadEmptySetting consumes it so the reads after it stay aligned.
            if (version < 23)
            {
                reader.ReadEmptySetting();
            }
            MaxClawSlots = reader.ReadInt32();
            MaxItemsPerRound = reader.ReadInt32();
            ClawTimer = reader.ReadSingle();
            MagnetismMultiplier = reader.ReadSingle();
            
            //new in save version 6
            var currencyCount = reader.ReadInt32();
            Currencies = new Dictionary<CurrencySetting, double>();
            for (var i = 0; i < currencyCount; i++)
            {
                var currency = reader.ReadSetting<CurrencySetting>(Runtime.Configuration.Currencies);
                var amount = reader.ReadDouble();
                Currencies.Add(currency, amount);
            }

            if (version < 23)
            {
                reader.ReadEmptySetting();
            }

            ItemScale = reader.ReadSingle();
            PriceReduction = reader.ReadDouble();
            CriticalChance = reader.ReadDouble();
            CurrencyMultiplier = reader.ReadDouble();
            MaxPetSpots = reader.ReadInt32();
            PetDamageMultiplier = reader.ReadDouble();
            DamageMultiplier = reader.ReadDouble();
            BlockMultiplier = reader.ReadDouble();
            
            if (version < 23)
            {
                reader.ReadEmptySetting();
            }
            
            // new in save version 8
            RewardClawCount = reader.ReadInt32();
            
            // new in save version 9
            Statistics = new StatisticData();
            // Statistics has to be loaded before the run-time fallback near the end, which reads
            // its run total.
            Statistics.Load(reader, version);
            
            //new in save version 10
            ItemTags = new Dictionary<EItemTag, int>();
            var tagCount = reader.ReadInt32();
            for (var i1 = 0; i1 < tagCount; i1++)
            {
                var tag = (EItemTag)reader.ReadInt32();
                var weight = reader.ReadInt32();
                // Dictionary.Add throws on a duplicate key, so a repeated tag or material in the
                // stream aborts the load.
                ItemTags.Add(tag,weight);
            }

            MaterialPreference = new Dictionary<ItemMaterialSetting, int>();
            var materialCount = reader.ReadInt32();
            for (var i2 = 0; i2 < materialCount; i2++)
            {
                var material = reader.ReadSetting<ItemMaterialSetting>(Runtime.Configuration.ItemMaterials);
                var weight = reader.ReadInt32();
                MaterialPreference.Add(material, weight);
            }

            //new in save version 11
            VisitedMaps = new List<EMapType>();
            var mapCount = reader.ReadInt32();
            for (var i = 0; i < mapCount; i++)
            {
                var mapType = (EMapType)reader.ReadInt32();
                VisitedMaps.Add(mapType);
            }

            //new in save version 15
            FoughtBosses = new List<string>();
            // Each block from here on reads a field only when the header is at least the stated
            // version. Otherwise it assigns the value a run had before that field was saved, or
            // leaves the field untouched where no else is given.
            if (version >= 15)
            {
                var bossCount = reader.ReadInt32();
                for (var i = 0; i < bossCount; i++)
                {
                    FoughtBosses.Add(reader.ReadString());
                }
            }

            //new in save version 16
            if (version >= 16)
            {
                CriticalDamageMultiplier = reader.ReadDouble();
            }
            else
            {
                // Pre-16 runs get a critical damage factor of 1.5.
                CriticalDamageMultiplier = 1.5;
            }

            //new in save version 17
            if (version >= 17)
            {
                HasRecuedHareLeQuinn = reader.ReadBoolean();
            }
            
            //new in save version 18
            if (version >= 18)
            {
                MinimumWaterLevel = reader.ReadSingle();
            }
            
            //new in save version 20
            if (version >= 20)
            {
                DifficultyLevel = reader.ReadInt32();
            }
            else
            {
                DifficultyLevel = 0;
            }
            
            //new in save version 21
            if (version >= 21)
            {
                AdditionalPoison = reader.ReadDouble();
            }
            else
            {
                AdditionalPoison = 0;
            }
            
            //new in save version 24
            if (version >= 24)
            {
                EtherealStayChance = reader.ReadDouble();
                CriticalHealingMultiplier = reader.ReadDouble();
            }
            else
            {
                EtherealStayChance = 0;
                // Pre-24 runs get no ethereal stay chance and a critical healing factor of 2.
                CriticalHealingMultiplier = 2;
            }
            
            //new in save version 28
            if (version >= 28)
            {
                FrostDamageIncrease = reader.ReadDouble();
            }
            else
            {
                FrostDamageIncrease = 0;
            }

            // Files of version 25 and 26 hold an obsolete integer here that must be read and
            // discarded to stay aligned.
            if (version >= 25 && version < 27)
            {
                reader.ReadInt32(); //used to be MaxLuckyPaws - now removed
            }
            
            //new in save version 29
            if (version >= 29)
            {
                FortuneMultiplier = reader.ReadSingle();
            }
            else
            {
                FortuneMultiplier = 1;
            }
            //new in save version 30
            if (version >= 30)
            {
                HasDefeatedLastEnemy = reader.ReadBoolean();
            }
            else
            {
                HasDefeatedLastEnemy = false;
            }
            //new in save version 31
            if (version >= 31)
            {
                LuckyChance = reader.ReadInt32();
            }
            else
            {
                LuckyChance = 20;
            }
            
            // Pre-32 files stored no deck, so the fighter's start configuration stands in for it.
            var deck = Fighter.Setting.StartConfiguration;
            //new in save version 32
            if (version >= 32)
            {
                deck = reader.ReadSetting<StartConfiguration>(Runtime.Configuration.Decks);
                MadeFortuneTokenDecision = reader.ReadBoolean();
                HasFortuneTokens = reader.ReadBoolean();
                RareDropChanceIncrease = reader.ReadDouble();
            }
            else
            {
                // Pre-32 runs are treated as having made the fortune token decision, with tokens
                // available.
                MadeFortuneTokenDecision = true;
                HasFortuneTokens = true;
                RareDropChanceIncrease = 0;
            }
            
            //new in save version 33
            if (version >= 33)
            {
                HasEnteredSecretRoom = reader.ReadBoolean();
            }
            else
            {
                HasEnteredSecretRoom = false;
            }
            
            //new in save version 34
            if (version >= 34)
            {
                SpikeDamageIncrease = reader.ReadDouble();
            }
            else
            {
                SpikeDamageIncrease = 0;
            }
            
            //new in save version 35
            if (version >= 35)
            {
                EnemyDamageIncrease = reader.ReadSingle();
                EnemyHealthIncrease = reader.ReadSingle();
            }
            else
            {
                EnemyDamageIncrease = 0;
                EnemyHealthIncrease = 0;
            }
            
            //new in save version 36
            PropellerTime = 6;
            // The default is assigned first and overwritten only when the file holds the value;
            // DuplicationChance below follows the same pattern.
            if (version >= 36)
            {
                PropellerTime = reader.ReadSingle();
            }
            
            //new in save version 37
            DuplicationChance = 0;
            if (version >= 37)
            {
                DuplicationChance = reader.ReadSingle();
            }
            
            //new in save version 39
            if (version >= 39)
            {
                IsFirstRunWithThisCharacter = reader.ReadBoolean();
            }
            else
            {
                IsFirstRunWithThisCharacter = true;
                // Both guards keep this fallback at true when the fighter or progress data, or the
                // high scores, are missing.
                if (Fighter != null && Runtime.Progress != null)
                {
                    var highScores = Runtime.Progress.ProgressData.GetHighScores(Fighter.Setting);
                    if (highScores != null)
                    {
                        IsFirstRunWithThisCharacter = !highScores.HasCompletedARun();
                    }
                }
            }
            
            //new in save version 40
            if (version >= 40)
            {
                SavedRunTime = reader.ReadDouble();
            }
            else
            {
                // Pre-40 files have no stored run time, so the run-scoped total-seconds statistic
                // is used instead.
                SavedRunTime = Statistics.GetStat(EStatisticType.TotalTimeInSeconds, EStatisticScope.Run);
            }
            //new in save version 41
            if (version >= 41)
            {
                var savedGuidStr = reader.ReadString();
                // TryParse turns an empty or malformed string into Guid.Empty instead of throwing.
                SavedOnDeviceGuid = Guid.TryParse(savedGuidStr, out var guid) ? guid : Guid.Empty;
            }
            else
            {
                SavedOnDeviceGuid = Guid.Empty;
            }
            
            //new in save version 42
            if(version >= 42)
            {
                HealingMultiplier = reader.ReadDouble();
            }
            else
            {
                HealingMultiplier = 1;
            }
            
            // A loaded run starts a new session, so RunTime continues from SavedRunTime.
            CurrentSessionStartTime = Time.realtimeSinceStartupAsDouble;
            CurrentSessionRunTime = 0;
            
            //set runtime data
            Difficulty = new DifficultyData();
            Difficulty.Init(DifficultyLevel);

            // Rebuilds the active settings so the rest of the game sees the loaded slot, fighter,
            // skin, deck, mode and difficulty. Lucky paws are recovered from perks of type
            // LuckyPaw, and ExtraPerks is left unset.
            Runtime.ActiveSaveSettings = new SaveSettings
            {
                SaveSlot = SaveSlot,
                Fighter = Fighter.Setting,
                Skin = Fighter.CurrentSkin,
                Deck = deck,
                Mode = GameMode,
                DifficultyLevel = DifficultyLevel,
                LuckyPaws = Perks.Where(p=>p.Setting.Type == EPickupItemType.LuckyPaw).Select(p=>p.Setting).ToList()
            };
            Difficulty.Init(DifficultyLevel);
            HasExitedRun = false;
        }

        /// <summary>
        /// Call after Load; it asks the restored map to generate its exit nodes.
        /// </summary>
        public void PostLoad()
        {
            MapData.GenerateExitNodes();
        }
    }
}
