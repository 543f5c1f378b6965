/*
 * Serializable claw record pairing a type with its setting. CreateClaw instantiates the setting's
 * prefab and hands it the machine and this data. Save and Load stream the pair in binary.
 */
using System.IO;
using Gameplay.Claws.Settings;
using UnityEngine;
using Utils;

namespace Gameplay.Claws.Data
{
    [System.Serializable]
    public class ClawData
    {
        public ClawSetting Setting;
        public EClawType Type;
        
        public Claw CreateClaw(ClawMachine machine)
        {
            Claw claw = Object.Instantiate(Setting.Prefab);
            claw.Init(machine, this);
            return claw;
        }
        
        public void Save(BinaryWriter writer)
        {
            writer.Write((int)Type);
            writer.WriteSetting(Setting);
        }

        /// <summary>
        /// Reads in the order Save writes: type as int32, then the setting resolved against the
        /// configured claw list.
        /// </summary>
        public void LoadInternal(BinaryReader reader, uint version)
        {
            Type = (EClawType)reader.ReadInt32();
            Setting = reader.ReadSetting<ClawSetting>(Platforms.Runtime.Configuration.Claws);
        }

        public static ClawData Load(BinaryReader reader, uint version)
        {
            var data = new ClawData();
            data.LoadInternal(reader, version);
            return data;
        }
    }
}
