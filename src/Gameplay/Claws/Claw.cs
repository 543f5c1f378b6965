/*
 * Base behaviour shared by claws: scripted movement of the slider rigidbody, the rope drawn above
 * the slider, two looping movement sounds, and the spawn, start and despawn journeys that
 * subclasses build on. Init(machine, data) must run first, because Update, FixedUpdate and the
 * movement coroutines read the Machine, Data and sound sources it sets. The movement coroutines
 * step the slider once per fixed update with MovePosition and move the claw between its collision
 * and no-collision layers. Despawn ends by raising a flag that Update turns into destroying the
 * object, and OnDestroy then stops the sound loops.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Gameplay.Claws.Data;
using Gameplay.Items;
using Utils;
using Sirenix.OdinInspector;
using UnityEngine;
using static Platforms.Runtime;

namespace Gameplay.Claws
{
    public abstract class Claw : MonoBehaviour
    {
        public LineRenderer RopeRenderer;
        public Rigidbody2D Slider;
        public bool StartInCenter;
        public bool DespawnInCenter;
        public bool HasCenterOffset;
        [ShowIf("HasCenterOffset")]
        public Vector3 CenterOffset;
        
        /// <summary>
        /// Set false on entry to each spawn or start movement coroutine and true only after its
        /// final pause, and after OnClawSpawned when that is reached.
        /// </summary>
        internal bool SpawnMovementDone;
        
        internal ClawMachine Machine;
        internal ClawData Data;
        
        /// <summary>
        /// True from DropClaw until the next Init or the end of MoveToCustomStartPosition.
        /// </summary>
        internal bool HasDropped;
        
        private AudioSource _horizontalMoveSound;
        private AudioSource _verticalMoveSound;
        
        /// <summary>
        /// Slider position from the previous FixedUpdate, used to measure movement per physics step
        /// for the sound volumes.
        /// </summary>
        private Vector2 _previousSliderPosition;
        private float _horizontalMoveVolume;
        private float _verticalMoveVolume;

        /// <summary>
        /// Raised at the end of Despawn; Update performs the actual Destroy on the next frame.
        /// </summary>
        private bool _shouldDestroy;

        public abstract IEnumerator EnemyClawRoutine(Vector2 startPosition);
        protected abstract void Init();
        protected abstract void Drop();
        public abstract void InterruptCommand();
        protected abstract IEnumerator OnClawSpawned();

        public void Init(ClawMachine machine, ClawData data)
        {
            // The claw starts on the no-collision layer; MoveToCustomStartPosition switches it to
            // the collision layer only once the claw has reached its start point.
            DisableClawCollider();
            
            RopeRenderer.enabled = false;
            
            Machine = machine;
            Data = data;
            HasDropped = false;
            
            _previousSliderPosition = Slider.position;
            
            // Both loops start at volume 0 and run for the claw's whole life: FixedUpdate only
            // adjusts their volume, and OnDestroy stops them.
            _horizontalMoveSound = AudioSystem.StartSoundLoop(Configuration.AudioSettings.ClawMoveSound, Slider.transform.position);
            _horizontalMoveSound.volume = 0f;
            _horizontalMoveSound.Play();
            
            _verticalMoveSound = AudioSystem.StartSoundLoop(Configuration.AudioSettings.ClawDropSound, Slider.transform.position);
            _verticalMoveSound.volume = 0f;
            _verticalMoveSound.Play();
            
            // Subclass setup runs last so that it can rely on Machine and Data already being
            // assigned.
            Init();
        }

        public virtual void Update()
        {
            if (_shouldDestroy)
            {
                if (gameObject != null)
                {
                    Destroy(gameObject);
                }
                
                // Returning here keeps the rope code below from running on an object already
                // queued for destruction.
                return;
            }
            
            RopeRenderer.enabled = true;
            RopeRenderer.positionCount = 2;
            RopeRenderer.SetPosition(0, Slider.transform.position);
            // The rope runs vertically from the slider to 5 units above the box's StartPosition
            // height, at the slider's current x.
            RopeRenderer.SetPosition(1, new Vector3(Slider.transform.position.x, Machine.ClawMachineBox.StartPosition.position.y + 5, 0));
        }

        public virtual void FixedUpdate()
        {
            // Moving more than 0.02 units on an axis since the previous physics step counts as
            // movement; any smaller change silences that axis immediately.
            if (Mathf.Abs(Slider.position.x - _previousSliderPosition.x) - 0.02f > 0)
            {
                // Eases the volume toward full. With a 0.02 s step, t is 0.1, so the volume goes 0
                // → 0.1 → 0.19 → 0.271 over successive moving steps.
                _horizontalMoveVolume = Mathf.Lerp(_horizontalMoveVolume, 1f, Time.fixedDeltaTime * 5f);
            }

            else
            {
                _horizontalMoveVolume = 0f;
            }
            
            if (Mathf.Abs(Slider.position.y - _previousSliderPosition.y) - 0.02f > 0)
            {
                _verticalMoveVolume = Mathf.Lerp(_verticalMoveVolume, 1f, Time.fixedDeltaTime * 5f);
            }

            else
            {
                _verticalMoveVolume = 0f;
            }

            _horizontalMoveSound.volume = _horizontalMoveVolume;
            _verticalMoveSound.volume = _verticalMoveVolume;
            
            // Stored after the comparisons, so the next step measures only its own movement.
            _previousSliderPosition = Slider.position;
        }

        public virtual void MoveRight(float speedModifier = 1f)
        {
            // The limit test reads the current position, so the last allowed step can carry the
            // slider past RightLimit by up to HorizontalSpeed × speedModifier × fixedDeltaTime;
            // the same holds for LeftLimit below.
            if (Slider.position.x < Machine.ClawMachineBox.RightLimit.position.x)
            {
                Slider.MovePosition(Slider.position + Vector2.right * (Data.Setting.HorizontalSpeed * speedModifier * Time.fixedDeltaTime));
            }
        }

        public virtual void MoveLeft(float speedModifier = 1f)
        {
            if (Slider.position.x > Machine.ClawMachineBox.LeftLimit.position.x)
            {
                Slider.MovePosition(Slider.position - Vector2.right * (Data.Setting.HorizontalSpeed * speedModifier * Time.fixedDeltaTime));
            }
        }

        public void DropClaw()
        {
            // HasDropped is set before the subclass Drop runs, so it already reads true inside
            // Drop.
            HasDropped = true;
            Drop();
        }

        public IEnumerator MoveToSpawnPosition(int positionIndex)
        {
            SpawnMovementDone = false;
            
            bool reachedSpawnPos = false;
            // An index past the end of the spawn point array falls back to the reserve point; with
            // 3 spawn points, index 3 uses ClawReserveSpawnPoint.
            Transform spawnPosition = positionIndex >= Machine.ClawMachineBox.ClawSpawnPoints.Length
                ? Machine.ClawMachineBox.ClawReserveSpawnPoint
                : Machine.ClawMachineBox.ClawSpawnPoints[positionIndex];
            
            while (!reachedSpawnPos)
            {
                if (Slider == null)
                {
                    break;
                }
                
                // Moves right only, so a spawn point to the left of the slider ends the loop after
                // a single step.
                Slider.MovePosition(Slider.position + Vector2.right * (Data.Setting.HorizontalSpeed * Time.fixedDeltaTime));
                reachedSpawnPos = Slider.position.x >= spawnPosition.position.x;
                yield return new WaitForFixedUpdate();
            }
            
            yield return new WaitForSeconds(0.2f);
            
            SpawnMovementDone = true;
        }

        public IEnumerator MoveToStartPosition()
        {
            SpawnMovementDone = false;
            
            Vector3 position = Machine.ClawMachineBox.StartPosition.position;
            // StartInCenter replaces the box start position with its centre, and CenterOffset is
            // added only in that case.
            if (StartInCenter)
            {
                position = Machine.ClawMachineBox.CenterPosition.position;
                if (HasCenterOffset)
                {
                    position += CenterOffset;
                }
            }
            
            yield return MoveToCustomStartPosition(position);
        }

        public IEnumerator MoveToCustomStartPosition(Vector2 startPosition)
        {
            SpawnMovementDone = false;
            
            bool reachedStartPos = false;
            yield return new WaitForFixedUpdate();

            // The direction is chosen once: right when the slider is left of the target, otherwise
            // left. The else-if condition is the exact complement, so one of the two loops always
            // runs.
            if (Slider.position.x < startPosition.x)
            {
                while (!reachedStartPos)
                {
                    if (Slider == null)
                    {
                        break;
                    }
                    Slider.MovePosition(Slider.position + Vector2.right * (Data.Setting.HorizontalSpeed * Time.fixedDeltaTime));
                    // Stops at the first check that reads the target x or beyond, so the final x
                    // can lie past the target by up to one step.
                    reachedStartPos = Slider.position.x >= startPosition.x;
                    yield return new WaitForFixedUpdate();
                }
            }
            
            else if(Slider.position.x >= startPosition.x)
            {
                while (!reachedStartPos)
                {
                    if (Slider == null)
                    {
                        break;
                    }
                    
                    Slider.MovePosition(Slider.position + Vector2.left * (Data.Setting.HorizontalSpeed * Time.fixedDeltaTime));
                    // This loop stops only once the slider is strictly left of the target, so a
                    // slider that starts exactly on the target still moves left.
                    reachedStartPos = Slider.position.x < startPosition.x;
                    yield return new WaitForFixedUpdate();
                }
            }
            
            yield return new WaitForSeconds(0.5f);
            
            bool reachedYPos = false;            
            
            // Descends only: the loop ends once y is at or below the target, so a target above the
            // slider ends it after one step.
            while (!reachedYPos)
            {
                // this == null uses Unity's destroyed-object check, which ends the descent if the
                // claw was destroyed while the coroutine was yielding.
                if (this == null)
                {
                    break;
                }
                    
                Slider.MovePosition(Slider.position + Vector2.down * (Data.Setting.VerticalSpeed * Time.fixedDeltaTime));
                reachedYPos = Slider.position.y <= startPosition.y;
                yield return new WaitForFixedUpdate();
            }
            
            yield return new WaitForSeconds(0.2f);

            // Only a live claw gets the collision layer and the subclass OnClawSpawned; in both
            // branches SpawnMovementDone ends true, so the flag never stays false.
            if (this != null)
            {
                
                transform.SetLayerRecursive(Configuration.ClawCollisionLayer);
                
                yield return OnClawSpawned();
                
                SpawnMovementDone = true;
            }
            
            else
            {
                SpawnMovementDone = true;
            }
            
            // Runs after both branches, so a claw that finishes this journey always begins
            // undropped.
            HasDropped = false;
        }

        protected void DisableClawCollider()
        {
            if (gameObject == null)
            {
                return;
            }
            
            transform.SetLayerRecursive(Configuration.ClawNoCollisionLayer);
        }

        public IEnumerator Despawn()
        {
            // A centre despawn keeps the centre's x but uses the despawn point's height.
            if (DespawnInCenter)
            {
                Vector3 position = Machine.ClawMachineBox.CenterPosition.position;
                position.y = Machine.ClawMachineBox.ClawDespawnPoint.position.y;
                
                yield return Despawn(position);
            }
            
            else
            {
                yield return Despawn(Machine.ClawMachineBox.ClawDespawnPoint.position);
            }
        }

        public IEnumerator Despawn(Vector2 despawnPosition)
        {
            // Switches to the no-collision layer for the whole exit.
            DisableClawCollider();
            
            // Computed before the loop, so a slider already at or right of the target x skips the
            // horizontal leg.
            bool reachedDespawnPos = Slider.position.x >= despawnPosition.x;
            while (!reachedDespawnPos)
            {
                if (Slider != null)
                {
                    Slider.MovePosition(Slider.position + Vector2.right * (Data.Setting.HorizontalSpeed * Time.fixedDeltaTime));
                    reachedDespawnPos = Slider.position.x >= despawnPosition.x;
                    yield return new WaitForFixedUpdate();
                }
                
                else
                {
                    break;
                }
            }
            
            yield return new WaitForSeconds(0.5f);
            
            reachedDespawnPos = false;
            while (!reachedDespawnPos)
            {
                if (Slider != null)
                {
                    // Rises until y reaches the despawn height; a null Slider breaks either loop
                    // and still lets the destroy flag be raised.
                    Slider.MovePosition(Slider.position + Vector2.up * (Data.Setting.VerticalSpeed * Time.fixedDeltaTime));
                    reachedDespawnPos = Slider.position.y >= despawnPosition.y;
                    yield return new WaitForFixedUpdate();
                }
                
                else
                {
                    break;
                }
            }

            _shouldDestroy = true;
        }

        public virtual void OnDestroy()
        {
            // These checks cover a claw destroyed before Init started the loops.
            if (_horizontalMoveSound != null)
            {
                AudioSystem.StopSoundLoop(_horizontalMoveSound);
            }
            
            if (_verticalMoveSound != null)
            {
                AudioSystem.StopSoundLoop(_verticalMoveSound);
            }
        }

        /// <summary>
        /// Virtual, so a subclass can override it; the default asks the machine box for the items
        /// inside its enemy claw trigger.
        /// </summary>
        public virtual List<PickupItem> GetItemsCollectedByEnemy()
        {
            return Machine.ClawMachineBox.GetItemsInEnemyClawTrigger();
        }
    }
}
