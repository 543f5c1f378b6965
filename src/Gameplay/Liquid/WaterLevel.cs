/*
 * Moves a liquid surface between StartY and MaxY by a fill level from 0 to 1, and sets the
 * buoyancy density and tint of the current liquid. Level changes run as coroutines that tween the
 * level over time through UpdateWaterLevel, which stores the level and moves the object each
 * frame. The liquid setting is taken from the default liquid on the first fill, or set by
 * ChangeLiquid. ApplyEffect then uses that setting and the Trigger collider to act on items
 * touching the liquid. Awake must run before any other call, because it caches the buoyancy
 * effector and the renderer.
 */
using System.Collections;
using Gameplay.Abilities;
using Gameplay.Combatants;
using Gameplay.Enemies;
using Gameplay.Fighters;
using Gameplay.Items;
using Gameplay.Items.Settings;
using Gameplay.Liquid.Settings;
using Gameplay.Statistics;
using static Platforms.Runtime;
using UnityEngine;

namespace Gameplay.Liquid
{
    public class WaterLevel : MonoBehaviour
    {
        /// <summary>
        /// StartY and MaxY are the local Y positions for level 0 and level 1; with StartY -4 and
        /// MaxY 2, level 0.5 places the object at -1.
        /// </summary>
        public float StartY;
        public float MaxY;
        public Collider2D Trigger;
        private BuoyancyEffector2D _buoyancy;
        private SpriteRenderer _renderer;
        /// <summary>
        /// Fill level from 0 (empty) to 1 (full); ApplyEffect, IsSubmerged and GetWaterLevel all
        /// read it.
        /// </summary>
        private float _currentLevel;
        /// <summary>
        /// Null until the first real level change or a call to ChangeLiquid; ApplyEffect does
        /// nothing while it is null.
        /// </summary>
        private LiquidSetting _setting;

        public void Awake()
        {
            _buoyancy = GetComponent<BuoyancyEffector2D>();
            _renderer = GetComponent<SpriteRenderer>();
            _currentLevel = 0;
        }

        /// <summary>
        /// The tween time equals the size of the change, so going from 0.2 to 0.7 takes 0.5
        /// seconds; a request equal to the current level does nothing.
        /// </summary>
        public IEnumerator ChangeWaterLevel(Combatant source, float level, System.Random rnd)
        {
            level = Mathf.Clamp01(level);
            var change = Mathf.Abs(_currentLevel - level);
            if (change > 0)
            {
                // When no liquid has been chosen yet, the first fill uses the default liquid and
                // applies its density and colour.
                if (_setting == null)
                {
                    _setting = Configuration.DefaultLiquid;
                    _buoyancy.density = _setting.Density;
                    _buoyancy.useColliderMask = true;
                    _renderer.color = _setting.Color;
                }
                yield return UpdateWaterLevel(level, change);
                // Trigger filled machine effect (Only when filling, and not when reaching watermark from draining)
                if (source is Fighter && level > _currentLevel && level > 0.5f)
                {
                    yield return Combatant.ExecuteStatusEffectsOnAll(AbilityTriggerType.OnLiquidFilledIntoMachine, rnd, source);
                }
            }
        }
        /// <summary>
        /// Density and the setting change at once; the colour fades over about 0.1 seconds because
        /// lerp rises by deltaTime times 10 each frame, or snaps at once when the level is empty.
        /// </summary>
        public IEnumerator ChangeLiquid(LiquidSetting setting)
        {
            _setting = setting;
            _buoyancy.density = setting.Density;
            _buoyancy.useColliderMask = true;
            if (_currentLevel <= 0)
            {
                _renderer.color = setting.Color;
                yield break;
            }
            var startColor = _renderer.color;
            var endColor = setting.Color;
            var lerp = 0f;
            while (lerp < 1f)
            {
                _renderer.color = Color.Lerp(startColor, endColor, lerp);
                lerp += Time.deltaTime * 10f;
                yield return true;
            }
            _renderer.color = endColor;

        }
        /// <summary>
        /// Lowers the level over one second but never below MinimumWaterLevel; at 0.8, draining 0.3
        /// with a minimum of 0.2 targets 0.5.
        /// </summary>
        public IEnumerator DrainWater(float percentage)
        {
            yield return UpdateWaterLevel(Mathf.Max(Game.Instance.Data.MinimumWaterLevel, _currentLevel - percentage),1f);
        }
        /// <summary>
        /// Negative targets become 0, but targets above 1 are not clamped here. Changes of 0.001 or
        /// less are ignored, so no stat is recorded and no frame is spent.
        /// </summary>
        private IEnumerator UpdateWaterLevel(float targetLevel, float time)
        {
            if (targetLevel <= 0f)
            {
                targetLevel = 0f;
            }
            if (Mathf.Abs((float)(targetLevel - _currentLevel)) > 0.001f) //Only tween when really changes the level
            {
                if (targetLevel >= 1f)
                {
                    Game.Instance.Data.Statistics.SetStat(EStatisticType.TotalTimesWaterFilled, 1);
                }
                var startLevel = _currentLevel;
                var progress = 0f;
                if (time <= 0)
                {
                    UpdateWaterLevel(targetLevel);
                }
                // Each frame is placed before progress advances, so the loop ends on the last
                // frame placed below 1, and the exact target is set after it.
                while (progress < 1)
                {
                    var lerp = Mathf.Lerp(startLevel, targetLevel, progress);
                    UpdateWaterLevel(lerp);
                    yield return true;
                    progress += Time.deltaTime / time;
                }
                UpdateWaterLevel(targetLevel);
            }
        }

        /// <summary>
        /// Mathf.Lerp clamps its factor, so a level above 1 still places the object at MaxY while
        /// _currentLevel keeps the larger value.
        /// </summary>
        private void UpdateWaterLevel(float targetLevel)
        {
            _currentLevel = targetLevel;
            var pos = gameObject.transform.localPosition;
            pos.y = Mathf.Lerp(StartY, MaxY, targetLevel);
            gameObject.transform.localPosition = pos;
        }

        /// <summary>
        /// The effect applies only when a liquid with an effect is set, the item matches the
        /// liquid's Target, the level is above 0.01, and the trigger touches the item's main
        /// collider.
        /// </summary>
        public void ApplyEffect(PickupItem item)
        {
            if (_setting == null) return;
            if (_setting.Effect == ELiquidEffectType.None) return;
            if(!_setting.Target.IsTarget(item)) return;
            if (_currentLevel <= 0.01f) return;
            if (Trigger.IsTouching(item.MainCollider))
            {
                switch (_setting.Effect)
                {
                    case ELiquidEffectType.ApplyItemEffect:
                        item.ApplyItemEffect(this, _setting.ItemEffect);
                        break;
                    case ELiquidEffectType.ReplaceItems:
                        // Avoid replacing the item multiple times.
                        if (item.Data.Setting != _setting.ItemReplacement)
                        {
                            item.ChangeData(
                                _setting.ItemReplacement.GenerateData(),
                                keepCollider: _setting.KeepItemColliders);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Levels at or below 0.01 count as empty, so no item is reported as submerged even when
        /// the colliders touch.
        /// </summary>
        public bool IsSubmerged(PickupItem item)
        {
            if (_currentLevel <= 0.01f) return false;
            return Trigger.IsTouching(item.MainCollider);
        }

        public float GetWaterLevel()
        {
            return _currentLevel;
        }
        /// <summary>
        /// Returns null before the first fill and before any call to ChangeLiquid.
        /// </summary>
        public LiquidSetting GetLiquid()
        {
            return _setting;
        }
    }
}
