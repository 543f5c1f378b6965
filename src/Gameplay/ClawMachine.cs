/*
 * Runs the claw-machine phase of a room: it builds the box, keeps a draw pile of item data, spawns
 * item objects into the box, lines up one claw per round, and turns player or enemy grabs into
 * collected-item records and ability uses. Item data moves between three lists: a copy of the
 * deck, a spawnable queue drawn from the front, and a reusable pool whose entries wait out a
 * cooldown before SpawnItems can draw them again. StartTurn has to run before CollectItems,
 * because it builds the claw list that GetNextClaw indexes by the round counter;
 * IncreaseRoundCount advances that counter and IsTurnOver compares it against the claw count.
 * Update reads the drop and skip controls every frame and FixedUpdate moves the claw, and both
 * share the _playerInputAllowed flag and a 0.1 second pause after any popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Abilities;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Boxes;
using Gameplay.Boxes.Settings;
using Gameplay.Claws;
using Gameplay.Claws.Data;
using Gameplay.Claws.Settings;
using Gameplay.Combatants;
using Gameplay.Enemies;
using Gameplay.Enemies.Settings;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Liquid.Settings;
using Gameplay.Rooms;
using Gameplay.Rooms.Settings;
using Gameplay.Statistics;
using Platforms;
using static Platforms.Runtime;
using Rewired;
using UI;
using UnityEngine;
using Utils;

namespace Gameplay
{
    /// <summary>
    /// Scene component that owns the box, the item objects inside it and the claws of the current
    /// turn, and keeps the per-turn counters that other code reads after each grab.
    /// </summary>
    public class ClawMachine : MonoBehaviour
    {
        /// <summary>
        /// Rewired action ids. HandleClawMovement passes them to Player.GetAxis and GetButton, and
        /// HandlePlayerInput passes them to GetButtonDown.
        /// </summary>
        private const int AnalogAxisAction = 23;
        private const int MoveRightAction = 8;
        private const int MoveLeftAction = 7;
        private const int DropClawAction = 24;

        /// <summary>
        /// Created by Init through the box setting's CreateBox and destroyed by CleanUp. It
        /// supplies the claw and item spawn points, the drop-zone counts and the water level.
        /// </summary>
        [HideInInspector] public ClawMachineBox ClawMachineBox;
        [HideInInspector] public Claw CurrentClaw;
        /// <summary>
        /// Every item object currently in the box. TryToSpawnItem and AddItemsAtPosition add to it,
        /// and pickups and removals take items out. DestroyCurrentItems replaces it with a new
        /// list, so it is non-null after Init.
        /// </summary>
        [HideInInspector] public List<PickupItem> CurrentItems;

        /// <summary>
        /// Shown only while the claw timer option is on and the room is a combat room.
        /// HandlePlayerInput hides it and fills it to 100% at the start of every frame, then shows
        /// it again only on the timed path.
        /// </summary>
        public ClawTimer ClawTimer;
        public ClawTimer PropellerClawTimer;
        public CollectedItemDisplay CollectedItemDisplay;
        public ItemDeckDisplay DeckDisplay;
        public ItemDeckDisplay PerkDisplay;
        
        public Transform ClawMachineButtonParent;
        public ExposedButton LeftButton;
        public ExposedButton RightButton;
        public ExposedButton DropButton;
        public ExposedButton SkipTurnButton;
        
        /// <summary>
        /// StartTurn resets these to zero. OnPickedUp and UseEnemyClaw fill them, and UseEnemyClaw
        /// overwrites them with the enemy's counts rather than adding to them.
        /// </summary>
        internal int NumberOfItemsThisTurn;
        internal int CollectedFluffThisTurn;
        internal int HauntedItemsCollectedThisTurn;
        /// <summary>
        /// Set only at the first combat item of each grab. StartTurn does not reset it.
        /// </summary>
        internal int IdenticalCollectedItemCount;
        
        private ClawMachineBoxSetting _clawMachineBoxSetting;
        private List<ClawData> _claws;
        /// <summary>
        /// _deck is Init's copy of the deck and is read only by ReshuffleDeck. _spawnableItems is
        /// the queue SpawnItems draws from the front of. _reusableItems holds collected or removed
        /// data until its Cooldown reaches zero.
        /// </summary>
        private List<PickupItemData> _deck, _spawnableItems, _reusableItems;

        /// <summary>
        /// One Claw per round of the current turn, built by InitUpcomingClaws and indexed by
        /// _roundCounter.
        /// </summary>
        [HideInInspector] private List<Claw> UpcomingClawList;
        
        private System.Random _randomGenerator;
        private bool _playerInputAllowed;

        /// <summary>
        /// Init sets _maxRounds from the base claw list, but InitUpcomingClaws overwrites it with
        /// the number of claws actually built for the turn.
        /// </summary>
        private int _maxRounds, _roundCounter;

        /// <summary>
        /// _isFirstItem marks the first combat item of the whole turn, for the UseFirstItemTwice
        /// perk. _isFirstItemThisClaw marks the first combat item of one grab, which decides when
        /// the drop-zone counts are taken.
        /// </summary>
        private bool _playerActionFinished, _isFirstItem, _spawnFluff;

        private float _remainingClawTime;

        private bool _hasItemLimit;

        private bool _hasCancelled;

        private bool _isFirstItemThisClaw;
        private ClawData _replacementClaw;
        private bool _replaceNextClaw;
        /// <summary>
        /// True until the first deck spawn finishes. While it is true, TryToSpawnItem does not
        /// report added items to the dungeon.
        /// </summary>
        private bool _isInitialSpawn;
        /// <summary>
        /// Real time of the last frame a popup was shown. Movement and button handling are skipped
        /// for 0.1 seconds after it, so a click that closes a popup does not also move or drop the
        /// claw.
        /// </summary>
        private double _lastPopupTime;
        /// <summary>
        /// Applied once at the next StartTurn, then cleared.
        /// </summary>
        private LiquidSetting _defaultLiquid;
        /// <summary>
        /// Claws queued by AddClawNextTurn. The next InitUpcomingClaws consumes and clears them, so
        /// each addition lasts one turn.
        /// </summary>
        private List<ClawData> _clawsToAdd;
        /// <summary>
        /// One-shot override that the next UseEnemyClaw consumes.
        /// </summary>
        private ClawSetting _nextEnemyClaw;
        /// <summary>
        /// The round counter is zero-based. With 3 claws, rounds 0 and 1 are not last, and round 2
        /// is last because 2 &gt;= 3 - 1.
        /// </summary>
        public bool LastRound => _roundCounter >= _maxRounds - 1;

        /// <summary>
        /// Resets the machine for a new room. CleanUp runs first to destroy any box, claw and items
        /// left from before. The deck list is copied, so draws never change the caller's list, but
        /// the item data objects are shared, so cooldown changes show in both.
        /// </summary>
        public void Init(ClawMachineBoxSetting clawMachineBox,
                         List<ClawData> claws,
                         List<PickupItemData> deck,
                         bool itemLimit = true,
                         bool spawnFluff = true,
                         LiquidSetting defaultLiquid = null)
        {
            CleanUp();
            _randomGenerator = new System.Random();
            
            _clawMachineBoxSetting = clawMachineBox;
            _claws = claws;
            _deck = new List<PickupItemData>(deck);
            _spawnableItems = new List<PickupItemData>();
            _reusableItems = new List<PickupItemData>();
            
            // Must follow the creation of _randomGenerator, which the shuffle uses, and of the
            // empty spawnable list it fills.
            ReshuffleDeck();

            _spawnFluff = spawnFluff;
            _hasItemLimit = itemLimit;
            _roundCounter = 0;
            // Provisional. InitUpcomingClaws recomputes this when the turn's claws are built.
            _maxRounds = _claws.Count;
            _isFirstItem = true;
            ClawMachineBox = _clawMachineBoxSetting.CreateBox(this);
            CollectedItemDisplay.CleanUp();
            _playerInputAllowed = false;
            ClawTimer.gameObject.SetActive(false);
            _isFirstItemThisClaw = true;
            _replaceNextClaw = false;
            _isInitialSpawn = true;
            _defaultLiquid = defaultLiquid;
            _clawsToAdd = new List<ClawData>();
            _nextEnemyClaw = null;
            
            DeckDisplay.Init(Game.Instance.Data.Items);
            PerkDisplay.Init(Game.Instance.Data.Perks);
            CollectedItemDisplay.Init();
            PropellerClawTimer.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Appends the whole deck to the spawnable queue and shuffles the result, so any entries
        /// already queued are mixed in. Only Init calls it.
        /// </summary>
        private void ReshuffleDeck()
        {
            foreach (var data in _deck)
            {
                _spawnableItems.Add(data);
            }
    
            _spawnableItems.Shuffle(_randomGenerator);
        }

        /// <summary>
        /// Coroutine that yields once. The replacement data is generated now, and the next
        /// InitUpcomingClaws uses it for the first claw of the turn, because the flag is still set
        /// when the loop reaches index 0 and is cleared right after.
        /// </summary>
        public IEnumerator ReplaceNextClaw(ClawSetting claw)
        {
            _replaceNextClaw = true;
            _replacementClaw = claw.GenerateData();
            yield return true;
        }

        /// <summary>
        /// The claw is appended after the turn's other claws in the next InitUpcomingClaws, which
        /// adds one round to that turn only.
        /// </summary>
        public IEnumerator AddClawNextTurn(ClawSetting claw)
        {
            _clawsToAdd.Add(claw.GenerateData());
            yield return true;
        }

        /// <summary>
        /// Stored setting, consumed by the next UseEnemyClaw.
        /// </summary>
        public void SetNextEnemyClaw(ClawSetting claw)
        {
            _nextEnemyClaw = claw;
        }

        /// <summary>
        /// Builds the claw objects for the turn and places them in the box. Slots come from the
        /// box's spawn points, and any claws beyond those slots wait at the reserve point. For
        /// example, 2 base claws plus 1 added claw with 2 spawn points puts the third claw at the
        /// reserve point.
        /// </summary>
        private void InitUpcomingClaws()
        {
            UpcomingClawList = new List<Claw>();

            // Copied so the perk branch can clear it without touching _claws.
            List<ClawData> usedClaws = new List<ClawData>(_claws);

            // In combat rooms with the RandomizedClaws perk, the base claws are thrown away and
            // replaced by random unlocked claws that the player can use. Claws added for next turn
            // are still appended afterwards.
            if (Game.HasSpecialPerk(ESpecialPerkEffect.RandomizedClaws) && Game.GetCurrentRoom().IsCombat())
            {
                usedClaws.Clear();
                List<ClawSetting> useableClaws = Configuration.Claws.Where(c => !c.IsLocked && c.CanBeUsedByPlayer).ToList();
                // Next(1, 4) excludes the upper bound, so the turn gets 1, 2 or 3 random claws,
                // and the same claw setting can be picked more than once.
                int targetCount = _randomGenerator.Next(1, 4);
                for (int i = 0; i < targetCount; i++)
                {
                    usedClaws.Add(useableClaws.RandomItem(_randomGenerator).GenerateData());
                }
            }
            
            usedClaws.AddRange(_clawsToAdd);
            _clawsToAdd.Clear();
            
            // The round limit follows the claws actually built, so added or randomized claws
            // change how many rounds the turn lasts.
            _maxRounds = usedClaws.Count;
            
            for (int i = 0; i < usedClaws.Count; i++)
            {
                Claw claw = null;
                if (_replaceNextClaw)
                {
                    claw = _replacementClaw.CreateClaw(this);
                    _replaceNextClaw = false;
                }
                else
                {
                    claw = usedClaws[i].CreateClaw(this);
                }
                
                UpcomingClawList.Add(claw);

                if (i < ClawMachineBox.ClawSpawnPoints.Length)
                {
                    Vector3 pos = ClawMachineBox.ClawSpawnPoints[i].position;
                    claw.transform.position = pos;
                }
                else
                {
                    Vector3 pos = ClawMachineBox.ClawReserveSpawnPoint.position;
                    claw.transform.position = pos;
                }
            }
        }

        /// <summary>
        /// Moves the queue forward one step. The claw for the current round goes to the start
        /// position, and each later claw moves into the spawn slot one before its position in the
        /// remaining queue. For example, in round 1 of 3 claws, claw 1 goes to the start and claw 2
        /// goes to slot 0. The items in the box are told about the new claw, then the coroutine
        /// waits for the movement to finish.
        /// </summary>
        private IEnumerator GetNextClaw()
        {
            int index = 0;
            
            for (int i = _roundCounter; i < UpcomingClawList.Count; i++)
            {
                if (index == 0)
                {
                    StartCoroutine(UpcomingClawList[i].MoveToStartPosition());
                }
                else
                {
                    StartCoroutine(UpcomingClawList[i].MoveToSpawnPosition(index-1));
                }

                index++;
            }
            
            CurrentClaw = UpcomingClawList[_roundCounter];

            foreach (PickupItem item in CurrentItems)
            {
                item.OnClawChanged(CurrentClaw);
            }

            // Checks every claw in the list, including ones used in earlier rounds, so each claw
            // has to report SpawnMovementDone.
            while (UpcomingClawList.Any(c => !c.SpawnMovementDone))
            {
                yield return true;
            }
        }

        /// <summary>
        /// Starts a turn: restores normal downward 2D gravity, resets the turn counters, builds the
        /// claws, applies a pending default liquid, then spawns up to MaxItemsPerRound items.
        /// </summary>
        public IEnumerator StartTurn()
        {
            Physics2D.gravity = new Vector2(0, -9.81f);
            _isFirstItem = true;
            PropellerClawTimer.gameObject.SetActive(false);
            _isFirstItemThisClaw = true;
            NumberOfItemsThisTurn = 0;
            _roundCounter = 0;
            CollectedFluffThisTurn = 0;
            HauntedItemsCollectedThisTurn = 0;
            _hasCancelled = false;
            InitUpcomingClaws();
            
            if (_defaultLiquid != null)
            {
                // Nested yields make the liquid change and the water-level change finish before
                // any item spawns.
                yield return ClawMachineBox.WaterLevel.ChangeLiquid(_defaultLiquid);
                yield return ClawMachineBox.WaterLevel.ChangeWaterLevel(null, 1, _randomGenerator);
                _defaultLiquid = null;
            }
            
            yield return SpawnItems(Game.Instance.Data.MaxItemsPerRound);

            // Cooldowns drop after the spawn has already filtered on them. An item put back with
            // cooldown 2 sits out two turn starts (2, then 1) and can be drawn at the third. An
            // item put back with cooldown 0 can be drawn at the next turn start.
            foreach (PickupItemData data in _reusableItems)
            {
                if (data.Cooldown > 0)
                {
                    data.Cooldown--;
                }
            }
        }

        /// <summary>
        /// Yields one frame and does nothing else. CancelTurn starts it.
        /// </summary>
        public IEnumerator EndTurn()
        {
            yield return true;
        }

        /// <summary>
        /// Ends the turn early. It destroys the claws from the current round onward and the current
        /// claw, then clears the list. Setting _playerActionFinished lets a waiting CollectItems
        /// loop exit, and _hasCancelled makes any later CollectItems call this turn return at once.
        /// </summary>
        public void CancelTurn()
        {
            if (UpcomingClawList != null)
            {
                for (int i = _roundCounter; i < UpcomingClawList.Count; i++)
                {
                    if (UpcomingClawList[i].gameObject != null)
                    {
                        Destroy(UpcomingClawList[i].gameObject);
                    }
                }
            }
            
            if (CurrentClaw != null)
            {
                Destroy(CurrentClaw.gameObject);
            }

            CurrentClaw = null;
            UpcomingClawList?.Clear();
            StartCoroutine(EndTurn());
            _playerActionFinished = true;
            _playerInputAllowed = false;
            _hasCancelled = true;
        }

        /// <summary>
        /// One round of player play. It brings in the next claw, enables input and refills the claw
        /// time, then waits until the claw reports its action finished, the room ends, or the turn
        /// is cancelled.
        /// </summary>
        public IEnumerator CollectItems()
        {
            if (!_hasCancelled)
            {
                // When a Turn is over, we move other Claws down or respawn them, so we have to wait some time before we can move the claw again.
                yield return GetNextClaw();
                // These are set only after the claws have finished moving, so the player cannot
                // steer or drop a claw that is still travelling to its start.
                _playerActionFinished = false;
                _playerInputAllowed = true;
                _remainingClawTime = Game.Instance.Data.ClawTimer;
                ClawTimer.gameObject.SetActive(Game.Instance.Data.ClawTimerActive && Game.Instance.Dungeon.CurrentRoom.Setting.IsCombat());

                while (!_playerActionFinished && !Game.Instance.Dungeon.HasFinishedRoom() && !_hasCancelled)
                {
                    yield return true;
                }

                RoomSetting room = Game.Instance.Dungeon.CurrentRoom.Setting;
                // In Healing and MysteryClawMachine rooms, the last round also waits for the
                // collected-item display to empty, then one more second before control returns.
                if (room.RoomType is EMapTileType.Healing or EMapTileType.MysteryClawMachine)
                {
                    // If this is the last round we have to wait until all items are collected
                    if (_roundCounter >= _maxRounds - 1)
                    {
                        while (CollectedItemDisplay.HasItemsLeft() && !Game.Instance.Dungeon.HasFinishedRoom())
                        {
                            yield return true;
                        }
                        yield return new WaitForSeconds(1f);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when there is no current claw, for example after CancelTurn has set it to
        /// null.
        /// </summary>
        public IEnumerator DespawnClaw()
        {
            if (CurrentClaw != null)
            {
                yield return CurrentClaw.Despawn();
            }
        }

        public void IncreaseRoundCount()
        {
            _roundCounter++;
        }

        /// <summary>
        /// Becomes true once the counter reaches the claw count. With 3 claws, the third
        /// IncreaseRoundCount makes the counter 3, and the turn is over.
        /// </summary>
        public bool IsTurnOver()
        {
            if (_roundCounter >= _maxRounds)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// When addToSpawnList is true, the data goes back to the reusable pool with its Cooldown
        /// left as it is, unlike OnPickedUp, which resets the cooldown.
        /// </summary>
        public void RemoveItem(PickupItem item, bool addToSpawnList)
        {
            CurrentItems.Remove(item);
            
            if (addToSpawnList)
            {
                _reusableItems.Add(item.Data);
            }
        }

        /// <summary>
        /// Handles one item the player's claw has picked up. The encounter count and the fluff and
        /// haunted triggers run for every item. Filler items are used at once and mystery items
        /// that cannot be collected just vanish; neither reaches the collected display. Every other
        /// item becomes a CollectedItemData, may return to the reusable pool, and, if it is a
        /// combat item, gets its use count computed before it is added to the display.
        /// </summary>
        public void OnPickedUp(PickupItem pickupItem)
        {
            ProgressData.IncreaseEncounterCount(pickupItem.Data.Setting);
            
            if (pickupItem.Data.Setting.Group == EItemGroup.Fluff)
            {
                CollectedFluffThisTurn++;
                StartCoroutine(Combatant.ExecuteStatusEffectsOnAll(AbilityTriggerType.OnFluffCollected, _randomGenerator));
            }

            if (pickupItem.Data.HasEffect(Configuration.HauntedEffect))
            {
                HauntedItemsCollectedThisTurn++;
                StartCoroutine(Combatant.ExecuteStatusEffectsOnAll(AbilityTriggerType.OnHauntedItemsCollected, _randomGenerator));
            }
            
            if (pickupItem.Data.Setting.Type == EPickupItemType.Filler)
            {
                CurrentItems.Remove(pickupItem);
                StartCoroutine(Game.Instance.Dungeon.Fighter.UseFillerItem(pickupItem.Data, _randomGenerator));
                return;
            }

            if (pickupItem.Data.Setting.Type == EPickupItemType.Mystery && !pickupItem.Data.Setting.CanBeCollected)
            {
                CurrentItems.Remove(pickupItem);
                return;
            }

            // Secret door items become a perk and then carry on through the normal collection path
            // below.
            if (pickupItem.Data.Setting.Type == EPickupItemType.SecretDoorItem)
            {
                Game.Instance.AddNewPerk(pickupItem.Data);
            }
            

            CollectedItemData data = new CollectedItemData(pickupItem.Data);

            // Ethereal items stay only when a roll from 0 to 100 is at or below
            // EtherealStayChance. With a stay chance of 30, a roll of 0.5 gives 50 > 30 and the
            // item is removed, while a roll of 0.2 gives 20 and the item stays.
            bool removed = pickupItem.Data.Setting.Properties.HasFlag(EItemProperty.Ethereal) && _randomGenerator.NextDouble() * 100f > Game.Instance.Data.EtherealStayChance;
            
            // Deck items (not RemoveWhenCollected) go back to the reusable pool with a fresh
            // cooldown. If a perk upgraded the item at spawn, the original un-upgraded deck data
            // is pooled instead, so the upgrade lasts for one spawn only.
            if (!pickupItem.RemoveWhenCollected && !removed)
            {
                PickupItemData deckItem = pickupItem.Data;

                if (pickupItem.RemoveUpgradeWhenCollected)
                {
                    deckItem = pickupItem.DeckItem;
                    data.UpdateDeckItemAfterUse = true;
                    data.DeckItem = deckItem;
                }

                deckItem.Cooldown = deckItem.Setting.GetCooldown();
                _reusableItems.Add(deckItem);
            }

            CurrentItems.Remove(pickupItem);
            
            // The use count starts at 1. It gets +1 for the first combat item of the turn with the
            // UseFirstItemTwice perk, and +1 for UseTwiceWhenCollected. Then each IncreaseUseCount
            // modification reshapes the running total once per stack of its effect. The "alone"
            // and shrink bonuses are added after that, so the modifications never scale them. For
            // example, a first item with the perk and UseTwiceWhenCollected has a count of 3
            // before any modification.
            if (pickupItem.Data.Setting.Type == EPickupItemType.Combat)
            {
                int abilityUseCount = 1;
                
                if (_isFirstItem && Game.HasSpecialPerk(ESpecialPerkEffect.UseFirstItemTwice))
                {
                    abilityUseCount++;
                }

                if (pickupItem.UseTwiceWhenCollected)
                {
                    abilityUseCount++;
                }
                
                foreach (ItemEffectData effect in pickupItem.Data.ActiveEffects)
                {
                    for (int i = 0; i < effect.Count; i++)
                    {
                        foreach (Modification effectModification in effect.Setting.ItemModifications)
                        {
                            if (effectModification is IncreaseUseCount increaseUse)
                            {
                                abilityUseCount = (int)increaseUse.CalculateUseCount(abilityUseCount, Game.Instance.Data.Fighter, pickupItem.Data.BaseValues);
                            }
                        }
                    }
                }
                
                data.PickedUpAlone = false;

                // We should only count how many items will be used once before the first item is picked up!
                if (_isFirstItemThisClaw)
                {
                    // The drop zone is counted only at the first combat item of a grab, so later
                    // items from the same grab reuse the same count. A count of 0 or 1 marks the
                    // item as picked up alone.
                    NumberOfItemsThisTurn = ClawMachineBox.CountItemsInDropZone();
                    
                    data.FirstItem = true;

                    if (NumberOfItemsThisTurn <= 1)
                    {
                        data.PickedUpAlone = true;
                        if (Game.HasSpecialPerk(ESpecialPerkEffect.UseItemTwiceIfAlone))
                        {
                            abilityUseCount++;
                        }
                        
                        StartCoroutine(Combatant.ExecuteStatusEffectsOnAll(AbilityTriggerType.OnSingleItemCollected, _randomGenerator));
                    }

                    IdenticalCollectedItemCount = ClawMachineBox.CountIdenticalItemsInDropZone();
                    
                    StartCoroutine(Combatant.ExecuteStatusEffectsOnAll(AbilityTriggerType.OnItemsDropped, _randomGenerator));
                }
                
                //Check for items with shrink ability
                if (data.ItemData.HasEffect(Configuration.ShrinkEffect))
                {
                    if (Game.HasSpecialPerk(ESpecialPerkEffect.UseShrunkenItemsTwice))
                    {
                        abilityUseCount++;
                    }
                }

                // The final count is passed to the statistics as the highest-use-count stat.
                Game.Instance.Data.Statistics.SetStat(EStatisticType.HighestItemUseCount, abilityUseCount);
                data.UseCount = abilityUseCount;

                // Cleared only by combat items, so the first-item bonuses go to the first combat
                // item even when non-combat items were picked up before it.
                _isFirstItem = false;
                _isFirstItemThisClaw = false;
            }

            // Non-combat items also reach the display, with UseCount left at whatever
            // CollectedItemData starts with.
            CollectedItemDisplay.AddItem(data);
        }

        /// <summary>
        /// Sets the flag that ends CollectItems' wait loop.
        /// </summary>
        public void OnClawActionFinished(Claw claw)
        {
            _playerActionFinished = true;
        }

        /// <summary>
        /// Resets the grab state so the next grab counts the drop zone again, and resets the
        /// collected display.
        /// </summary>
        public void OnClawItemsDropped(Claw claw)
        {
            _isFirstItemThisClaw = true;
            CollectedItemDisplay.ResetItems();
        }

        /// <summary>
        /// Destroys the items, the current claw and the box, and drops their references. Init calls
        /// it first, so calling Init again replaces the previous machine.
        /// </summary>
        public void CleanUp()
        {
            DestroyCurrentItems();

            if (CurrentClaw != null)
            {
                Destroy(CurrentClaw.gameObject);
            }

            if (ClawMachineBox != null)
            {
                Destroy(ClawMachineBox.gameObject);
            }

            NumberOfItemsThisTurn = 0;
            CurrentClaw = null;
            ClawMachineBox = null;
            _defaultLiquid = null;
        }

        /// <summary>
        /// Draws up to maxCount deck items into the box. The count is the queued items plus the
        /// reusable items that are off cooldown, capped at maxCount only when a limit applies. If
        /// the queue alone is too short, every ready reusable item is shuffled onto the end of the
        /// queue. Example: queue 3, ready 4, max 5 gives a count of 5; since 3 &lt; 5, all 4 are
        /// appended, the first 5 of the 7 spawn, and 2 stay queued. With no limit, everything
        /// available is drawn.
        /// </summary>
        private IEnumerator SpawnItems(int maxCount, bool forceLimit = false)
        {
            ClawMachineBox.BottomBorderWall.enabled = true;
            
            List<PickupItemData> reusableItems = _reusableItems.Where(i => i.Cooldown <= 0).ToList();

            int spawnableItemCount = _spawnableItems.Count + reusableItems.Count;
            if (_hasItemLimit | forceLimit)
            {
                spawnableItemCount = Mathf.Min(spawnableItemCount, maxCount);
            }

            // Moves all ready reusable items, not just the number needed, so the surplus stays
            // queued for later draws.
            if (_spawnableItems.Count < spawnableItemCount && spawnableItemCount > 0)
            {
                reusableItems.Shuffle(_randomGenerator);
                _spawnableItems.AddRange(reusableItems);
                foreach (PickupItemData item in reusableItems)
                {
                    _reusableItems.Remove(item);
                }
            }

            // Fluff spawns once per Init, before the deck items, and is not deck data, so it is
            // removed for good when collected.
            if (_spawnFluff)
            {
                List<PickupItemData> dataList = new List<PickupItemData>();
                PickupItemSetting fluffSetting = Configuration.FluffSetting;
                for (int i = 0; i < Game.Instance.Data.FluffSpawnCount; i++)
                {
                    dataList.Add(fluffSetting.GenerateData(false));
                }

                yield return SpawnItems(dataList, 0.01f, false);
                _spawnFluff = false;
            }

            if (spawnableItemCount > 0)
            {
                // The first N entries are collected before any removal, so removing them does not
                // shift the indexes being read.
                List<PickupItemData> datasToRemove = new List<PickupItemData>();
                for (int i = 0; i < spawnableItemCount; i++)
                {
                    datasToRemove.Add(_spawnableItems[i]);
                }

                foreach (PickupItemData item in datasToRemove)
                {
                    _spawnableItems.Remove(item);
                }
                
                yield return SpawnItems(datasToRemove, 0.01f);
            }

            // From now on, added items are reported to the dungeon.
            _isInitialSpawn = false;
        }
        
        /// <summary>
        /// Destroys a share of the items that match the filter. The share is a fraction rounded up
        /// and capped at the number of matches: 5 matches at 0.3 gives ceil(1.5) = 2. Deck items
        /// and fluff return to the reusable pool unless dontRespawn is set. Each item is checked
        /// again before removal because the yields between removals leave time for it to be removed
        /// elsewhere.
        /// </summary>
        public IEnumerator RemoveRandomItems(EffectTarget filter, float percentage, ParticleSystem particles = null, bool dontRespawn = false)
        {
            List<PickupItem> possibleItems = CurrentItems.Where(a => a != null && filter.IsTarget(a.Data)).ToList();
            possibleItems.Shuffle(_randomGenerator);
            int removeCount = Mathf.Min(Mathf.CeilToInt(possibleItems.Count * percentage), possibleItems.Count);

            for (int i = 0; i < removeCount; i++)
            {
                var currentItem = possibleItems[i];
                if (currentItem != null && currentItem.gameObject != null && CurrentItems.Contains(currentItem))
                {
                    bool addToSpawnList = !dontRespawn && (!currentItem.RemoveWhenCollected || currentItem.Data.Setting.Group == EItemGroup.Fluff);
                    yield return DestroyItem(currentItem, addToSpawnList, particles);
                }
            }
        }

        /// <summary>
        /// The particle copy is put one layer above the item's layer before it plays. Data returned
        /// to the pool keeps its current Cooldown.
        /// </summary>
        public IEnumerator DestroyItem(PickupItem itemToRemove, bool addToSpawnList, ParticleSystem particles = null)
        {
            CurrentItems.Remove(itemToRemove);
            
            if (addToSpawnList)
            {
                _reusableItems.Add(itemToRemove.Data);
            }

            if (particles != null)
            {
                ParticleSystem ps = Instantiate(particles, itemToRemove.transform.position, Quaternion.identity);
                ps.gameObject.layer = itemToRemove.gameObject.layer + 1;
                ps.Play();
            }
            
            Destroy(itemToRemove.gameObject);
            yield return true;
        }

        /// <summary>
        /// Always ends with a new empty list, even when the old one was null.
        /// </summary>
        private void DestroyCurrentItems()
        {
            if (CurrentItems != null)
            {
                foreach (var item in CurrentItems)
                {
                    if (item != null)
                    {
                        Destroy(item.gameObject);
                    }
                }

                CurrentItems.Clear();
            }
            
            CurrentItems = new List<PickupItem>();
        }

        /// <summary>
        /// Forces the item limit, so at most count deck items spawn even in rooms without a limit.
        /// A count of 0 or less spawns nothing, and the pending fluff is not spawned either.
        /// </summary>
        public IEnumerator AddRandomItemsFromDeck(int count)
        {
            if (count > 0)
            {
                yield return SpawnItems(count, true);
            }
        }
        
        /// <summary>
        /// Items come from the game's reward roll, not the deck. They are spawned as non-deck
        /// items, so they leave for good when collected.
        /// </summary>
        public IEnumerator AddRandomItems(int count, System.Random rnd, float delay = 0, bool upgraded = false)
        {
            var items = Game.Instance.GetRandomItemRewards(count, null, rnd, upgraded);
            yield return SpawnItems(items, delay, false);
        }

        /// <summary>
        /// The material is assigned only when setMaterial is true, so a null material can be set on
        /// purpose.
        /// </summary>
        public IEnumerator AddItems(PickupItemSetting item, int count, float delay = 0, bool upgraded = false, bool setMaterial = false, ItemMaterialSetting material = null)
        {
            List<PickupItemData> items = new List<PickupItemData>();
            for (int i = 0; i < count; i++)
            {
                PickupItemData data = item.GenerateData(upgraded);
                if (setMaterial)
                {
                    data.Material = material;
                }
                items.Add(data);
            }
            
            yield return SpawnItems(items, delay, false);
        }

        public IEnumerator AddItem(PickupItemData item, float delay = 0)
        {
            List<PickupItemData> items = new List<PickupItemData> { item };
            yield return SpawnItems(items, delay, false);
        }

        /// <summary>
        /// Places the items at a fixed point with random rotation. It skips the overlap check, the
        /// upgrade perk and the dungeon notification. The delay is whole seconds between items.
        /// </summary>
        public IEnumerator AddItemsAtPosition(PickupItemSetting item, int count, int delay, bool upgraded, Vector3 position)
        {
            for (int i = 0; i < count; i++)
            {
                PickupItem pickupItem = item.GenerateData(upgraded).CreateItem(this);
                pickupItem.gameObject.transform.position = position;
                pickupItem.gameObject.transform.rotation = Quaternion.Euler(0, 0, _randomGenerator.Next(0, 360));
                CurrentItems.Add(pickupItem);
                pickupItem.gameObject.SetActive(true);
                pickupItem.HasSpawned();
                yield return new WaitForSeconds(delay);
            }
        }

        /// <summary>
        /// Spawns the given data one item at a time at shuffled spawn points. Each item is created
        /// inactive, may be upgraded by a perk, and then looks for a free spot. Items that are
        /// placed normally wait delay seconds before the next one; an item that has to be forced in
        /// skips that wait.
        /// </summary>
        private IEnumerator SpawnItems(List<PickupItemData> items, float delay, bool isItemFromDeck = true)
        {
            int currentSpawnPoint = 0;
            List<Vector3> spawnPositions = ClawMachineBox.ItemSpawnPoints.Select(t => t.position).ToList();
            spawnPositions.Shuffle(_randomGenerator);
            foreach (PickupItemData dataToSpawn in items)
            {
                bool couldSpawnItem = false;
                int failedSpawnCount = 0;
                PickupItemData transferData = dataToSpawn;
                bool upgradedDueToPerk = false;

                // The upgrade chance adds up every instance of the perk and is compared against a
                // roll from 0 to 99. Two perks giving 20 and 15 make 35, so rolls 0 to 34 upgrade
                // the item, a 35% chance.
                if (transferData.CanBeUpgraded() && Game.HasSpecialPerk(ESpecialPerkEffect.AutomaticallyUpgradeItems))
                {
                    double upgradeChance = 0;
                    foreach (SpecialPerkEffectData perk in Game.GetAllSpecialPerks(ESpecialPerkEffect.AutomaticallyUpgradeItems))
                    {
                        upgradeChance += perk.Effect.UpgradeChance.GetValue(Game.Instance.Data.Fighter, perk.BaseValues);
                    }

                    if (_randomGenerator.Next(0, 100) < upgradeChance)
                    {
                        transferData = dataToSpawn.GenerateUpdate();
                        upgradedDueToPerk = true;
                    }
                }
                
                PickupItem item = transferData.CreateItem(this);
                // DeckItem keeps the un-upgraded data so that OnPickedUp and UseEnemyClaw can
                // return the original to the pool.
                item.RemoveUpgradeWhenCollected = upgradedDueToPerk;
                item.DeckItem = dataToSpawn;
                item.gameObject.SetActive(false);
                item.RemoveWhenCollected = !isItemFromDeck;
                
                // Allows up to 11 calls, with failedSpawnCount from 0 to 10, each trying 10
                // positions, and waits a frame after each failed call so physics can settle. After
                // that the item is forced in at the current point.
                while (!couldSpawnItem && failedSpawnCount <= 10)
                {
                    couldSpawnItem = TryToSpawnItem(item, ref currentSpawnPoint, spawnPositions);
                    // The point advances after a success too, so the next item starts at a
                    // different spawn point.
                    currentSpawnPoint++;
                    if (currentSpawnPoint >= spawnPositions.Count)
                    {
                        currentSpawnPoint = 0;
                    }

                    if (!couldSpawnItem)
                    {
                        failedSpawnCount++;
                        yield return true;
                    }
                }

                if (!couldSpawnItem)
                {
                    TryToSpawnItem(item, ref currentSpawnPoint, spawnPositions, true);
                }
                else
                {
                    yield return new WaitForSeconds(delay);
                }
            }
        }

        /// <summary>
        /// Tries up to 10 spawn points, starting at currentSpawnPoint and wrapping around. It
        /// jitters each point by up to 0.5 units and tests a circle of the item's radius against
        /// the items layer. A spot counts as blocked only if a hit is a non-trigger collider that
        /// is not on this machine's own object. The overlap results go into a 10-slot buffer.
        /// Failures advance the caller's index through the ref.
        /// </summary>
        private bool TryToSpawnItem(PickupItem item, ref int currentSpawnPoint, List<Vector3> spawnPositions,  bool force = false)
        {
            for (int i = 0; i < 10; i++)
            {
                Vector2 pos = spawnPositions[currentSpawnPoint] + (Vector3)UnityEngine.Random.insideUnitCircle * 0.5f;
                Collider2D[] colliders = new Collider2D[10];
                
                bool isBlocked = Physics2D.OverlapCircle(pos, item.Radius, new ContactFilter2D { useLayerMask = true, layerMask = Configuration.ItemsLayerMask }, colliders) > 0 && colliders.Any(o => o != null && !o.isTrigger && o.gameObject != gameObject);
        
                if (!isBlocked || force)
                {
                    item.gameObject.transform.position = pos;
                    item.gameObject.transform.rotation = Quaternion.Euler(0, 0, _randomGenerator.Next(0, 360));
                    CurrentItems.Add(item);
                    item.gameObject.SetActive(true);
                   
                    item.HasSpawned();

                    // Spawns during the first deck fill are not reported as additions.
                    if (!_isInitialSpawn)
                    {
                        Game.Instance.Dungeon.OnItemAddedToClawMachine();
                    }
                    
                    return true;
                }
                
                currentSpawnPoint++;
                if (currentSpawnPoint >= spawnPositions.Count)
                {
                    currentSpawnPoint = 0;
                }
            }

            return false;
        }

        /// <summary>
        /// The on-screen claw buttons show only when no overlay is up and the mouse-input setting
        /// is on.
        /// </summary>
        public void Update()
        {
            ClawMachineButtonParent.gameObject.SetActive(!Game.Instance.IsAnyOverlayShown() && Platforms.Runtime.Settings.ActiveSettings.ShowMouseInputs == Platforms.Settings.OnOff.On);
            
            HandlePlayerInput();
        }

        /// <summary>
        /// Claw movement runs in the physics step, while the button handling runs in Update.
        /// </summary>
        public void FixedUpdate()
        {
            HandleClawMovement();
        }

        /// <summary>
        /// Runs an enemy's claw turn and uses each item it grabs on the enemy's behalf. A claw set
        /// by SetNextEnemyClaw overrides the given one, once. The per-turn counters are overwritten
        /// with the enemy's results. Grabbed deck items return to the reusable pool before their
        /// abilities run.
        /// </summary>
        public IEnumerator UseEnemyClaw(Enemy source, ClawSetting clawSetting, System.Random rnd)
        {
            if (source != null)
            {
                if (_nextEnemyClaw != null)
                {
                    clawSetting = _nextEnemyClaw;
                    _nextEnemyClaw = null;
                }
                
                ClawData dataToUse = clawSetting.GenerateData();
                
                Claw claw = dataToUse.CreateClaw(this);
                // The start point is picked with a new System.Random, not with rnd. The claw
                // starts 5 units above the point and its routine moves it to the point.
                var startPosition = ArrayUtils.RandomItem(ClawMachineBox.EnemyClawStartPoints, new System.Random()).position;
                claw.transform.position = startPosition + new Vector3(0, 5, 0);
                
                if (claw != null)
                {
                    yield return claw.EnemyClawRoutine(startPosition);

                    List<PickupItem> pickedUpItems = claw.GetItemsCollectedByEnemy().Where(i => i != null).ToList();
                    // Only combat items count toward NumberOfItemsThisTurn, while the fluff and
                    // haunted counts cover all grabbed items.
                    NumberOfItemsThisTurn = pickedUpItems.Count(i => i.Data.Setting.Type == EPickupItemType.Combat);
                    
                    CollectedFluffThisTurn = pickedUpItems.Count(i => i.Data.Setting.Group == EItemGroup.Fluff);

                    HauntedItemsCollectedThisTurn = pickedUpItems.Count(i => i.Data.HasEffect(Configuration.HauntedEffect));
        
                    foreach (PickupItem itemCollected in pickedUpItems)
                    {
                        // Passing false here means the pool add is done on the next line, which
                        // picks the original deck data for perk-upgraded items. No cooldown is set
                        // on this path.
                        RemoveItem(itemCollected, false);
                        if (!itemCollected.RemoveWhenCollected)
                        {
                            _reusableItems.Add(itemCollected.RemoveUpgradeWhenCollected ? itemCollected.DeckItem : itemCollected.Data);
                        }
                    }
                    
                    foreach (PickupItem itemCollected in pickedUpItems)
                    {
                        if (itemCollected == null || itemCollected.gameObject == null)
                        {
                            continue;
                        }
                    
                        PickupItemData item = itemCollected.Data;

                        int abilityUseCount = 1;

                        if (itemCollected.UseTwiceWhenCollected)
                        {
                            abilityUseCount++;
                        }

                        // The use count is 1, or 2 with UseTwiceWhenCollected. No player perks or
                        // use-count modifications apply to enemy grabs.
                        for (int i = 0; i < abilityUseCount; i++)
                        {
                            foreach (Ability ability in item.GetAbilities(true))
                            {
                                // The enemy plays its attack animation if the ability damages or
                                // applies a status effect to anything other than itself or its
                                // friends; otherwise it plays the buff animation.
                                bool attacksEnemies = ability.Damage.Enabled && ability.Damage.Target != Ability.EAbilityTarget.Self;
                                bool appliesToEnemies = ability.ApplyStatusEffect.Enabled && ability.ApplyStatusEffect.Target != Ability.EAbilityTarget.Self && !ability.ApplyStatusEffect.TargetFriendlies;
                                List<ItemEffectData> effects = item.ActiveEffects.ToList();
                                StartCoroutine(source.PlayAnimation(attacksEnemies || appliesToEnemies ? EAnimation.Attack : EAnimation.Buff));
                                // Seeding with the item's own seed makes the shown sprite and
                                // color match the ones rolled for that item.
                                System.Random itemRnd = new System.Random(item.Seed);
                                Color color = item.Setting.GetColor(itemRnd);
                                Sprite sprite = item.Setting.GetImage(itemRnd);
                                Vector3 position = source.transform.position + new Vector3(-1.5f, source.Renderer.bounds.size.y / 1.5f);
                                Game.Instance.Dungeon.NumberDisplay.Show(position, sprite, color, 50, 50, 1);
                                ability.PlaySoundEffect(source);
                                yield return ability.Use(source, item.BaseValues, source.GetEnemies(), source.GetFriends(), effects, null, rnd, 1, null, null, item);
                                yield return source.ExecuteStatusEffects(AbilityTriggerType.OnAbilityUse, rnd);
                                // The same death check breaks out at each loop level in turn, so
                                // nothing else is used once the enemy is gone or either side has
                                // died.
                                if (source.gameObject == null || source.EnemyData.HasDied || Game.Instance.Data.Fighter.HasDied)
                                {
                                    break;
                                }
                            }
                            
                            if (source.gameObject == null || source.EnemyData.HasDied || Game.Instance.Data.Fighter.HasDied)
                            {
                                break;
                            }
                            
                            // Filler items skip the combat delay between uses.
                            if (itemCollected.Data.Setting.Type != EPickupItemType.Filler)
                            {
                                yield return new WaitForSeconds(Configuration.CombatDelay);
                            }
                        }
                        
                        // The item object is destroyed before the outer death check, so a used
                        // item is removed even when the loop stops early.
                        Destroy(itemCollected.gameObject);
                        
                        if (source.gameObject == null || source.EnemyData.HasDied || Game.Instance.Data.Fighter.HasDied)
                        {
                            break;
                        }
                    }
                }
                
                if (claw.gameObject != null)
                {
                    Destroy(claw.gameObject);
                }
            }

            yield return true;
        }
        
        /// <summary>
        /// Moves the claw while input is allowed. A button or key gives full speed 1. An analog
        /// axis at or beyond 0.3 gives its own magnitude, capped at 1. For example, an axis of 0.6
        /// gives MoveRight(0.6), and an axis of 0.1 with the right key held gives MoveRight(1).
        /// Left and right are checked separately, so both can apply in one step.
        /// </summary>
        private void HandleClawMovement()
        {
            if (Time.realtimeSinceStartupAsDouble - _lastPopupTime < 0.1f)
            {
                return;
            }
            
            Player player = ReInput.players.GetPlayer(0);

            if (_playerInputAllowed)
            {
                float axis = player.GetAxis(AnalogAxisAction);
                float inputThreshold = 0.3f;
                
                if (RightButton.Pressed() || player.GetButton(MoveRightAction) || axis >= inputThreshold)
                {
                    float clamped = Mathf.Min(1, axis>=inputThreshold? axis: 1f);
                    CurrentClaw.MoveRight(clamped);
                }
                
                if (LeftButton.Pressed() || player.GetButton(MoveLeftAction) || axis <= -inputThreshold)
                {
                    float clamped = Mathf.Min(1, Mathf.Abs(axis)>=inputThreshold? Mathf.Abs(axis): 1f);
                    CurrentClaw.MoveLeft(clamped);
                }
            }
        }

        /// <summary>
        /// Per-frame control handling. The drop button's click is read before the popup check so it
        /// is taken every frame. Dropping again on a claw that has already dropped interrupts it,
        /// and this works even while input is otherwise disallowed. The timer, skip and drop below
        /// run only while input is allowed.
        /// </summary>
        private void HandlePlayerInput()
        {
            Player player = ReInput.players.GetPlayer(0);
            
            bool dropButtonPressed = DropButton.Clicked(true);

            if (Game.Instance.IsPopupShown(true))
            {
                _lastPopupTime = Time.realtimeSinceStartupAsDouble;
            }
            
            double elapsedTime = Time.realtimeSinceStartupAsDouble - _lastPopupTime;

            if (elapsedTime < 0.1f)
            {
                return;
            }
            
            ClawTimer.UpdatePercentage(1.0f);
            ClawTimer.gameObject.SetActive(false);

            if (CurrentClaw != null && CurrentClaw.HasDropped)
            {
                if (dropButtonPressed || player.GetButtonDown(DropClawAction))
                {
                    CurrentClaw.InterruptCommand();
                }
            }
            
            // The skip button shows only while the player can act, in claw-machine or combat
            // rooms.
            SkipTurnButton.gameObject.SetActive(_playerInputAllowed && (Game.Instance.Data.MapData.CurrentMapTile.RoomSetting.IsClawMachineRoom || Game.Instance.Data.MapData.CurrentMapTile.RoomSetting.IsCombat()));

            if (!_playerInputAllowed)
            {
                return;
            }

            if (Game.Instance.Data.ClawTimerActive && Game.Instance.Dungeon.CurrentRoom.Setting.IsCombat())
            {
                ClawTimer.gameObject.SetActive(true);
                _remainingClawTime -= Time.deltaTime;
                // Remaining time over total time. With a ClawTimer of 10 and 2.5 seconds left, the
                // bar shows 0.25. At 0 or below the claw drops by itself and input stops.
                float percentage = 1f / Game.Instance.Data.ClawTimer * _remainingClawTime;

                ClawTimer.UpdatePercentage(percentage);

                if (percentage <= 0)
                {
                    _playerInputAllowed = false;
                    CurrentClaw.DropClaw();
                    // The grab state is reset so the items from the forced drop count the drop
                    // zone again.
                    _isFirstItemThisClaw = true;
                    return;
                }
            }

            if (SkipTurnButton.Clicked(true))
            {
                CancelTurn();
            }

            if (dropButtonPressed || player.GetButtonDown(DropClawAction))
            {
                _playerInputAllowed = false;
                CurrentClaw.DropClaw();
            }
        }
    }
}
