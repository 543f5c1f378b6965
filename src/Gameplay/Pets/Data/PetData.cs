/*
 * Runtime combat data for one pet: its slot index, whether it is permanent, its setting and its
 * chosen skin. CreatePet spawns the pet object under the room's pet slot for that index and
 * initializes it.
 */
using Gameplay.Combatants;
using Gameplay.Pets.Settings;
using static Platforms.Runtime;
using UnityEngine;
using Utils;
using Random = System.Random;

namespace Gameplay.Pets.Data
{
    public class PetData : CombatantData
    {
        public int Position;
        public bool IsPermanent;
        public Settings.PetSetting Setting;
        public PetSkinSetting CurrentSkin;
        
        public Pet CreatePet(Dungeon dungeon, int position, bool isPermanent, PetSkinSetting skin = null)
        {
            var pet = new GameObject(Setting.Name.ToString())
            {
                transform =
                {
                    parent = dungeon.CurrentRoom.PetPositons[position],
                    localPosition = Vector3.zero
                },
                layer = Configuration.DungeonLayer
            }
                .AddComponent<Pet>();
            Position = position;
            IsPermanent = isPermanent;
            // A skin passed in takes priority; either way CurrentSkin is set before Pet.Init reads
            // its sprite and animations.
            CurrentSkin = skin != null ? skin : ChooseDefaultSkin();
            pet.Init(dungeon, this);
            return pet;
        }

        /// <summary>
        /// When HasRandomSkin is set, RandomSkins is given a new System.Random to pick from;
        /// otherwise DefaultSkin is used.
        /// </summary>
        private PetSkinSetting ChooseDefaultSkin()
        {
            if (Setting.HasRandomSkin)
            {
                return Setting.RandomSkins.RandomItem(new Random());
            }
            return Setting.DefaultSkin;
        }
    }
}
