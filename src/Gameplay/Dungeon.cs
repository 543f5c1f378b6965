/*
 * Runs one room of the dungeon. Init tears down the previous room and spawns the room, fighter,
 * enemies and NPC. The coroutines EnterRoom, PlayerTurnStart, PlayerTurnEnd, EnemyAttack and
 * ExitRoom then fire status effects on the fighter, pets and enemies at each phase.
 * PlayerTurnStart launches PlayerAttack, which keeps pulling collected items from the claw machine
 * display and using them until PlayerTurnEnd clears _playerIsAttacking or IsFightOver reports the
 * fight is done. Enemies and Pets are shared lists that OnEnemyDied and OnPetDied shrink while
 * these loops run, so the loops iterate copies, and the _random made in PlayerTurnStart is reused
 * by the later turn code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Platforms.Achievements;
using static Platforms.Runtime;
using Gameplay.Abilities;
using Gameplay.Abilities.StatusEffects;
using Gameplay.Combatants;
using Gameplay.Enemies;
using Gameplay.Enemies.Settings;
using Gameplay.Fighters;
using Gameplay.Fighters.Data;
using Gameplay.Fighters.Settings;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.NPCs;
using Gameplay.Pets;
using Gameplay.Rooms;
using Gameplay.Rooms.Settings;
using UI;
using Utils;
using Debug = UnityEngine.Debug;
using Random = System.Random;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

namespace Gameplay
{
    /// <summary>
    /// This is class responsible for loading and exiting the dungeon, setting up the game and for when the turns run.
    /// </summary>
    public class Dungeon : MonoBehaviour
    {
        public Transform DamageNumberParent;
        public Transform HealthBarParent;
        
        public HealthBar HealthBarPrefab;
        public SpeechBubbleDisplay SpeechBubblePrefab;
        public CombatNumberDisplay NumberDisplay;
        public EnemyIntentDisplay IntentDisplayPrefab;
        public Canvas DungeonCanvas;
        public Canvas CombatantCanvas;

        /// <summary>
        /// Set every frame by Update from the dungeon overview panel: true with the selected
        /// combatant while the panel is shown, false with null otherwise.
        /// </summary>
        internal bool ShouldHighlightCombatant;
        internal Combatant HighlightedCombatant;

        public DungeonSpawnPositions SpawnPositionSetting;
        
        [HideInInspector]
        public List<PickupItemData> RewardItems; 
        
        /// <summary>
        /// Room, fighter and NPC are created by Init and destroyed and nulled by CleanUp; NPC stays
        /// null when the room spawns none, which EnterRoom and ExitRoom check for.
        /// </summary>
        internal Room CurrentRoom;
        
        internal Fighter Fighter;

        internal List<Pet> Pets;
        
        /// <summary>
        /// Only assigned for combat rooms, so in other rooms it stays null after CleanUp.
        /// IsFightOver treats null as a finished fight, and the claw machine hooks treat it as no
        /// enemies. OnEnemyDied removes entries as enemies die.
        /// </summary>
        internal List<Enemy> Enemies;

        internal NPC NPC; 

        /// <summary>
        /// Created anew in PlayerTurnStart and shared by PlayerTurnEnd, PlayerAttack and the claw
        /// machine hooks, so those rely on a turn having started first.
        /// </summary>
        private Random _random;
        
        /// <summary>
        /// Keeps the PlayerAttack loop running; set in PlayerTurnStart, cleared by PlayerTurnEnd
        /// and CleanUp. The loop tests it before each wait, not after, so clearing it during the
        /// wait still lets that pass use one item.
        /// </summary>
        private bool _playerIsAttacking;
        private bool _skipFight;
        /// <summary>
        /// When true, EnterRoom also runs the OnFloorChange effects before OnRoomEnter.
        /// </summary>
        private bool _floorChange;
        /// <summary>
        /// Guards Update so highlighting is only computed between Init and CleanUp.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Set by Init and cleared at the end of PlayerTurnStart, so OnFirstTurnStarted fires at
        /// most once per room.
        /// </summary>
        private bool _isFirstTurn;
        
        /// <summary>
        /// Calls CleanUp first so the previous room's objects are destroyed before new ones are
        /// made. The room is created before the fighter, and enemies are spawned through it from
        /// the current map tile's enemy list.
        /// </summary>
        public void Init(FighterData fighter, RoomSetting room, Random rng, bool floorChange)
        {
            CleanUp();

            Game.Instance.Data.HasKilledEnemyThisFight = false;
            _floorChange = floorChange;
            _isFirstTurn = true;

            CurrentRoom = room.CreateRoom(this);
            Fighter = fighter.CreateFighter(this);

            NumberDisplay.Init(DamageNumberParent);

            Pets = new List<Pet>();
            _skipFight = false;
            
            RewardItems = new List<PickupItemData>();

            if (room.IsCombat())
            {
                Enemies = CurrentRoom.SpawnEnemies(Game.Instance.Data.MapData.CurrentMapTile.Enemies);
            }

            NPC = CurrentRoom.SpawnNPC(); 

            _isInitialized = true;
            // The dungeon layer and canvases are shown only once everything has been spawned.
            ShowDungeonVisuals(true); 
        }

        /// <summary>
        /// Toggles the dungeon camera layer and both canvases together; passing false hides the
        /// dungeon without destroying anything.
        /// </summary>
        public void ShowDungeonVisuals(bool show)
        {
            Game.Instance.Camera.ToggleLayer(Configuration.DungeonLayer, show);
            DungeonCanvas.enabled = show;
            CombatantCanvas.enabled = show;
        }

        public void Update()
        {
            if (!_isInitialized)
            {
                return;
            }
            
            if (Game.Instance.DungeonOverview.IsShown())
            {
                ShouldHighlightCombatant = true;
                HighlightedCombatant = Game.Instance.DungeonOverview.GetSelectedCombatant;
            }
            else
            {
                ShouldHighlightCombatant = false;
                HighlightedCombatant = null;
            }
        }

        /// <summary>
        /// Runs room-entry effects in order: OnFloorChange only when Init was told the floor
        /// changed, then OnRoomEnter on the fighter, then OnCombatStart on every combatant in
        /// combat rooms. Last comes the NPC speech bubble, shown only if both an NPC and a bubble
        /// image exist.
        /// </summary>
        public IEnumerator EnterRoom(Random rng)
        {
            if (_floorChange)
            {
                yield return Fighter.ExecuteStatusEffects(AbilityTriggerType.OnFloorChange, rng);
            }

            yield return Fighter.ExecuteStatusEffects(AbilityTriggerType.OnRoomEnter, rng);
            
            if (CurrentRoom.Setting.IsCombat())
            {
                yield return Combatant.ExecuteStatusEffectsOnAll(AbilityTriggerType.OnCombatStart, rng);
            }

            if (NPC != null && CurrentRoom.Setting.NPCSpeechBubbleImage != null)
            {
                NPC.ShowSpeechBubble(CurrentRoom.Setting.NPCSpeechBubbleImage); 
            }
        }

        /// <summary>
        /// Runs OnCombatEnd on the fighter and then each pet in combat rooms. The NPC happy
        /// animation plays only while CurrentRoom.PlayExitAnimation is still set; the key handling
        /// in PlayerAttack clears it after animating the NPC itself.
        /// </summary>
        public IEnumerator ExitRoom(Random rng)
        {
            if (CurrentRoom.Setting.IsCombat())
            {
                yield return Fighter.ExecuteStatusEffects(AbilityTriggerType.OnCombatEnd, rng);
                foreach (Pet pet in Pets.ToList())
                {                   
                    yield return pet.ExecuteStatusEffects(AbilityTriggerType.OnCombatEnd, rng);
                }
            }

            if (CurrentRoom.PlayExitAnimation && NPC != null)
            {
                yield return NPC.PlayAnimation(NPC.Data.Setting.HappyAnimation);
                yield return new WaitForSeconds(0.1f);
            }

            if (CurrentRoom.Setting.SpawnHareLeQuinnKeys)
            {
                ProgressData.SelectHareLeQuinnKeyIfNotSet();
            }
            
            // In a Granny fight, a fighter whose setting is the Granny achievement setting unlocks
            // the BossalotSkin item. Any other fighter waits for the GrannyOutroWin video, then
            // gets the UnlockGranny achievement and the Granny item.
            if (CurrentRoom.Setting.IsGrannyFight)
            {
                if (Game.Instance.Data.Fighter.Setting == Configuration.AchievementSetting.Granny)
                {
                    ProgressData.UnlockItem(Configuration.AchievementSetting.BossalotSkin);
                }
                else
                {
                    yield return Game.Instance.VideoPlayer.PlayAndWait(EVideoType.GrannyOutroWin);       
                    AchievementSystem.UnlockAchievement(EAchievement.UnlockGranny);
                    ProgressData.UnlockItem(Configuration.AchievementSetting.Granny);
                }
            }
        }

        /// <summary>
        /// Returns the dungeon to an empty state: each spawned object is destroyed and its
        /// reference nulled, and the reward list and flags are reset. A second call finds every
        /// reference null and only resets the flags.
        /// </summary>
        public void CleanUp()
        {
            Game.Instance.Data.HasKilledEnemyThisFight = false;
            
            if (CurrentRoom != null)
            {
                Destroy(CurrentRoom.gameObject);
                CurrentRoom = null;
            }

            if (Fighter != null)
            {
                Destroy(Fighter.gameObject);
                Fighter = null;
            }
            
            if (NPC != null)
            {
                Destroy(NPC.gameObject);
                NPC = null;
            }
            
            if (Pets != null)
            {
                foreach (Pet pet in Pets.ToList())
                {
                    Destroy(pet.gameObject);
                }
                Pets = null;
            }
            
            if (Enemies != null)
            {
                foreach (Enemy enemy in Enemies)
                {
                    Destroy(enemy.gameObject);
                }
                
                Enemies = null;
            }

            RewardItems = new List<PickupItemData>();
            _playerIsAttacking = false;
            _isInitialized = false;
        }

        /// <summary>
        /// HasDefeatedLastEnemy is set only when the dying enemy reports IsDead, is the first kill
        /// of the fight, sits at index 0, and at least one other enemy is still listed. Example:
        /// with three enemies, killing index 0 first sets it, but killing index 1 first, or index 0
        /// after another kill, does not. Removing the enemy shrinks the list IsFightOver checks.
        /// </summary>
        public void OnEnemyDied(Enemy enemy)
        {
            int index = Enemies.IndexOf(enemy);
            if (enemy.IsDead && Game.Instance.Data.HasKilledEnemyThisFight == false && Enemies.Count > 1 && index == 0)
            {
                Game.Instance.Data.HasDefeatedLastEnemy = true;
            }

            Game.Instance.Data.HasKilledEnemyThisFight = true;
            Enemies.Remove(enemy);
        }

        public void OnFighterDied(Fighter fighter)
        {
        }

        /// <summary>
        /// Removing the pet lets the room react to the new pet count; the turn loops iterate copies
        /// of Pets, so this can happen mid-loop.
        /// </summary>
        public void OnPetDied(Pet pet)
        {
            Pets.Remove(pet);
            CurrentRoom.PetCountChanged();
        }

        /// <summary>
        /// Combat rooms end when IsFightOver does. Healing and claw machine rooms end once the game
        /// data's fighter health is below 1, the fighter has died, or the claw machine turn is
        /// over. Every other room type counts as finished at once.
        /// </summary>
        public bool HasFinishedRoom()
        {
            if (CurrentRoom.Setting.IsCombat())
            {
                return IsFightOver();
            }
    
            if (CurrentRoom.Setting.RoomType == EMapTileType.Healing || CurrentRoom.Setting.RoomType == EMapTileType.MysteryClawMachine)
            {
                if (Game.Instance.Data.Fighter.Health < 1 || Fighter.Data.HasDied)
                {
                    return true;
                }
                return Game.Instance.ClawMachine.IsTurnOver(); 
            }
           
            return true;
        }

        /// <summary>
        /// Returns false for non-combat rooms. In a combat room the fight is over when Enemies was
        /// never spawned, every enemy has been removed, or the fighter's health is 0 or less or it
        /// has died.
        /// </summary>
        private bool IsFightOver()
        {
            if (CurrentRoom.Setting.IsCombat())
            {
                if (Enemies == null)
                {
                    return true;
                }

                if (Enemies.Count <= 0 || Fighter.Data.Health <= 0 || Fighter.Data.HasDied)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the turn's Random and runs the start phases: OnTurnStart for fighter then pets,
        /// OnFirstTurnStarted on all combatants only on the room's first combat turn, then
        /// AfterTurnStart for fighter then pets. Rewards are cleared for the new turn. PlayerAttack
        /// runs as a separate coroutine, so this method returns while the attack loop keeps going.
        /// </summary>
        public IEnumerator PlayerTurnStart()
        {
            _random = new Random();
            
            yield return Fighter.ExecuteStatusEffects(AbilityTriggerType.OnTurnStart, _random);

            // Iterating a copy lets OnPetDied remove a pet during its effects without invalidating
            // the loop.
            foreach (Pet pet in Pets.ToList())
            {
                yield return pet.ExecuteStatusEffects(AbilityTriggerType.OnTurnStart, _random);
            }
            
            if (_isFirstTurn && CurrentRoom.Setting.IsCombat())
            {
                yield return Combatant.ExecuteStatusEffectsOnAll(AbilityTriggerType.OnFirstTurnStarted, _random);
            }
            
            yield return Fighter.ExecuteStatusEffects(AbilityTriggerType.AfterTurnStart, _random);
            
            foreach (Pet pet in Pets.ToList())
            {
                yield return pet.ExecuteStatusEffects(AbilityTriggerType.AfterTurnStart, _random);
            }

            _isFirstTurn = false;
            _playerIsAttacking = true;
            RewardItems = new List<PickupItemData>();
            StartCoroutine(PlayerAttack());
        }

        /// <summary>
        /// Clears _playerIsAttacking first so the PlayerAttack loop stops at its next check. It
        /// then runs OnTurnEnd and AfterTurnEnd for the fighter and pets with the turn's Random.
        /// </summary>
        public IEnumerator PlayerTurnEnd()
        {
            _playerIsAttacking = false;

            yield return Fighter.ExecuteStatusEffects(AbilityTriggerType.OnTurnEnd, _random);

            foreach (Pet pet in Pets.ToList())
            {
                yield return pet.ExecuteStatusEffects(AbilityTriggerType.OnTurnEnd, _random);
            }
            
            yield return Fighter.ExecuteStatusEffects(AbilityTriggerType.AfterTurnEnd, _random);

            foreach (Pet pet in Pets.ToList())
            {
                yield return pet.ExecuteStatusEffects(AbilityTriggerType.AfterTurnEnd, _random);
            }
        }

        /// <summary>
        /// Both claw machine hooks do nothing when Enemies is null. ClawMachineFilled is awaited by
        /// its caller, while OnItemAddedToClawMachine starts its effects as a coroutine and returns
        /// at once.
        /// </summary>
        public IEnumerator ClawMachineFilled()
        {
            if (Enemies != null)
            {
                yield return Combatant.ExecuteStatusEffectsOnAll(AbilityTriggerType.OnClawMachineFill, _random); 
            }
        }

        public void OnItemAddedToClawMachine()
        {
            if (Enemies != null)
            {
                StartCoroutine(Combatant.ExecuteStatusEffectsOnAll(AbilityTriggerType.OnItemAddedToClawMachine, _random));
            }
        }

        public IEnumerator PlayerAttack()
        {
            // The wait before each item starts at the configured combat delay and is recomputed
            // after each item from how long that item took.
            var defaultDelay = Configuration.GetCombatDelay;
            var delay = defaultDelay;
            while(_playerIsAttacking)
            {
                yield return new WaitForSeconds(delay);
                
                if (IsFightOver())
                {
                    break;
                }
                
                // An item is only removed from the display by RemoveCurrentItem at the end of this
                // branch; if the fight ends after using it, the loop breaks before that call.
                if (Game.Instance.ClawMachine.CollectedItemDisplay.GetNextItem(out CollectedItemData item))
                {
                    // Resets every combatant's last-attack state before the item takes effect.
                    Game.Instance.Dungeon.ResetLastAttack();
                    var itemStartTime = Time.time;

                    if (item.FirstItem)
                    {
                        yield return Fighter.ExecuteStatusEffects(AbilityTriggerType.OnFirstCollectedItemUsed, _random);   
                    }
                    
                    // A consumed item skips Fighter.Use. Instead it fires OnPlayerConsumedItem on
                    // the fighter and on each pet, passing the fighter, and plays the buff sound
                    // and ability animation.
                    if (ShouldConsumeItem(item))
                    {
                        yield return Fighter.ExecuteStatusEffects(AbilityTriggerType.OnPlayerConsumedItem, _random);
                        foreach (Pet pet in Game.Instance.Dungeon.Pets.ToList())
                        {
                            yield return pet.ExecuteStatusEffects(AbilityTriggerType.OnPlayerConsumedItem, _random, Fighter);
                        }
                        
                        AudioSystem.PlaySoundEffect(Configuration.AudioSettings.BuffSound, Fighter.transform.position);
                        StartCoroutine(Fighter.PlayAnimation(Fighter.FighterData.CurrentSkin.PerformAbilityAnimation));
                    }
                    else
                    {
                        yield return Fighter.Use(item.ItemData, _random);   
                    }
                    
                    // These triggers, and the OnPlayerItemUsed ones on pets and enemies, run
                    // whether the item was used or consumed.
                    yield return Fighter.ExecuteStatusEffects(AbilityTriggerType.OnAbilityUse, _random);
                    yield return Fighter.ExecuteStatusEffects(AbilityTriggerType.OnPlayerItemUsed, _random);
                    
                    if (Pets != null)
                    {
                        foreach (Pet pet in Pets.ToList())
                        {
                            yield return pet.ExecuteStatusEffects(AbilityTriggerType.OnPlayerItemUsed, _random);
                        }   
                    }
                    
                    if (Enemies != null)
                    {
                        foreach (Enemy enemy in Enemies.ToList())
                        {
                            yield return enemy.ExecuteStatusEffects(AbilityTriggerType.OnPlayerItemUsed, _random);
                        } 
                    }

                    // Items with pet abilities are also used by every pet. For the first collected
                    // item, each pet first gets OnFirstCollectedItemUsed, and after using the item
                    // it gets OnAbilityUse.
                    if (item.ItemData.Setting.HasPetAbilities)
                    {
                        foreach (Pet pet in Pets.ToList())
                        {
                            if (item.FirstItem)
                            {
                                yield return pet.ExecuteStatusEffects(AbilityTriggerType.OnFirstCollectedItemUsed, _random);
                            }
                            
                            yield return pet.Use(item.ItemData, _random);
                            yield return pet.ExecuteStatusEffects(AbilityTriggerType.OnAbilityUse, _random);
                        }
                    }

                    float duration = Time.time - itemStartTime;
                    // Filler items shorten the next wait to a tenth of the delay; the time already
                    // spent on this item is then subtracted, 0.1 s added, and the result floored
                    // at 0.01 s. Example with a 1 s delay and 0.5 s spent: a normal item waits 1 -
                    // 0.5 + 0.1 = 0.6 s, a filler max(0.01, 0.1 - 0.5 + 0.1) = 0.01 s.
                    delay = item.ItemData.Setting.Type == EPickupItemType.Filler ? defaultDelay * 0.1f : defaultDelay;
                    
                    delay = Mathf.Max(0.01f, delay - duration + 0.1f);
                    
                    // Each reward is drawn with RewardItems passed in, so later draws see the
                    // items already added this turn.
                    if (item.ItemData.Setting.GivesRewardWhenCollected)
                    {
                        foreach (ItemReward reward in item.ItemData.Setting.ItemRewards)
                        {
                            PickupItemData rewardItem = reward.GetItem(_random, RewardItems);
                            RewardItems.Add(rewardItem);
                        }

                        AudioSystem.PlaySoundEffect(Configuration.AudioSettings.BuffSound, Fighter.transform.position);
                        StartCoroutine(Fighter.PlayAnimation(Fighter.FighterData.CurrentSkin.PerformAbilityAnimation));
                    }

                    if (item.ItemData.Setting.Type == EPickupItemType.SecretDoorItem)
                    {
                        StartCoroutine(Game.Instance.Dungeon.Fighter.PlayAnimation(Game.Instance.Dungeon.Fighter.FighterData.CurrentSkin.PerformAbilityAnimation));
                        AudioSystem.PlaySoundEffect(Configuration.AudioSettings.BuffSound);
                    }

                    // The skin is unlocked, with sound and animation, only while it is still
                    // locked, so collecting it again does nothing here.
                    if (item.ItemData.Setting.UnlocksSkinWhenCollected)
                    {
                        SkinSetting skinSetting = item.ItemData.Setting.SkinToUnlock;
                        if (skinSetting.IsLocked)
                        {
                            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.BuffSound, Fighter.transform.position);
                            StartCoroutine(Fighter.PlayAnimation(Fighter.FighterData.CurrentSkin.PerformAbilityAnimation));
                            ProgressData.UnlockItem(skinSetting);
                        }
                    }
                    
                    // A key matching ProgressData.MatchingHareLeQuinnKey marks the rescue and
                    // plays the NPC's happy animation. Any other key is recorded as used and, if
                    // no rescue has happened yet, plays the sad animation. In both animated cases
                    // PlayExitAnimation is cleared so ExitRoom does not animate the NPC again.
                    // Progress is saved after every key.
                    if (item.ItemData.Setting.IsHareLeQuinnKey)
                    {
                        StartCoroutine(Fighter.PlayAnimation(Fighter.FighterData.CurrentSkin.PerformAbilityAnimation));
                        if (ProgressData.MatchingHareLeQuinnKey == item.ItemData.Setting.PersistentId)
                        {
                            // Open the door and save
                            Game.Instance.Data.HasRecuedHareLeQuinn = true;
                            NPC.ShowStaticSprite(false);
                            yield return NPC.PlayAnimation(NPC.Data.Setting.HappyAnimation, NPC.Data.Setting.PerformAbilityAnimation);
                            CurrentRoom.PlayExitAnimation = false;
                            yield return new WaitForSecondsRealtime(0.5f);
                        }
                        else
                        {
                            ProgressData.UsedHareLeQuinnKeys.Add(item.ItemData.Setting.PersistentId);
                            if (!Game.Instance.Data.HasRecuedHareLeQuinn)
                            {
                                yield return NPC.PlayAnimation(NPC.Data.Setting.SadAnimation, NPC.Data.Setting.IdleAnimation);
                                CurrentRoom.PlayExitAnimation = false;
                            }
                        }
                        
                        Progress.SaveProgress();
                    }
                    
                    // Update the card with the latest stats
                    if (item.UpdateDeckItemAfterUse)
                    {
                        item.DeckItem.CopyBaseValuesFromItem(item.ItemData);
                    }
                    
                    Game.Instance.UpdatePerks();

                    if (IsFightOver())
                    {
                        break;
                    }

                    Game.Instance.ClawMachine.CollectedItemDisplay.RemoveCurrentItem();
                }
                else
                {
                    // With no current item, the display is refilled once it has no items left, and
                    // the loop waits again before retrying.
                    if (!Game.Instance.ClawMachine.CollectedItemDisplay.HasItemsLeft())
                    {
                        Game.Instance.ClawMachine.CollectedItemDisplay.ResetItems();
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns true on the first match, checking ConsumeCollectedItems special perks whose
        /// target filter matches the item before pets that have ConsumeItems set and a matching
        /// filter. Pets is read directly here, so it must not be null.
        /// </summary>
        private bool ShouldConsumeItem(CollectedItemData item)
        {
            foreach (SpecialPerkEffectData perks in Game.GetAllSpecialPerks(ESpecialPerkEffect.ConsumeCollectedItems))
            {
                if (perks.Effect.ItemsToBeConsumed.IsTarget(item.ItemData)) 
                {
                    return true; 
                }
            }

            foreach (Pet pet in Pets)
            {
                if (pet.PetData.Setting.ConsumeItems && pet.PetData.Setting.ItemsToBeConsumed.IsTarget(item.ItemData))
                {
                    return true;
                } 
            }

            return false;
        }
        
        /// <summary>
        /// Runs the enemy turn in three passes over reversed copies of Enemies: turn-start effects
        /// with block reset, then attacks, then turn-end effects, each pass preceded by the combat
        /// delay. The list is copied afresh before each pass because deaths remove enemies from
        /// Enemies.
        /// </summary>
        public IEnumerator EnemyAttack()
        {
            var rng = new Random();

            // Loop through the enemies in reverse order so they don't shuffle around the arena when they die.
            var enemies = Enemies.ToList();
            enemies.Reverse();
            
            foreach (Enemy enemy in enemies)
            {
                // Intent is updated before the dead check, so dead enemies still in the copy
                // update theirs too.
                enemy.UpdateIntent(); 

                if (enemy.IsDead)
                { 
                    continue;
                }

                // An enemy's block is zeroed at its turn start unless it has the BlockNotReset
                // status effect.
                if (!enemy.Data.HasStatusEffect(ESpecialStatusEffect.BlockNotReset, out var _))
                {
                    enemy.Data.Block = 0;
                }

                yield return enemy.ExecuteStatusEffects(AbilityTriggerType.OnTurnStart, rng);
                yield return enemy.ExecuteStatusEffects(AbilityTriggerType.AfterTurnStart, rng);
            }

            yield return new WaitForSeconds(Configuration.GetCombatDelay);
            enemies = Enemies.ToList();
            enemies.Reverse();
            foreach (Enemy enemy in enemies)
            { 
                if (enemy.IsDead) 
                { 
                    continue;
                }

                yield return new WaitForSeconds(Configuration.GetCombatDelay);
                yield return enemy.Fight(rng);
                
                // Break immediately if we won the fight as a result of a retaliation effect.
                if (Enemies.Count <= 0 || Fighter.Data.Health <= 0 || Fighter.Data.HasDied)
                {
                    break;
                } 
            }

            yield return new WaitForSeconds(Configuration.GetCombatDelay);
            enemies = Enemies.ToList();
            enemies.Reverse();
            foreach (Enemy enemy in enemies)
            {
                if (enemy.IsDead) 
                { 
                    continue;
                }

                yield return enemy.ExecuteStatusEffects(AbilityTriggerType.OnTurnEnd, rng);
            }
                
            // Clear exiting block
            if (!Game.HasSpecialPerk(ESpecialPerkEffect.BlockNotReset))
            {
                // Without the BlockNotReset perk the fighter keeps Block times RetainedBlock: with
                // Block 10, a RetainedBlock of 0 clears it and 1 keeps all 10. Pets lose all their
                // block either way.
                var retainedBlock = Fighter.FighterData.Block * Fighter.FighterData.RetainedBlock;
                Fighter.FighterData.Block = retainedBlock;
            }
            foreach (Pet pet in Pets.ToList())
            {
                pet.PetData.Block = 0;
            }

            // Update the enemy intents.
            foreach (Enemy enemy in enemies)
            {
                if (enemy.IsDead) 
                { 
                    continue;
                }
                enemy.UpdateIntent();
            }
            
            Game.Instance.UpdatePerks();
        }

        /// <summary>
        /// Resets last-attack state on each enemy and pet when those lists exist. Fighter is used
        /// without a null check, so this needs a spawned fighter.
        /// </summary>
        public void ResetLastAttack()
        {
            if (Enemies != null)
            {
                foreach (Enemy enemy in Enemies)
                {
                    enemy.ResetLastAttack();
                }
            }
            
            if (Pets != null)
            {
                foreach (Pet pet in Pets)
                {
                    pet.ResetLastAttack();
                }
            }
            
            Fighter.ResetLastAttack();
        }
    }
}
