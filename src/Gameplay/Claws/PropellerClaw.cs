/*
 * Runs a propeller claw that tilts its Rotator and pushes items with a 2D area effector for a
 * timed window. On the player path, OnClawSpawned sets Aiming and Drop starts ClawRoutine.
 * ClawRoutine keeps the state at Blowing for PropellerTime seconds, then sets it to Inactive and
 * reports to the machine. Each frame, Update eases the shown angle toward _targetRotation and
 * re-applies the effector settings. While the state is Blowing, Update also reads input (player
 * only), drains the timer bar, spins the propeller sprite and unmutes the sound loop. The enemy
 * path replaces input with an automatic sweep and then raises the slider back to the enemy spawn
 * point.
 */
using System.Collections;
using Gameplay.Claws.Settings;
using Gameplay.Items;
using Gameplay.Items.Settings;
using Rewired;
using UnityEngine;
using static Platforms.Runtime;

namespace Gameplay.Claws
{
    public class PropellerClaw : Claw
    {
        /// <summary>
        /// State drives everything in Update: only Blowing enables the wind effector, reads input,
        /// drains the timer bar, spins the propeller sprite and unmutes the loop.
        /// </summary>
        internal EPropellerClawState State;
        public AreaEffector2D WindEffector;
        public Transform PropellerRotator;
        public Transform Rotator;

        internal PropellerClawSettings Config => Data.Setting.PropellerClawSettings;

        /// <summary>
        /// _targetRotation is the angle that input or the enemy sweep aims at, and MoveLeft and
        /// MoveRight keep it within ±120. _currentRotation trails it and is the angle the Rotator
        /// actually shows.
        /// </summary>
        private float _targetRotation;
        private float _currentRotation;
        private bool _usedByEnemy;
        private float _remainingBlowTime;
        private float _currentSpriteRotation;

        private AudioSource _propellerSound;
        private float _defaultPropellerVolume;
        
        protected override void Init()
        {
            State = EPropellerClawState.Inactive;
            _targetRotation = 0;
            _currentRotation = 0;
            _usedByEnemy = false;
            
            
            // The loop starts at spawn but stays muted until Update sees Blowing. One volume is
            // drawn from the configured range here and reused every time blowing resumes.
            _propellerSound = AudioSystem.StartSoundLoop(Configuration.AudioSettings.PropellerClawSound, Slider.transform.position);
            _defaultPropellerVolume = Configuration.AudioSettings.PropellerClawSound.Volume.Random();
            _propellerSound.volume = 0;
            _propellerSound.Play();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            // The loop is only stopped if Init ran and created it.
            if (_propellerSound != null)
            {
                AudioSystem.StopSoundLoop(_propellerSound);
            }
        }

        protected override void Drop()
        {
            StartCoroutine(ClawRoutine());
        }

        public override IEnumerator EnemyClawRoutine(Vector2 startPosition)
        {
            _usedByEnemy = true;
            yield return MoveToStartPosition();
            
            _targetRotation = 0;

            // The top wall stays off for the whole enemy action and is restored only once the
            // slider is back at the spawn point.
            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(false);
            yield return new WaitForSeconds(1f);
            
            Machine.PropellerClawTimer.gameObject.SetActive(true);
            _remainingBlowTime = Game.Instance.Data.PropellerTime;
            State = EPropellerClawState.Blowing;
            var timer = 0f;
            var reverse = false;
            // The enemy sweeps the target for 7 seconds instead of reading input. The target
            // climbs until it passes 100, then falls until it passes -100. At a rotation speed of
            // 90 per second, one leg from 100 to -100 takes about 2.2 s. The timer bar still
            // drains from PropellerTime, separately from these 7 seconds.
            while (timer < 7f)
            {
                timer += Time.deltaTime;
                if (reverse == false)
                {
                    _targetRotation += Config.RotationSpeed * Time.deltaTime;
                    if (_targetRotation > 100)
                    {
                        reverse = true;
                    }
                }
                else
                {
                    _targetRotation -= Config.RotationSpeed * Time.deltaTime;
                    if (_targetRotation < -100)
                    {
                        reverse = false;
                    }
                }

                yield return true;
            }
            
            State = EPropellerClawState.Inactive;
            Machine.PropellerClawTimer.gameObject.SetActive(false);

            var reachedTop = false;
            while (reachedTop == false)
            {
                // Each physics step raises the slider by VerticalSpeed times the fixed step. The
                // height is capped at the spawn point, so the last step lands exactly on it and
                // ends the loop.
                var movementVector = Slider.position + Vector2.up * Data.Setting.VerticalSpeed * Time.fixedDeltaTime;
                movementVector.y = Mathf.Min(movementVector.y, Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y);
                Slider.MovePosition(movementVector);
                reachedTop = Slider.position.y >= Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y;
                yield return new WaitForFixedUpdate();
            }
            
            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(true);
            yield return new WaitForSeconds(0.25f);
        }
        
        private IEnumerator ClawRoutine()
        {
            // Blowing lasts PropellerTime seconds, and Update drains _remainingBlowTime over the
            // same span, so the bar runs from 1 down to about 0.
            State = EPropellerClawState.Blowing;
            Machine.PropellerClawTimer.gameObject.SetActive(true);
            _remainingBlowTime = Game.Instance.Data.PropellerTime;
            yield return new WaitForSeconds(Game.Instance.Data.PropellerTime);
            Machine.PropellerClawTimer.gameObject.SetActive(false);
            
            State = EPropellerClawState.Inactive;
            // The aim re-centers, and the machine hears about the finished action only after a
            // further 2 s pause.
            _targetRotation = 0;
            
            yield return new WaitForSeconds(2f);
            Machine.OnClawActionFinished(this);
        }

        protected override IEnumerator OnClawSpawned()
        {
            State = EPropellerClawState.Aiming;
            yield return true;
        }

        public override void InterruptCommand()
        {
        }

        public override void Update()
        {
            base.Update();
            
            // This is exponential smoothing: each frame closes a fraction fixedDeltaTime * 10 of
            // the gap. With a 0.02 s fixed step that fraction is 0.2, so a 100-degree gap shrinks
            // to 80, then 64, and so on.
            _currentRotation = Mathf.Lerp(_currentRotation, _targetRotation, Time.fixedDeltaTime * 10);
            Rotator.localEulerAngles = new Vector3(0, 0, _currentRotation);
            
            // The effector settings are written every frame, so config values apply immediately;
            // the effector is enabled only while Blowing.
            WindEffector.colliderMask = (int)Configuration.ItemsLayerMask;
            WindEffector.forceMagnitude = Config.BlowSpeed;
            WindEffector.enabled = State == EPropellerClawState.Blowing;
            WindEffector.forceAngle = Config.BlowAngle; 
            if (State == EPropellerClawState.Blowing)
            {
                if (_usedByEnemy == false)
                {
                    HandleInput();
                }
                UpdateBlowTimer();
                PropellerRotator.localEulerAngles = new Vector3(0, 0, PropellerRotator.localEulerAngles.z + Config.PropellerSpriteRotationSpeed * Time.deltaTime);
                _propellerSound.volume = _defaultPropellerVolume;
            }
            else
            {
                PropellerRotator.localEulerAngles = new Vector3(0, 0, 0);
                _propellerSound.volume = 0;
            }
        }

        private void UpdateBlowTimer()
        {
            _remainingBlowTime -= Time.deltaTime;
            // The fill fraction is remaining time over total time; for example, a PropellerTime of
            // 5 with 2 s left gives 0.4.
            var value = 1 / Game.Instance.Data.PropellerTime * _remainingBlowTime;
            Machine.PropellerClawTimer.UpdatePercentage(value);
        }

        private void HandleInput()
        {
            var rewiredPlayer = ReInput.players.GetPlayer(0);

            var axisValue = rewiredPlayer.GetAxis(RewiredConsts.Action.MoveClawHorizontal);
            // Stick deflection smaller than 0.3 in either direction is ignored.
            var inputThreshold = 0.3f;

            if (Machine.RightButton.Pressed() || rewiredPlayer.GetButton(RewiredConsts.Action.UIRightButton) 
                                              || axisValue >= inputThreshold)
            {
                // A stick past the threshold scales the speed by its deflection, so 0.6 gives 0.6,
                // while a button alone gives full speed 1. If both directions are held, both
                // branches run and cancel each other out.
                var value = Mathf.Min(1,axisValue >= inputThreshold ? axisValue : 1);
                MoveRight(value);
            }

            if (Machine.LeftButton.Pressed() || rewiredPlayer.GetButton(RewiredConsts.Action.UILeftButton)
                                             || axisValue <= -inputThreshold)
            {
                var value = Mathf.Min(1,Mathf.Abs(axisValue) >= inputThreshold ? Mathf.Abs(axisValue) : 1);
                MoveLeft(value);
            }
        }
        
        public override void MoveRight(float speedModifier = 1f)
        {
            // Right lowers the angle and left raises it. The clamp at ±120 lies beyond the ±100
            // turning points of the enemy sweep.
            _targetRotation -= Config.RotationSpeed * speedModifier * Time.deltaTime;
            _targetRotation = Mathf.Max(-120, _targetRotation);
        }

        public override void MoveLeft(float speedModifier = 1f)
        {
            _targetRotation += Config.RotationSpeed * speedModifier * Time.deltaTime;
            _targetRotation = Mathf.Min(120, _targetRotation);
        }
    }
}
