/*
 * HarpoonArrow fires a dart body away from its base, draws a line from dart to base every frame,
 * pins overlapping pickup items to the dart with breakable joints, then pulls the dart home and
 * re-welds it. HarpoonClaw runs these steps in order: Shoot, then wait up to one second of physics
 * steps or until the hook trigger overlaps an item, then Hook, a 0.2 second pause, Hook again, and
 * ReelBack. After that the slider is driven to a target. _hookedItems only exists after Shoot, so
 * Shoot must come before Hook or ReleaseItems has anything to do. InterruptCommand only cuts the
 * two waiting loops short.
 */
using System.Collections;
using System.Collections.Generic;
using Gameplay.Claws.Settings;
using Gameplay.Items;
using Unity.VisualScripting;
using UnityEngine;

namespace Gameplay.Claws
{
    /// <summary>
    /// The dart and its chain rig are driven by physics; the owning claw calls the methods in shot
    /// order.
    /// </summary>
    public class HarpoonArrow : MonoBehaviour
    {
        /// <summary>
        /// Base and Chain become kinematic and sleep during a shot. ReelBack makes them dynamic
        /// again when it ends.
        /// </summary>
        public Rigidbody2D Base;
        public Rigidbody2D Chain;
        /// <summary>
        /// The dart body: it takes the shot impulse and carries one extra FixedJoint2D per hooked
        /// item.
        /// </summary>
        public Rigidbody2D Rigidbody2D;

        public LineRenderer LineRenderer;
        /// <summary>
        /// Welds the dart to the rig. It is off while the dart flies and back on once ReelBack has
        /// snapped the dart home.
        /// </summary>
        public FixedJoint2D FixedJoint;
        public BoxCollider2D HookTrigger;

        /// <summary>
        /// Maps each hooked item to the joint made for it, so an item is never jointed twice. It
        /// stays null until the first Shoot.
        /// </summary>
        Dictionary<PickupItem, FixedJoint2D> _hookedItems;

        /// <summary>
        /// Freezing and sleeping Base and Chain first keeps the impulse on the dart from dragging
        /// the rest of the rig.
        /// </summary>
        public void Shoot(Vector2 direction, float force)
        {
            Base.bodyType = RigidbodyType2D.Kinematic;
            Chain.bodyType = RigidbodyType2D.Kinematic;
            Base.Sleep();
            Chain.Sleep();

            FixedJoint.enabled = false;

            // Each shot starts a fresh map, so Hook and ReleaseItems only see items from this
            // shot.
            _hookedItems = new Dictionary<PickupItem, FixedJoint2D>();
            Rigidbody2D.AddForce(direction * force, ForceMode2D.Impulse);
            AudioSystem.PlaySoundEffect(Platforms.Runtime.Configuration.AudioSettings.HarpoonClawShootSound, Base.transform.position, 0f);
        }

        /// <summary>
        /// The line is rebuilt each frame from dart to base, so it also stays enabled after the
        /// claw's Init has hidden it.
        /// </summary>
        public virtual void Update()
        {
            LineRenderer.enabled = true;
            LineRenderer.positionCount = 2;
            LineRenderer.SetPosition(0, Rigidbody2D.transform.position);
            LineRenderer.SetPosition(1, Base.transform.position);
        }

        /// <summary>
        /// Only the count from the items-layer overlap matters here. Any overlapping collider, even
        /// one without a PickupItem, returns true.
        /// </summary>
        public bool HasPiercedItems()
        {
            Collider2D[] results = new Collider2D[100];
            var filter = new ContactFilter2D { useLayerMask = true, layerMask = Platforms.Runtime.Configuration.ItemsLayerMask };
            var resultCount = HookTrigger.Overlap(filter, results);

            if (resultCount > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each overlapping collider that has a PickupItem not yet in the map gets a joint from the
        /// dart to the item's body. A second call only adds items that have newly come into the
        /// trigger. At most 100 colliders are read per call.
        /// </summary>
        public void Hook()
        {
            Collider2D[] results = new Collider2D[100];

            var filter = new ContactFilter2D { useLayerMask = true, layerMask = Platforms.Runtime.Configuration.ItemsLayerMask };
            var resultCount = HookTrigger.Overlap(filter, results);

            for (var i = 0; i < resultCount; i++)
            {
                var result = results[i];
                var item = result.GetComponent<PickupItem>();
                if (item != null && !_hookedItems.ContainsKey(item))
                {
                    var fixedJoint = Rigidbody2D.AddComponent<FixedJoint2D>();
                    fixedJoint.connectedBody = item.RigidBody;
                    // A pull above 1000 destroys the joint, which frees the item while it is being
                    // reeled.
                    fixedJoint.breakAction = JointBreakAction2D.Destroy;
                    fixedJoint.breakForce = 1000;
                    // The auto anchor keeps the item at the offset where it was struck, instead of
                    // snapping it onto the dart.
                    fixedJoint.autoConfigureConnectedAnchor = true;
                    item.UseTwiceWhenCollected = true;
                    _hookedItems.Add(item, fixedJoint);
                }
            }
        }

        /// <summary>
        /// On each physics step the dart moves toward Base by speed × fixedDeltaTime and turns
        /// toward Base's rotation at 100 times that rate. For example, with speed 5 and a step of
        /// 0.02, it covers 0.1 units per step, so 3 units takes 30 steps (0.6 s). The loop ends
        /// within 0.01 units of Base or after 2 seconds of steps.
        /// </summary>
        public IEnumerator ReelBack(float speed)
        {
            var reachedOrigin = false;
            for (var timer = 0f; !reachedOrigin && timer < 2f; timer += Time.fixedDeltaTime)
            {
                Rigidbody2D.MovePosition(Vector2.MoveTowards(Rigidbody2D.position, Base.position,
                    speed * Time.fixedDeltaTime));

                var distance = Vector2.Distance(Rigidbody2D.position, Base.position);
                reachedOrigin = distance < .01f;
                Rigidbody2D.MoveRotation(Mathf.MoveTowards(Rigidbody2D.rotation, Base.rotation,
                    speed * 100f * Time.fixedDeltaTime));
                yield return new WaitForFixedUpdate();
            }

            // The dart is snapped to Base's exact pose even after a timeout, so the re-enabled
            // weld holds it with no leftover offset.
            Rigidbody2D.position = Base.position;
            Rigidbody2D.rotation = Base.rotation;

            FixedJoint.enabled = true;
            Chain.bodyType = RigidbodyType2D.Dynamic;
            Base.bodyType = RigidbodyType2D.Dynamic;
        }

        /// <summary>
        /// Destroys every item joint and empties the map. It waits 1 s only when something was
        /// hooked; with no items it finishes at once.
        /// </summary>
        public IEnumerator ReleaseItems()
        {
            if (_hookedItems != null && _hookedItems.Count > 0)
            {
                foreach (var item in _hookedItems)
                {
                    Destroy(item.Value);
                }

                _hookedItems.Clear();
                yield return new WaitForSeconds(1f);
            }
        }
    }

    /// <summary>
    /// A claw whose pickup is done by a HarpoonArrow instead of a descending slider.
    /// </summary>
    public class HarpoonClaw : Claw
    {
        public HarpoonArrow Harpoon;
        /// <summary>
        /// Set by InterruptCommand. Only ClawMachinePickUpRoutine clears it.
        /// </summary>
        bool _interrupt;

        internal HarpoonClawSettings Config => this.Data.Setting.HarpoonClawSettings;

        /// <summary>
        /// Both renderers start hidden; HarpoonArrow.Update turns its line back on each frame.
        /// </summary>
        protected override void Init()
        {
            RopeRenderer.enabled = false;
            Harpoon.LineRenderer.enabled = false;
        }

        protected override void Drop()
        {
            StartCoroutine(ClawMachinePickUpRoutine());
        }

        public override void InterruptCommand()
        {
            _interrupt = true;
        }

        /// <summary>
        /// Needs no spawn setup; it yields once and ends.
        /// </summary>
        protected override IEnumerator OnClawSpawned()
        {
            yield return true;
        }

        /// <summary>
        /// After moving to the given start, the top wall is turned off so the slider can later rise
        /// past it to the spawn point.
        /// </summary>
        public override IEnumerator EnemyClawRoutine(Vector2 startPosition)
        {
            yield return MoveToCustomStartPosition(startPosition);

            Machine.ClawMachineBox.TopWallCollider.gameObject.SetActive(false);

            Harpoon.Shoot(-Harpoon.transform.up, Config.ShootForce);
            var timer = 0f;
            // Once the trigger overlaps an item, one more physics step passes before the loop
            // breaks. Otherwise the loop stops after about one second of steps.
            while (!_interrupt && timer < 1f)
            {
                if (Harpoon.HasPiercedItems())
                {
                    yield return new WaitForFixedUpdate();
                    break;
                }

                timer += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }

            // Hooking twice, 0.2 s apart, also pins items that were still moving into the trigger
            // at the first check.
            Harpoon.Hook();

            timer = 0f;
            while (!_interrupt && timer < .2f)
            {
                // This pause counts frame time (deltaTime) because it yields single frames, not
                // physics steps.
                timer += Time.deltaTime;
                yield return true;
            }

            Harpoon.Hook();
            yield return Harpoon.ReelBack(Config.PickupSpeed);
            var reachedTop = false;
            while (!reachedTop)
            {
                // The rise is clamped at the spawn point's height, so the final step lands exactly
                // on it and ends the loop.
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

        /// <summary>
        /// This is the player's sequence; it clears _interrupt and then runs the same shoot and
        /// hook steps as the enemy routine.
        /// </summary>
        IEnumerator ClawMachinePickUpRoutine()
        {
            _interrupt = false;

            Harpoon.Shoot(-Harpoon.transform.up, Config.ShootForce);
            var timer = 0f;
            while (!_interrupt && timer < 1f)
            {
                if (Harpoon.HasPiercedItems())
                {
                    yield return new WaitForFixedUpdate();
                    break;
                }
                timer += Time.fixedDeltaTime;
                yield return new WaitForFixedUpdate();
            }
    
            Harpoon.Hook();

            timer = 0f;
            while (!_interrupt && timer < .2f)
            {
                timer += Time.deltaTime;
                yield return true;
            }

            Harpoon.Hook();
            yield return Harpoon.ReelBack(Config.PickupSpeed);
            var reachedDropPoint = false;
            while (!reachedDropPoint)
            {
                // Slides right at MoveSpeed, clamped at DropPosition x, so it stops exactly at the
                // drop point.
                var newPosition = Slider.position + Vector2.right * (Config.MoveSpeed * Time.fixedDeltaTime);
                newPosition.x = Mathf.Min(newPosition.x, Machine.ClawMachineBox.DropPosition.position.x);
                Slider.MovePosition(newPosition);

                reachedDropPoint = Slider.position.x >= Machine.ClawMachineBox.DropPosition.position.x;
                yield return new WaitForFixedUpdate();
            }
        
            yield return new WaitForSeconds(.5f);
            // The machine is told items were dropped before ReleaseItems frees them; the 1 s wait
            // inside ReleaseItems lets them fall.
            Machine.OnClawItemsDropped(this);

            yield return Harpoon.ReleaseItems();
            DisableClawCollider();
            // On the last round the claw lingers 1 s instead of 0.5 s before reporting it is
            // finished.
            if(Machine.LastRound)
            {
                yield return new WaitForSeconds(1f);
            }
            else
            {
                yield return new WaitForSeconds(.5f);
            }
            Machine.OnClawActionFinished(this);
        }
    }
}
