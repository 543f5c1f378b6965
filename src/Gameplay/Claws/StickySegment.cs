/*
 * Makes one tentacle segment grab items. While IsSticky is set, each item in contact gets a
 * FixedJoint2D tied to the segment's body. The joint is recorded per item so it is created only
 * once. ReleaseItems later destroys those joints. Init must run before any collision, because it
 * creates the dictionary.
 */
using System;
using System.Collections.Generic;
using Gameplay.Items;
using Unity.VisualScripting;
using UnityEngine;

namespace Gameplay.Claws
{
    public class StickySegment : MonoBehaviour
    {
        internal Collider2D Collider;
        private Dictionary<PickupItem, FixedJoint2D> _connectedItems;
        internal Rigidbody2D Rigidbody;
        internal bool IsSticky;
        
        public void Init()
        {
            _connectedItems = new Dictionary<PickupItem, FixedJoint2D>();
            // Segments without their own Rigidbody2D attach items to the nearest one up the
            // hierarchy.
            Rigidbody = GetComponent<Rigidbody2D>();
            if (Rigidbody == null)
            {
                Rigidbody = GetComponentInParent<Rigidbody2D>();
            }
            Collider = GetComponent<Collider2D>();
            IsSticky = false;
        }

        /// <summary>
        /// Destroys each recorded joint. Items whose object is already destroyed are skipped
        /// through Unity's null comparison. If iteration throws, the dictionary is cleared.
        /// </summary>
        public void ReleaseItems()
        {
            try
            {
                foreach (var keyValue in _connectedItems)
                {
                    if (keyValue.Key == null)
                    {
                        continue;
                    }
                    if (keyValue.Key.gameObject == null)
                    {
                        continue;
                    }
                    var joint = keyValue.Value;
                    if (joint != null)
                    {
                        joint.connectedBody = null;
                        Destroy(joint);
                    }
                }
            }
            catch (Exception)
            {
                _connectedItems.Clear();
            }
        }
        
        public void OnCollisionStay2D(Collision2D other)
        {
            if (IsSticky)
            {
                var pickupItem = other.gameObject.GetComponent<PickupItem>();
                if (pickupItem != null)
                {
                    if (!_connectedItems.ContainsKey(pickupItem))
                    {
                        var joint = pickupItem.gameObject.AddComponent<FixedJoint2D>();
                        joint.connectedBody = Rigidbody;
                        joint.breakAction = JointBreakAction2D.Destroy;
                        // A pull above 75 breaks and destroys the joint, so heavy or snagged items
                        // tear loose.
                        joint.breakForce = 75;
                        joint.autoConfigureConnectedAnchor = true;
                        _connectedItems.Add(pickupItem, joint);
                    }
                    else
                    {
                        // A broken joint leaves a stale entry. Removing it lets the next stay
                        // callback attach a fresh joint while the item still touches the segment.
                        if (_connectedItems[pickupItem] == null || _connectedItems[pickupItem].IsDestroyed())
                        {
                            _connectedItems.Remove(pickupItem);
                        }
                    }
                }
            }
        }
    }
}
