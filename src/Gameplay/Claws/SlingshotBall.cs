/*
 * Moves one physical slingshot ball that bounces through the machine and removes or collects the
 * items it hits. Launch binds the ball to its claw, machine, settings and collect callback,
 * detaches it and fires it with an impulse. OnCollisionEnter2D kicks the ball away from each
 * contact. Item hits go through a bounce count: the first item is only removed, later ones are
 * collected, and filler is collected at once. HasFinished is set when the ball reaches the target
 * box or the bounce limit; the owning claw polls this flag to destroy the ball.
 */
using System;
using Gameplay.Claws.Settings;
using Gameplay.Items;
using Gameplay.Items.Settings;
using UnityEngine;
using static Platforms.Runtime;

namespace Gameplay.Claws
{
    public class SlingshotBall : MonoBehaviour
    {
        public Rigidbody2D Rigidbody;
        [EnumLayerSelector] public int ColliderLayer;
        public CircleCollider2D Collider;
        public ParticleSystem HitParticles;
        public ParticleSystem Hit2Particles;
        public ParticleSystem RemoveParticles;
            
        private ClawMachine _machine;
        private SlingShotClawSettings _config;
        /// <summary>
        /// Counts only item hits that bounced (filler excluded). The count picks the sound, decides
        /// between removing and collecting, and is compared with MaxBounces.
        /// </summary>
        private int _bounceCount;
        /// <summary>
        /// Once set, all further collisions are ignored; the claw reads this flag to decide when to
        /// destroy the ball.
        /// </summary>
        public bool HasFinished;
        private SlingshotClaw _slingShot;
        private bool _usedByEnemy;
        private Action<PickupItem> _pickUpAction;

        public void Launch(SlingshotClaw claw, ClawMachine machine, SlingShotClawSettings config, Vector2 force, bool usedByEnemy,  Action<PickupItem> collectAction)
        {
            _slingShot = claw;
            _machine = machine;
            _bounceCount = 0;
            _usedByEnemy = usedByEnemy;
            _pickUpAction = collectAction;
            HasFinished = false;
            _config = config;
            // Unparenting lets the ball move in world space apart from the claw. Zeroing the
            // velocity means the impulse alone sets the launch velocity, which is the same
            // assumption ShowTrajectory makes.
            transform.SetParent(null, true);
            Rigidbody.bodyType = RigidbodyType2D.Dynamic;
            gameObject.layer = ColliderLayer;
            Rigidbody.linearVelocity = Vector2.zero;
            Rigidbody.angularVelocity = 0f;
            // Near-vertical shots get their sideways part doubled, so 0.1 becomes 0.2 and -0.15
            // becomes -0.3.
            if (Mathf.Abs(force.x) < 0.2f)
            {
                force.x *= 2;
            }
            Rigidbody.AddForce(force, ForceMode2D.Impulse);
        }

        public void FixedUpdate()
        {
            if (_machine != null)
            {
                if (_machine.ClawMachineBox.TargetBoxTrigger.IsTouching(Collider))
                {
                    HasFinished = true;
                }
            }
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (HasFinished)
            {
                return;
            }
            var contact = collision.contacts[0];
            // This is the vector from the ball's center to the contact. Negated, it points away
            // from what was hit, so every collision, including walls, kicks the ball back by
            // BallBounceForce whatever its incoming velocity.
            var normal = contact.point - Rigidbody.position;
            var reflectedForce = -normal.normalized * _config.BallBounceForce;
            
            var forceMagnitude = 1f;
            var item = collision.gameObject.GetComponent<PickupItem>();
            var defaultCollisionSfx = true;
            // The HasBeenRemoved check keeps an item from being handled twice, for example when a
            // second ball touches it.
            if (item != null && item.HasBeenRemoved == false)
            {
                var shouldBounce = true;
                // Filler is collected immediately without counting as a bounce, and it halves the
                // kick.
                if (item.Data.Setting.Type == EPickupItemType.Filler)
                {
                    shouldBounce = false;
                    // For the player the machine records the pickup; for the enemy only the
                    // callback records it, and the object is hidden rather than destroyed.
                    if (_usedByEnemy == false)
                    {
                        _machine.OnPickedUp(item);
                        item.HasBeenRemoved = true;
                    }

                    _pickUpAction?.Invoke(item);
           
                    if (_usedByEnemy == false)
                    {
                        Destroy(item.gameObject);
                    }
                    else
                    {
                        item.gameObject.SetActive(false);
                    }

                    forceMagnitude = .5f;
                }

                // A split-ball item mirrors the kick sideways and launches an extra ball through
                // the claw, which starts tracking it.
                if (item.HasSplitBallEffect())
                {
                    reflectedForce.x = -reflectedForce.x;
                    _slingShot.CreateNewBall(transform.position, transform.rotation, reflectedForce);
                }

                if (shouldBounce)
                {
                    // For example, the first non-filler item is only removed (count 0 to 1). The
                    // second is collected with the second hit sound (1 to 2). The third and later
                    // ones are collected and also flagged UseTwiceWhenCollected.
                    if (_bounceCount > 0)
                    {
                        if (_bounceCount >= 2)
                        {
                            item.UseTwiceWhenCollected = true;
                            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlingshotHitSound3);
                            PlayParticles(Hit2Particles, item);
                        }
                        else
                        {
                            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlingshotHitSound2);
                            PlayParticles(HitParticles, item);
                        }
                        
                        if (_usedByEnemy == false)
                        {
                            _machine.OnPickedUp(item);
                        }
                        
                        _pickUpAction?.Invoke(item);
                    }
                    else
                    {
                        AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlingshotHitSound1);
                        if (_usedByEnemy == false)
                        {
                            _machine.RemoveItem(item, item.HasSplitBallEffect() == false);
                            PlayParticles(RemoveParticles, item);
                        }
                        else
                        {
                            PlayParticles(RemoveParticles, item);
                        }
                    }
        
                    _bounceCount++;
                    defaultCollisionSfx = false;
                    item.HasBeenRemoved = true;

                    if (_usedByEnemy == false)
                    {
                        Destroy(item.gameObject);
                    }
                    else
                    {
                        item.gameObject.SetActive(false);
                    }
                }
            }

            if (defaultCollisionSfx)
            {
                AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlingshotBounceSound);
            }

            Rigidbody.AddForce(reflectedForce * forceMagnitude, ForceMode2D.Impulse);

            // Only item bounces raise the count, so wall hits alone never end the ball here.
            if (_bounceCount >= _config.MaxBounces)
            {
                HasFinished = true;
            }
        }

        private void PlayParticles(ParticleSystem particles, PickupItem item)
        {
            if (particles != null)
            {
                var spawnedParticles = Instantiate(particles, item.transform.position, Quaternion.identity);
                // The particles are put on the layer one above the item's layer.
                spawnedParticles.gameObject.layer = item.gameObject.layer + 1;
                spawnedParticles.Play();
            }
        }
    }
}
