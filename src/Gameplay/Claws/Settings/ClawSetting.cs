/*
 * Asset holding one claw's display text, speeds, prefab and a configuration block per claw kind.
 * GenerateData creates the runtime ClawData that references this asset and copies its Type.
 */
using Gameplay.Claws.Data;
using UnityEngine;
using Utils;

namespace Gameplay.Claws.Settings
{
    public class ClawSetting : ScriptableObjectGUID
    {
        public Color TextColor;
        public EClawType Type;
        public bool CanBeUsedByPlayer;
        public TranslationTerm Name = new();
        public TranslationTerm Description = new();
        public float HorizontalSpeed;
        public float VerticalSpeed;
        public NormalClawSettings NormalClawSettings;
        public MagnetClawSettings MagnetClawSettings;
        public TentacleClawSettings TentacleClawSettings;
        public HarpoonClawSettings HarpoonClawSettings;
        public AntiGravityClawSettings AntigravityClawSettings;
        public SlingShotClawSettings SlingShotClawSettings;
        public StickyCaneClawSettings StickyCaneClawSettings;
        public PropellerClawSettings PropellerClawSettings;
        public Claw Prefab;
        
        /// <summary>
        /// The data keeps a reference to this asset rather than copying its fields.
        /// </summary>
        public ClawData GenerateData()
        {
            var data = new ClawData
            {
                Setting = this,
                Type = Type,
            };
            return data;
        }

    }
}
