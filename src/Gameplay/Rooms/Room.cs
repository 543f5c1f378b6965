/*
 * Drives one room built from a RoomSetting: Init stores the dungeon and setting, moves the spawn
 * anchors to the dungeon's spawn-position override and sets the shared foreground sprite, and only
 * after that do the spawn methods read those anchors. Enemies go to SpawnPoints in index order,
 * and each gets a sorting order of 3 minus its index, so lower indices draw above higher ones.
 * Pets are bound to PetPositons by list order. When the pet count changes, PetCountChanged
 * reorders the pets and then tweens the anchors into the layout for that count, using
 * _previousPetCount to decide between snapping and tweening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Gameplay.Enemies;
using Gameplay.Enemies.Settings;
using Gameplay.NPCs;
using Gameplay.Rooms.Settings;
using UnityEngine;
using Utils;
using Random = System.Random;

namespace Gameplay.Rooms
{
    /// <summary>
    /// Class for rooms inside a map tile
    /// </summary>
    public class Room : MonoBehaviour
    {
        
        public Transform PlayerPosition;
        
        /// <summary>
        /// Indexed by pet order in ReorderPets, so it needs at least as many entries as
        /// Dungeon.Pets.
        /// </summary>
        public Transform[] PetPositons;
        
        /// <summary>
        /// The index of each point is also the slot passed to CreateEnemy and the base for its
        /// sorting order.
        /// </summary>
        public Transform[] SpawnPoints;

        
        public Transform NPCSpawnPoint;

        
        
        public List<RoomSprite> Sprites;
        
        #region Internal
        
        internal RoomSetting Setting;
        
        internal Dungeon Dungeon;
        
        #endregion
        
        /// <summary>
        /// Init sets this to true only for MysteryClawMachine rooms.
        /// </summary>
        public bool PlayExitAnimation;
        
        public void Start()
        {
            // A room that reaches Start without Init having given it a setting removes itself.
            if (Setting == null)
            {
                Destroy(gameObject);
            }
        }

        public void Init(Dungeon dungeon, RoomSetting setting) {
            Dungeon = dungeon;
            this.Setting = setting;
            PlayExitAnimation = setting.RoomType == EMapTileType.MysteryClawMachine;
            // This must run before any spawn call, because NPCs and enemies take their position
            // from these anchors.
            AdjustSpawnPointPosition(dungeon.SpawnPositionSetting);
            // Passes null when the prefab lists no ForegroundFrame sprite.
            Game.Instance.DarkForegroundImage.sprite = GetRoomSprite(ERoomSpriteType.ForegroundFrame);
        }

        public Sprite GetRoomSprite(ERoomSpriteType spriteType)
        {
            // With duplicate types the first entry wins, and a missing type yields null.
            RoomSprite sprite = Sprites.FirstOrDefault(s => s.Type == spriteType);
            if (sprite != null)
            {
                return sprite.Sprite;
            }

            return null;
        }
        
        public NPC SpawnNPC()
        {
            NPCSetting npcSetting = Setting.NPC;
            // The replacement applies only when the played fighter's setting is UnlockedCharacter.
            // A null replacement then means no NPC spawns at all.
            if (Setting.ReplaceNPCIfCharacterIsPlayed && Game.Instance.Data.Fighter.Setting == Setting.UnlockedCharacter)
            {
                npcSetting = Setting.ReplacementNPC;
            }
            
            if(npcSetting == null)
            {
                return null;
            }
            
            // The offset is applied after creation, on top of the position the spawn point gave
            // the NPC; its Vector2 becomes a Vector3 with z = 0.
            Vector3 offset = Setting.NPCOffset;
            var spawnPoint = NPCSpawnPoint;
            NPC npc = npcSetting.GenerateData().CreateNPC(Dungeon, spawnPoint);
            var pos = npc.transform.position + offset;
            if (Setting.CustomNPCLayer)
            {
                // Setting.Layer is an index into SortingLayer.layers, not a layer ID, so it must
                // be below the number of sorting layers.
                npc.Renderer.sortingLayerID = SortingLayer.layers[Setting.Layer].id;
                npc.Renderer.sortingOrder = Setting.OrderInLayer;
            }
            npc.transform.position = pos;
            return npc;
        }

        /// <summary>
        /// Makes up to three attempts. The first always spawns, and each later one spawns with a
        /// 75% chance, so one to three enemies result. Only enemies below Hard
        /// are drawn, and SpawnPoints needs at least three entries.
        /// </summary>
        public List<Enemy> SpawnCompletelyRandomEnemies(Random rng)
        {
            List<Enemy> enemies = new List<Enemy>();
            int spawnPoint = 0;
            for (int i = 0; i < 3; i++)
            {
                // spawnPoint advances only on a spawn, so enemies fill points 0, 1, 2 with no
                // gaps. For example, spawn, skip, spawn uses points 0 and 1 with sorting orders 3
                // and 2.
                if ((enemies.Count <= 0 || rng.NextDouble() < 0.75f))
                {
                    var spt = SpawnPoints[spawnPoint];
                    // The filtered list is rebuilt on every attempt, and the same rng drives both
                    // the pick and GenerateData.
                    var e = Platforms.Runtime.Configuration.Enemies.Where(e => e.Difficulty < EEnemyDifficulty.Hard).ToList().RandomItem(rng)
                        .GenerateData(rng).CreateEnemy(Dungeon, spt, spawnPoint);
                    e.Renderer.sortingOrder = 3 - spawnPoint;
                    enemies.Add(e);
                    spawnPoint++;
                }
            }

            return enemies;
        }

        public List<Enemy> SpawnEnemyFromIndex(int currentIndex)
        {
            List<Enemy> enemies = new List<Enemy>();
            var spawnPoint = 0;
            var s = SpawnPoints[spawnPoint];
            // currentIndex indexes the configured enemy list directly, and the enemy always uses
            // point 0, giving the same order of 3 as 3 - 0.
            var e =  Platforms.Runtime.Configuration.Enemies[currentIndex].GenerateData(new Random()).CreateEnemy(Dungeon, s, spawnPoint);
            e.Renderer.sortingOrder = 3;
            enemies.Add(e);
            return enemies;
        }
        
        public Enemy SpawnEnemy(EnemySetting enemy, int spawnPoint) {
            var s = SpawnPoints[spawnPoint];
            // A fresh Random per call, so the caller's seed does not affect the generated data.
            var e = enemy.GenerateData(new Random()).CreateEnemy(Dungeon, s, spawnPoint);
            e.Renderer.sortingOrder = 3 - spawnPoint;
            return e;
        }
        
        public List<Enemy> SpawnEnemies(List<EnemySetting> enemies)
        {
            List<Enemy> result = new List<Enemy>();
            int spawnPoint = 0;
            // More settings than SpawnPoints entries throws IndexOutOfRangeException.
            foreach (var e in enemies)
            {
                var s = SpawnPoints[spawnPoint];
                var e2 = e.GenerateData(new Random()).CreateEnemy(Dungeon, s, spawnPoint);
                e2.Renderer.sortingOrder = 3 - spawnPoint;
                result.Add(e2);
                spawnPoint++;
            }

            return result;
        }
        
        /// <summary>
        /// Each section runs only when its flag is set. Positions pair with anchors by index until
        /// either list runs out, and a null anchor is skipped but still uses up its index.
        /// </summary>
        public void AdjustSpawnPointPosition(DungeonSpawnPositions customOverwrite)
        {
            if (customOverwrite == null)
            {
                return;
            }
            
            if (PlayerPosition != null && customOverwrite.ChangePlayerPosition)
            {
                PlayerPosition.localPosition = customOverwrite.PlayerPosition;
            }

            if (SpawnPoints != null && customOverwrite.ChangeEnemyPositions)
            {
                // Returning here also skips the pet section below.
                if (SpawnPoints.Length == 0)
                {
                    return;
                }
                
                for (int i = 0; i < SpawnPoints.Length; i++)
                {
                    // We kinda rely on them being set as children sorted from left to right
                    var spawnPoint = SpawnPoints[i];
                    if (spawnPoint != null)
                    {
                        if (customOverwrite.EnemyPositions.Count <= i)
                        {
                            break;
                        }
                        
                        var pos = customOverwrite.EnemyPositions[i];
                        spawnPoint.localPosition = pos;
                    }
                }
            }
            
            if (PetPositons != null && customOverwrite.ChangePetPositions)
            {
                if (PetPositons.Length == 0)
                {
                    return;
                }
                
                // The layout is chosen for the number of anchors, not for the current number of
                // pets.
                var positions = customOverwrite.GetPositionsForPetCount(PetPositons.Length);
                if(positions == null)
                {
                    return;
                }
                
                for (int i = 0; i < PetPositons.Length; i++)
                {
                    // We kinda rely on them being set as children sorted from left to right
                    var spawnPoint = PetPositons[i];
                    if (spawnPoint != null)
                    {
                        if (positions.Count <= i)
                        {
                            break;
                        }
                        
                        var pos = positions[i];
                        spawnPoint.localPosition = pos;
                    }
                }
            }
        }

        /// <summary>
        /// The count from the last completed update. Only the one-pet branch reads it, to snap
        /// instead of tween when going from 0 to 1.
        /// </summary>
        int _previousPetCount;
        public void PetCountChanged()
        {
            // This runs before the override check, so pets are rebound to anchors even when there
            // is no override.
            ReorderPets();
            int newCount = Dungeon.Pets.Count;
            void CacheValues()
            {
                _previousPetCount = newCount;
            }
            DungeonSpawnPositions customOverwrite = Dungeon.SpawnPositionSetting;
            if(customOverwrite == null) {
                return;
            }
            if (PetPositons != null)
            {
                if(PetPositons.Length == 0)
                {
                    return;
                }

                // The zero case kills tweens but leaves _previousPetCount unchanged. Going 2 → 0 →
                // 1 therefore tweens rather than snaps.
                if (newCount == 0)
                {
                    foreach (var item in PetPositons)
                    {
                        if(item != null)
                        {
                            DOTween.Kill(item);
                        }
                    }
                    return;
                }
                
                if (newCount == 1)
                {
                    var item = PetPositons[0];
                    if(item == null)
                    {
                        return;
                    }
                    
                    var positions = customOverwrite.GetPositionsForPetCount(1);
                    if(positions == null)
                    {
                        return;
                    }
                    // Going from 0 to 1 pet places the anchor at once; any other transition to one
                    // pet moves it over 0.2 s.
                    if(_previousPetCount == 0)
                    {
                        DOTween.Kill(item);
                        item.localPosition = positions[0];
                        CacheValues();
                        return;
                    }
					DOTween.Kill(item);
					item.DOLocalMove(positions[0], 0.2f).SetEase(Ease.InOutSine);
					CacheValues();
                    return;
                }
                var p = customOverwrite.GetPositionsForPetCount(newCount);
                if(p == null)
                {
                    return;
                }
                // The loop is bounded by the live pet count, so PetPositons must have at least
                // newCount entries.
                for (int i = 0; i < newCount; i++)
                {
                    var item = PetPositons[i];
                    if(item != null)
                    {
                        if(p.Count <= i)
                        {
                            break;
                        }
                        var pos = p[i];
                        DOTween.Kill(item);
                        item.DOLocalMove(pos, 0.2f).SetEase(Ease.InOutSine);
                    }
                }
            }
			// This is also reached when PetPositons is null, which keeps the cached count current.
			CacheValues();
        }

        public void ReorderPets()
        {
	        // Each pet's stored Position becomes its list index, so removing a pet shifts all
	        // later pets down one anchor.
	        for (int i = 0; i < Dungeon.Pets.Count; i++)
	        {
		        
		        Pets.Pet pet = Dungeon.Pets[i];
		        pet.PetData.Position = i;
		        pet.ReorderPosition(PetPositons[i], 0.5f);
	        }
        }
    }

    /// <summary>
    /// Type of sprites used in rooms
    /// </summary>
    [Serializable]
    public class RoomSprite
    {
        /// <summary>
        /// The key GetRoomSprite matches on.
        /// </summary>
        public ERoomSpriteType Type;
        public Sprite Sprite;
    }
}
