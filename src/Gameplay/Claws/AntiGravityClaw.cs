/*
 * A claw that changes gravity instead of grabbing. On a player drop it reverses the global 2D
 * gravity and the gravity scale of the listed bodies for a configured time and runs its exhausts.
 * It then slides right to the drop position and reports to the machine. As an enemy claw it
 * travels to a start point, turns gravity over for five seconds with the top wall disabled and
 * some items flipped, then rises back to its spawn height. Physics2D.gravity is global, so each
 * routine must reach its restore step to bring gravity back to (0, -9.81).
 */
using System.Collections;
using Cysharp.Threading.Tasks;
using Gameplay.Claws.Settings;
using Gameplay.Items;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;
using static Platforms.Runtime;

namespace Gameplay.Claws
{
    public class AntiGravityClaw : Claw
    {
        public enum EGravityClawState
        {
            Active, Inactive
        }
        
        public AntiGravityExhaust[] Exhausts;
        [ColorUsage(false, true)]
        public Color NormalColor;
        [ColorUsage(false, true)]
        public Color ActiveColor;
        public SpriteRenderer[] ColorChangingSprites;
        public Rigidbody2D[] SwapGravityOnBodies;

        /// <summary>
        /// Active from the start of a gravity flip until the routine switches it back; in
        /// PickUpRoutine that happens after WaitToMoveTime, later than the gravity restore.
        /// </summary>
        internal EGravityClawState ClawState;

        internal AntiGravityClawSettings Config => Data.Setting.AntigravityClawSettings;

        protected override void Init()
        {
            // Resets to the idle colour and leaves every exhaust configured but switched off,
            // because AntiGravityExhaust.Init ends by calling StopExhaust.
            ClawState = EGravityClawState.Inactive;
            
            ColorChangingSprites.ForEach(s => s.color = NormalColor);
            
            Exhausts.ForEach(e =>
            {
                e.Init();
            });
        }
        
        protected override IEnumerator OnClawSpawned()
        {
            // Nothing extra happens once the claw is placed; the single yield lets
            // MoveToCustomStartPosition go straight on to marking the spawn done.
            yield return true;
        }
        
        protected override void Drop()
        {
            // Drop returns immediately while the whole flip-and-move sequence runs as a coroutine
            // on this component.
            StartCoroutine(PickUpRoutine());
        }

        public override void InterruptCommand()
        {
            // no commands to interrupt
        }

        public override IEnumerator EnemyClawRoutine(Vector2 startPosition)
        {
            yield return MoveToCustomStartPosition(startPosition);

            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.AntiGraviySound, Slider.transform.position);
            
            ClawState = EGravityClawState.Active;
            
            // on spawn we will disable the top wall, so player clicks can't destroy the claw before the drop
            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(false);
            
            ColorChangingSprites.ForEach(s => s.color = ActiveColor);
            
            // Each listed body has its gravity multiplied by -1, so it accelerates opposite to
            // whatever Physics2D.gravity is set to below.
            SwapGravityOnBodies.ForEach(r => r.gravityScale = -1);
            
            foreach (PickupItem item in Machine.CurrentItems)
            {
                // Random.Range with ints excludes the upper bound, so it yields 0..99, and the
                // test < 30 gives each item an independent 30-in-100 chance of flipping.
                if (Random.Range(0, 100) < 30)
                {
                    item.RigidBody.gravityScale = -1;
                }
            }
            
            Physics2D.gravity = Config.Gravity;
            
            // The enemy flip lasts a fixed five seconds rather than Config.GravityChangeTime.
            yield return new WaitForSeconds(5);
            
            // undo claw stuff
            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(true);
            Physics2D.gravity = new Vector2(0, -9.81f);
            
            foreach (PickupItem item in Machine.CurrentItems)
            {
                // Every current item is set back to scale 1 here, whether or not it was flipped
                // above.
                item.RigidBody.gravityScale = 1;
            }
            
            SwapGravityOnBodies.ForEach(r => r.gravityScale = 1);
            
            ColorChangingSprites.ForEach(s => s.color = NormalColor);

            
            ClawState = EGravityClawState.Inactive;

            bool reachedTop = false;
            while (!reachedTop)
            {
                // Rises at MoveSpeed per second. For example, MoveSpeed 4 with a 0.02 s fixed step
                // adds 0.08 per iteration, and the Min clamp makes the last step stop exactly at
                // the spawn height instead of past it.
                Vector2 newPosition = Slider.position + Vector2.up * (Config.MoveSpeed * Time.fixedDeltaTime);
                newPosition.y = Mathf.Min(newPosition.y, Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y);
                Slider.MovePosition(newPosition);
                // MovePosition takes effect in the next physics step, so this test reads the
                // position from the previous iteration; the loop runs one more yielded iteration
                // at the clamped height before it exits.
                reachedTop = Slider.position.y >= Machine.ClawMachineBox.EnemyClawSpawnPoint.position.y;
                
                yield return new WaitForFixedUpdate();
            }
            
            yield return new WaitForSeconds(0.25f);
        }

        private IEnumerator PickUpRoutine()
        {
            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.AntiGraviySound, Slider.transform.position);
            
            ClawState = EGravityClawState.Active;
            
            ColorChangingSprites.ForEach(s => s.color = ActiveColor);
            
            Exhausts.ForEach(e =>
            {
                e.StartExhaust();
            });
            
            SwapGravityOnBodies.ForEach(r => r.gravityScale = -1);
            
            Physics2D.gravity = Config.Gravity;
            
            // Global gravity stays changed for GravityChangeTime seconds, and it is restored
            // before the body scales and colours.
            yield return new WaitForSeconds(Config.GravityChangeTime);
            
            Physics2D.gravity = new Vector2(0, -9.81f);
            
            SwapGravityOnBodies.ForEach(r => r.gravityScale = 1);
            
            ColorChangingSprites.ForEach(s => s.color = NormalColor);

            // The claw stays Active with its exhausts running for WaitToMoveTime after gravity is
            // normal again, so the effectors keep pushing items during that time.
            yield return new WaitForSeconds(Config.WaitToMoveTime);
            
            ClawState = EGravityClawState.Inactive;
            
            Exhausts.ForEach(e =>
            {
                e.StopExhaust();
            });
            
            // The machine hears about the dropped items before the claw moves away;
            // OnClawActionFinished comes only after the claw reaches DropPosition and waits one
            // more second.
            Machine.OnClawItemsDropped(this);
            
            bool reachedDropPoint = false;
            while (!reachedDropPoint)
            {
                // Uses the same clamped stepping as the enemy rise, but horizontally toward
                // DropPosition.x.
                Vector2 newPosition = Slider.position + Vector2.right * (Config.MoveSpeed * Time.fixedDeltaTime);
                newPosition.x = Mathf.Min(newPosition.x, Machine.ClawMachineBox.DropPosition.position.x);
                Slider.MovePosition(newPosition);
                reachedDropPoint = Slider.position.x >= Machine.ClawMachineBox.DropPosition.position.x;
                
                yield return new WaitForFixedUpdate();
            }
            
            yield return new WaitForSeconds(1f);
            
            Machine.OnClawActionFinished(this);
        }
    }
}
