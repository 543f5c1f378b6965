/*
 * MagnetClaw lowers its slider until one of four things happens: it reaches a low limit, its
 * sensor has touched items long enough, 10 seconds pass, or it is interrupted. It then turns on a
 * PointEffector2D that pulls MagnetLayer colliders, waits, and rises. The player version then
 * slides right to the drop position. The routines only write ClawState; FixedUpdate reads it each
 * physics step to switch the effector, sprite and looping sound volume. _magnetStrength is pushed
 * into the effector every step as a negative magnitude, which attracts. At the drop it is ramped
 * up to zero before the magnet is turned off.
 */
using System.Collections;
using Gameplay.Claws.Settings;
using UnityEngine;

namespace Gameplay.Claws
{
    public class MagnetClaw : Claw
    {
        /// <summary>
        /// The sensor checked while descending, and at the drop point for TriggerLayer contact.
        /// </summary>
        public Collider2D NearbyItemTrigger;
        /// <summary>
        /// Contact with this layer ends the descent after more than 0.1 s, against more than 1 s
        /// for the general items layer.
        /// </summary>
        public LayerMask TriggerLayer;
        /// <summary>
        /// The only layer the effector acts on, set in Init.
        /// </summary>
        public LayerMask MagnetLayer;
        public SpriteRenderer MagnetClawRenderer;
        public Sprite MagnetClawActive;
        public Sprite MagnetClawInactive;

        public PointEffector2D MagnetEffector;
        public CapsuleCollider2D MagnetEffectorCollider;

        internal MagnetClawSettings Config => this.Data.Setting.MagnetClawSettings;

        /// <summary>
        /// Written only by the routines and read by FixedUpdate; the two states map to effector on
        /// or off.
        /// </summary>
        internal EMagnetClawState ClawState;

        /// <summary>
        /// Set by InterruptCommand; cleared when each descent starts.
        /// </summary>
        bool _earlyExit;
        /// <summary>
        /// The effector force, applied every physics step. Init sets it to the negated config
        /// strength; only PickUpRoutine's drop ramp changes it afterwards.
        /// </summary>
        float _magnetStrength;
        AudioSource _magnetSound;
        /// <summary>
        /// One loudness picked in Init and reused whenever the magnet is active.
        /// </summary>
        float _defaultMagnetVolume;

        /// <summary>
        /// The effector's capsule is scaled on both axes by the global multiplier. For example,
        /// size (2, 3) with multiplier 1.5 becomes (3, 4.5).
        /// </summary>
        protected override void Init()
        {
            MagnetEffector.useColliderMask = true;
            MagnetEffector.colliderMask = (int)MagnetLayer;
            _magnetStrength = -Config.MagnetStrength;

            ClawState = EMagnetClawState.Inactive;

            var size = MagnetEffectorCollider.size;
            size.Scale(new Vector2(Game.Instance.Data.MagnetismMultiplier, Game.Instance.Data.MagnetismMultiplier));
            MagnetEffectorCollider.size = size;

            MagnetClawRenderer.sprite = MagnetClawInactive;
            // The loop sound plays for the claw's whole life; FixedUpdate mutes or unmutes it
            // instead of starting and stopping it.
            _magnetSound = AudioSystem.StartSoundLoop(Platforms.Runtime.Configuration.AudioSettings.MagnetClawSound, Slider.transform.position);
            _magnetSound.volume = 0f;
            _magnetSound.Play();
            _defaultMagnetVolume = Platforms.Runtime.Configuration.AudioSettings.MagnetClawSound.Volume.Random();
        }

        /// <summary>
        /// The force magnitude is set every step, so changes to _magnetStrength during the drop
        /// ramp take effect at once.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();

            MagnetEffector.forceMagnitude = _magnetStrength;
            if (ClawState == EMagnetClawState.Active)
            {
                MagnetEffector.enabled = true;
                MagnetClawRenderer.sprite = MagnetClawActive;
                _magnetSound.volume = _defaultMagnetVolume;
            }
            else if (ClawState == EMagnetClawState.Inactive)
            {
                MagnetEffector.enabled = false;
                MagnetClawRenderer.sprite = MagnetClawInactive;
                _magnetSound.volume = 0f;
            }
        }


        /// <summary>
        /// The sound loop is stopped only if Init started one.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();
            if (_magnetSound != null)
            {
                AudioSystem.StopSoundLoop(_magnetSound);
            }
        }

        /// <summary>
        /// Needs no spawn setup; it yields once and ends.
        /// </summary>
        protected override IEnumerator OnClawSpawned()
        {
            yield return true;
        }

        /// <summary>
        /// The enemy routine; the descent is the same as in PickUpRoutine, but it rises at
        /// MoveSpeed to the spawn point and never goes to the drop point.
        /// </summary>
        public override IEnumerator EnemyClawRoutine(Vector2 startPosition)
        {
            yield return MoveToCustomStartPosition(startPosition);

            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(false);
            ClawState = EMagnetClawState.Inactive;
            var lowLimit = Machine.ClawMachineBox.MagnetClawLowLimit.position.y;
            var reachedBottom = false;
            var activatedTrigger = false;


            _earlyExit = false;
            // Here the 10 second timer advances in the loop header, while triggerTimer carries
            // over from one step to the next.
            for (float timer = 0f, triggerTimer = 0f; !reachedBottom && !activatedTrigger && timer < 10f && !_earlyExit;
                 timer += Time.fixedDeltaTime)
            {
                var newPosition = Slider.position + Vector2.down * (Config.DropSpeed * Time.fixedDeltaTime);
                newPosition.y = Mathf.Max(newPosition.y, lowLimit);
                Slider.MovePosition(newPosition);

                reachedBottom = Slider.position.y <= lowLimit;

                // Both sensors are sampled before the physics step and judged after it. A step
                // with neither contact resets triggerTimer, so contact must be continuous.
                var triggered = NearbyItemTrigger.IsTouchingLayers(Platforms.Runtime.Configuration.ItemsLayerMask);
                var triggeredmetal = NearbyItemTrigger.IsTouchingLayers(TriggerLayer.value);
                yield return new WaitForFixedUpdate();

                if (_earlyExit) break;
                if (triggered | triggeredmetal)
                {
                    triggerTimer += Time.fixedDeltaTime;
                    // TriggerLayer contact counts once it passes 0.1 s; contact with only the
                    // items layer must pass 1 s.
                    if ((!triggeredmetal && triggerTimer > 1f) || (triggeredmetal && triggerTimer > .1f))
                        activatedTrigger = true;
                }
                else
                {
                    triggerTimer = 0f;
                }
            }

            // The magnet comes on however the descent ended, even after an interrupt.
            ClawState = EMagnetClawState.Active;

            // The 1.5 s hold lets the effector pull items up to the claw before it rises.
            yield return new WaitForSeconds(1.5f);

            var reachedTop = false;
            while (!reachedTop)
            {
                var newPosition = Slider.position + Vector2.up * (Config.MoveSpeed * Time.fixedDeltaTime);
                newPosition.y = Mathf.Min(newPosition.y, Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y);
                Slider.MovePosition(newPosition);

                reachedTop = Slider.position.y >= Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y;
                yield return new WaitForFixedUpdate();
            }

            // Puts back the top wall that was turned off for the rise.
            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(true);
            yield return new WaitForSeconds(.25f);
        }

        protected override void Drop()
        {
            StartCoroutine(PickUpRoutine());
        }

        public override void InterruptCommand()
        {
            _earlyExit = true;
        }

        /// <summary>
        /// The player's sequence: descend, attract, rise at PickupSpeed to StartPosition, pause,
        /// then slide right to DropPosition.
        /// </summary>
        IEnumerator PickUpRoutine()
        {
            var reachedBottom = false;
            var activatedTrigger = false;
            _earlyExit = false;
            var timer = 0f;
            var triggerTimer = 0f;
            ClawState = EMagnetClawState.Inactive;
            var lowLimit = Machine.ClawMachineBox.MagnetClawLowLimit.position.y;
            while (!reachedBottom && !activatedTrigger && timer < 10f && !_earlyExit)
            {
                var newPosition = Slider.position + Vector2.down * (Config.DropSpeed * Time.fixedDeltaTime);
                newPosition.y = Mathf.Max(newPosition.y, lowLimit);
                Slider.MovePosition(newPosition);

                reachedBottom = Slider.position.y <= lowLimit;

                var triggered = NearbyItemTrigger.IsTouchingLayers(Platforms.Runtime.Configuration.ItemsLayerMask);
                var triggeredmetal = NearbyItemTrigger.IsTouchingLayers(TriggerLayer.value);
                yield return new WaitForFixedUpdate();

                if (_earlyExit) break;
                if (triggered | triggeredmetal)
                {
                    triggerTimer += Time.fixedDeltaTime;
                    if ((!triggeredmetal && triggerTimer > 1f) || (triggeredmetal && triggerTimer > .1f))
                        activatedTrigger = true;
                }
                else
                {
                    triggerTimer = 0f;
                }

                timer += Time.fixedDeltaTime;
            }


            ClawState = EMagnetClawState.Active;

            yield return new WaitForSeconds(1.5f);

            var reachedTop = false;
            while (!reachedTop)
            {
                var newPosition = Slider.position + Vector2.up * (Config.PickupSpeed * Time.fixedDeltaTime);
                newPosition.y = Mathf.Min(newPosition.y, Machine.ClawMachineBox.StartPosition.position.y);
                Slider.MovePosition(newPosition);

                reachedTop = Slider.position.y >= Machine.ClawMachineBox.StartPosition.position.y;
                yield return new WaitForFixedUpdate();
            }
            yield return new WaitForSeconds(.25f);

            var reachedDropPoint = false;
            while (!reachedDropPoint)
            {
                var newPosition = Slider.position + Vector2.right * (Config.MoveSpeed * Time.fixedDeltaTime);
                newPosition.x = Mathf.Min(newPosition.x, Machine.ClawMachineBox.DropPosition.position.x);
                Slider.MovePosition(newPosition);

                reachedDropPoint = Slider.position.x >= Machine.ClawMachineBox.DropPosition.position.x;
                yield return new WaitForFixedUpdate();
            }

            // The drop is only made and reported when the sensor is still touching TriggerLayer at
            // the drop point. Otherwise the routine goes straight to the final switch-off.
            if (NearbyItemTrigger.IsTouchingLayers(TriggerLayer.value))
            {
                // Strength rises by 10 per second and is capped at 0. For example, -20 reaches 0
                // after 2 seconds (100 steps of 0.02). The loop checks the effector's own value,
                // which FixedUpdate copies over after each step.
                while (MagnetEffector.forceMagnitude < 0)
                {
                    yield return new WaitForFixedUpdate();
                    _magnetStrength += Time.fixedDeltaTime * 10f;
                    _magnetStrength = Mathf.Min(0f, _magnetStrength);
                }

                yield return new WaitForSeconds(.2f);

                // The magnet is switched off 0.2 s after the force reaches zero.
                ClawState = EMagnetClawState.Inactive;

                Machine.OnClawItemsDropped(this);
                DisableClawCollider();
                if (Machine.LastRound)
                {
                    // Holds 2 s on the last round and 0.75 s otherwise.
                    yield return new WaitForSeconds(2f);
                }
                else
                {
                    yield return new WaitForSeconds(.75f);
                }
            }

            // Both paths end with the magnet off before the machine is told the action is
            // finished.
            ClawState = EMagnetClawState.Inactive;
            yield return new WaitForSeconds(.25f);
            Machine.OnClawActionFinished(this);
        }

        /// <summary>
        /// FixedUpdate handles each of the two values explicitly.
        /// </summary>
        public enum EMagnetClawState
        {
            Active,
            Inactive
        }
    }
}
