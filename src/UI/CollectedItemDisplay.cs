/*
 * Rolls collected-item UI objects along a path of points toward a pickup spot and hands them out
 * one use at a time. Init turns each pair of neighbouring roll points into a segment, AddItem
 * spawns an item and queues it, and FixedUpdate moves each queued item along the segments. An item
 * that reaches the last point becomes ItemToCollect, which GetNextItem consumes.
 */
using System.Collections.Generic;
using System.Linq;
using Gameplay.Items.Data;
using UnityEngine;

namespace UI
{
    public class CollectedItemDisplay : MonoBehaviour
    {
        public Transform ItemListParent;
        public CollectedItemUI ItemPrefab;
        public List<Transform> ItemRollPoints;
        internal List<CollectedItemUI> MovingItems;
        RollVector[] MovementRollVectors;
        float _ContainerLenght, _itemLenght;
        CollectedItemUI ItemToCollect;

        internal List<CollectedItemData> AllCollectedItems;
        bool _isUsingItem;

        public void Init()
        {
            CleanUp();
            MovingItems = new List<CollectedItemUI>();
            AllCollectedItems = new List<CollectedItemData>();

            RectTransform containerRect = ItemListParent.GetComponent<RectTransform>();
            _ContainerLenght = containerRect.rect.width;
            RectTransform itemRect = ItemPrefab.GetComponent<RectTransform>();
            // Multiplied by the container's world scale so it can be compared with world-space
            // distances, while _ContainerLenght stays in local rect units for the localPosition
            // check in AddItemToAnimationQueue.
            _itemLenght = itemRect.rect.width * containerRect.lossyScale.x;

            // N points give N-1 segments, and at least two points are needed because
            // AddItemToAnimationQueue reads index 1.
            MovementRollVectors = new RollVector[ItemRollPoints.Count - 1];
            for (int i = 1; i < ItemRollPoints.Count; i++)
            {
                int indexOffset = i - 1;
                MovementRollVectors[indexOffset] = new
                    RollVector(ItemRollPoints[i].position.x,
                    ItemRollPoints[indexOffset].position,
                    (ItemRollPoints[i].position - ItemRollPoints[indexOffset].position).normalized);

            }
        }

        public void AddItem(CollectedItemData item)
        {
            CollectedItemUI itemUI = Instantiate(ItemPrefab, ItemListParent);
            itemUI.Init(item);
            AddItemToAnimationQueue(itemUI);
            AllCollectedItems.Add(item);
        }

        public void ResetItems()
        {
            AllCollectedItems = new List<CollectedItemData>();
        }

        void AddItemToAnimationQueue(CollectedItemUI item)
        {
            //Where the item should first be
            Vector3 startPos = ItemRollPoints[0].position;
            Vector3 directionToNextPoint = (ItemRollPoints[1].position - startPos).normalized;

            // If the newest item has rolled past the container width, the new item starts behind
            // the start point, backed off by one item length per queued item: with three items of
            // length 50 it starts 150 units back.
            bool overdue = (MovingItems.Count > 0 ? MovingItems[^1].transform.localPosition.x : 0f) > Mathf.Floor(_ContainerLenght);
            item.gameObject.transform.position = startPos + directionToNextPoint * -(overdue ? MovingItems.Count * _itemLenght : 0f);
            item.transform.rotation = Quaternion.Euler(0, 0, Random.Range(0, 90));
            MovingItems.Add(item);
        }

        private void AnimateItemMovement()
        {
            if (MovingItems == null) return;

            for (int i = 0; i < MovingItems.Count; i++)
            {
                CollectedItemUI item = MovingItems[i];
                // An item counts as arrived once its x is within half an item length of the last
                // point's x, or past it: with length 100 and the last point at x 0, an item at x
                // 40 arrives. Otherwise the first item moves, and later items wait until they are
                // more than one item length from the item ahead, which keeps the queue spaced.
                if (item.gameObject.transform.position.x - ItemRollPoints[^1].position.x < _itemLenght / 2)
                { //Item has arrived at claw spot!
                    ItemToCollect = item;
                }
                else if (i == 0 || (i > 0 && Vector3.Distance(MovingItems[i - 1].transform.position, item.transform.position) > _itemLenght))
                {
                    Vector3 direction = Vector3.zero;

                    // Uses the first segment whose end x is below the item's x. If no segment
                    // matches, the direction stays zero and the item only rotates.
                    for (int r = 0; r < MovementRollVectors.Length && direction.sqrMagnitude == 0f; r++)
                    {
                        if (MovementRollVectors[r].EndX < item.transform.position.x)
                        {
                            direction = MovementRollVectors[r].NDirection;
                        }
                    }
                    var speed = 6f;
                    var rotSpeed = 500f;
                    // With a 0.02 s fixed step, this moves the item 0.12 units and turns it 10
                    // degrees per step.
                    item.transform.position += Time.fixedDeltaTime * speed * direction;
                    item.transform.rotation = Quaternion.Euler(0, 0, item.gameObject.transform.rotation.eulerAngles.z + rotSpeed * Time.fixedDeltaTime);
                }
            }
        }

        public void FixedUpdate()
        {
            AnimateItemMovement();
        }

        public bool GetNextItem(out CollectedItemData itemData)
        {
            if (ItemToCollect != null)
            {
                itemData = ItemToCollect.CollectedItem;
                // The UI object is destroyed only when the use count reaches zero, so a multi-use
                // item is returned again on later calls. _isUsingItem stays true until
                // RemoveCurrentItem is called.
                if (--ItemToCollect.Count <= 0)
                {
                    Destroy(ItemToCollect.gameObject);
                    MovingItems.Remove(ItemToCollect);
                    ItemToCollect = null;
                }
                _isUsingItem = true;
                return true;
            }
            else
            {
                itemData = null;
                return false;
            }
        }

        public void RemoveCurrentItem()
        {
            _isUsingItem = false;
        }

        internal bool HasItemsLeft()
        {
            return MovingItems.Count > 0 || _isUsingItem;
        }

        public void CleanUp()
        {
            // The null-conditional lets Init call this before MovingItems exists.
            MovingItems?.Clear();
            _isUsingItem = false;
            foreach (Transform child in ItemListParent)
            {
                Destroy(child.gameObject);
            }
        }
    }

    public struct RollVector
    {
        public RollVector(float endX, Vector3 startPoint, Vector3 nDirection) : this()
        {
            EndX = endX;
            StartPoint = startPoint;
            NDirection = nDirection;
        }

        public float EndX { get; private set; }
        public Vector3 StartPoint { get; private set; }
        public Vector3 NDirection { get; private set; }
    }
}
