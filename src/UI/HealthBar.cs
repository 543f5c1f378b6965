/*
 * Mirrors a combatant's health onto a fill bar and a text label every frame, and forwards status
 * effect changes to separate buff and debuff lists. Init must run before the first Update, because
 * Update reads the stored combatant data. The buff, debuff, block and strength displays are
 * optional in Init, and the CanvasGroup is optional in Update.
 */
using System;
using System.Collections.Generic;
using Gameplay.Abilities.StatusEffects;
using Gameplay.Combatants;
using I2.Loc;
using Platforms.Persistency;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    public class HealthBar : MonoBehaviour
    {
        public Image Bar;
        public TMPro.TextMeshProUGUI Text;

        public BlockDisplay Block;
        public StrengthDisplay Strength;
        /// <summary>
        /// Init resets this to 1, and Update copies it to the CanvasGroup each frame when one
        /// exists.
        /// </summary>
        internal float Alpha;
        private CombatantData _data;
        public StatusEffectListDisplay Buffs;
        public StatusEffectListDisplay Debuffs;
        private CanvasGroup _canvasGroup;

        public void Init(CombatantData data)
        {
            _data = data;
            if (Buffs != null)
            {
                Buffs.Init(data, data.StatusEffects, EStatusEffectType.Buff);
            }

            if (Debuffs != null)
            {
                Debuffs.Init(data, data.StatusEffects, EStatusEffectType.Debuff);
            }

            if (Block != null)
            {
                Block.Init(data);
            }

            if (Strength != null)
            {
                Strength.Init(data);
            }
            
            Alpha = 1;
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public void Update()
        {
            // The fill is the fraction of health left; for example, 30 of 120 gives 0.25.
            Bar.fillAmount = (float)((1 / _data.MaxHealth) * _data.Health);
            // Both values are rounded up, so 12.2 of 50 shows "13/50", and a combatant with any
            // health above 0 never shows 0.
            Text.text = Math.Ceiling(_data.Health).ToCompactNumberString() + "/" + Math.Ceiling(_data.MaxHealth).ToCompactNumberString();

            if (Strength != null)
            {
                Strength.UpdateUi();
            }

            if (Block != null)
            {
                Block.UpdateUi();
            }

            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = Alpha;
            }
        }

        public void RemoveStatusEffect(StatusEffectData effect)
        {
            // Effects whose setting says not to show for this combatant are skipped, matching
            // AddStatusEffect. Types other than buff and debuff fall through the switch and change
            // nothing.
            if (!effect.Setting.ShouldShow(_data))
                return;
            switch (effect.Setting.Type)
            {
                case EStatusEffectType.Buff:
                    Buffs.Remove(effect);
                    break;
                case EStatusEffectType.Debuff:
                    Debuffs.Remove(effect);
                    break;
            }
        }

        public void AddStatusEffect(StatusEffectData effect)
        {
            if (!effect.Setting.ShouldShow(_data))
                return;
            switch (effect.Setting.Type)
            {
                case EStatusEffectType.Buff:
                    Buffs.Add(effect);
                    break;
                case EStatusEffectType.Debuff:
                    Debuffs.Add(effect);
                    break;
            }
        }
    }
}
