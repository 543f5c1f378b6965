/*
 * Runtime state of the player's fighter, saved and loaded in binary. CreateFighter makes a
 * GameObject on the dungeon layer at the current room's player position and attaches an
 * initialized Fighter. Save writes the base data, setting, retained block, skin and retained dodge
 * in that order, and LoadInternal reads them back in the same order, skipping fields that the
 * stored version predates.
 */
using System;
using System.IO;
using System.Linq;
using Gameplay.Combatants;
using Gameplay.Fighters.Settings;
using Gameplay.Items.Settings;
using Gameplay.Values;
using static Platforms.Runtime;
using UnityEngine;
using Utils;
using Object = UnityEngine.Object;

namespace Gameplay.Fighters.Data
{
    public class FighterData : CombatantData
    {
        public double RetainedBlock;
        public double RetainedDodge;

        public FighterSetting Setting;
        public SkinSetting CurrentSkin;
        
        public Fighter CreateFighter(Dungeon dungeon)
        {
            var obj = new GameObject(Setting.Name.ToString());
            obj.transform.parent = dungeon.CurrentRoom.PlayerPosition;
            obj.transform.localPosition = Vector3.zero;
            obj.layer = Configuration.DungeonLayer;
            Fighter fighter = obj.AddComponent<Fighter>();
            fighter.Init(dungeon, this);
            return fighter;
        }

        /// <summary>
        /// Restores each non-persistent start value by name. Persistent values, and names missing
        /// from BaseValues, are left untouched.
        /// </summary>
        public void ResetBaseValues()
        {
            foreach (BaseValue startValue in Setting.StartValues)
            {
                if (!startValue.Persistent)
                {
                    BaseValue v = BaseValues.FirstOrDefault(n => n.Name == startValue.Name);

                    if (v != null)
                    {
                        v.Value = startValue.Value;
                    }
                }
            }
        }

        public void ResetPreFight()
        {
            Block = 0;
            Strength = 0;
        }

        /// <summary>
        /// The write order has to match LoadInternal's read order exactly, or every later field is
        /// misread.
        /// </summary>
        public override void Save(BinaryWriter writer)
        {
            base.Save(writer);
            writer.WriteSetting(Setting);
            writer.Write(RetainedBlock);
            writer.WriteSetting(CurrentSkin);
            writer.Write(RetainedDodge);
        }

        public override void LoadInternal(BinaryReader reader, uint version)
        {
            base.LoadInternal(reader, version);
            Setting = reader.ReadSetting<FighterSetting>(Configuration.Fighters);

            // Version thresholds are 5 for RetainedBlock, 14 for CurrentSkin and 19 for
            // RetainedDodge. Through Load, older saves leave the two doubles at 0.
            if (version >= 5)
            {
                RetainedBlock = reader.ReadDouble();
            }

            if (version >= 14)
            {
                CurrentSkin = reader.ReadSetting<SkinSetting>(Configuration.Skins);
            }

            // Covers saves older than version 14 and any null result from ReadSetting by using the
            // fighter's default skin.
            if (CurrentSkin == null)
            {
                CurrentSkin = Setting.DefaultSkin;
            }

            if (version >= 19)
            {
                RetainedDodge = reader.ReadDouble();
            }
        }
        
        public static FighterData Load(BinaryReader reader, uint version)
        {
            FighterData data = new FighterData();
            data.LoadInternal(reader, version);
            return data;
        }
    }
}
