using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;
using Debug = UnityEngine.Debug;

namespace Gameplay
{
    /// <summary>
    /// This ScriptableObject is used to offset the enemy, pet and player spawning positions from the standard settings
    /// They take the form of Vector2 offsets which are added onto the positions in Settings/Pets & Settings/Players
    /// </summary>
    public class DungeonSpawnPositions : ScriptableObject
    {
        // Set the bools, then add any value you want to offset by.
        public bool ChangeRoomPosition;
        public Vector3 RoomOffset;
    
        /// <summary>
        /// Each Change flag chooses whether its matching offset below is used.
        /// </summary>
        public bool ChangePlayerPosition;
        public Vector2 PlayerPosition;
    
        public bool ChangePetPositions;
        
        [SerializeField]private List<PositionEntry> _petPositionEntries = new List<PositionEntry>();

        public bool ChangeEnemyPositions;
        public List<Vector2> EnemyPositions = new List<Vector2>();
        
        // We check for how many pets the player has, and return the list of offsets accordingly.
        public List<Vector2> GetPositionsForPetCount(int petCount)
        {
            for (int i = 0; i < _petPositionEntries.Count; i++)
            {
                if (_petPositionEntries[i].PetPositions.Count == petCount)
                {
                    return _petPositionEntries[i].PetPositions;
                }
            }
        
            Debug.LogError($"No Position Entries Found - returning Null. Please Add a Entry for {petCount} in PetPosition Entries", this);
            return null;
        }

        [System.Serializable]
        public class PositionEntry
        {
            /// <summary>
            /// The length of this list is the pet count the entry applies to.
            /// </summary>
            public List<Vector2> PetPositions = new List<Vector2>();
        }
    }
}
