/*
 * Holds the claw machine box's scene references (spawn points, movement limits, triggers, hatch
 * colliders, water) that the machine and its claws read. Init stores the machine and setting,
 * swaps the background and basket sprites for the current room, and starts a coroutine that polls
 * every 0.1 s. That coroutine flags items near the exit. The query methods overlap a trigger with
 * a filter on the items layer, reading up to 100 colliders each time. Start destroys the box if
 * Init was not called first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Boxes.Settings;
using Gameplay.Items;
using Gameplay.Items.Settings;
using Gameplay.Liquid;
using Gameplay.Rooms;
using Gameplay.Rooms.Settings;
using Platforms;
using UnityEngine;
using Utils;

namespace Gameplay.Boxes
{
    public class ClawMachineBox : MonoBehaviour
    {
        public Transform ClawReserveSpawnPoint;
        public Transform[] ClawSpawnPoints;
		public Transform[] EnemyClawStartPoints;
        public Transform EnemyClawSpawnPoint;
        public Collider2D EnemyClawItemTrigger;
        public Collider2D TopWallCollider;
		public Transform ClawDespawnPoint;
		public Transform[] ItemSpawnPoints;
		public Transform StartPosition;
		public Transform CenterPosition;
		public Transform LeftLimit;
		public Transform RightLimit;
		public Transform DropPosition;
		public Transform MagnetClawLowLimit;
		public Transform CaneClawLowLimit;
		public Transform LowLimit;
		public Collider2D BottomBorderWall;
		public Collider2D TargetBoxTrigger;
		public Collider2D DropZoneTrigger;
		public Collider2D DisableEffectsTrigger;
		public WaterLevel WaterLevel;
		public BoxCollider2D MachineBounds;
        public Collider2D[] BottomColliders;
        public SpriteRenderer BoxBackgroundRenderer;
		public SpriteRenderer BasketRenderer;
		
		/// <summary>
		/// Assigned only by Init. Start destroys the box while this is still null, so Init must run
		/// in the same frame the box is instantiated, before Unity calls Start.
		/// </summary>
		internal ClawMachineBoxSetting Setting;
		
		/// <summary>
		/// Read by UnstuckItemsCoroutine for the list of items currently in play.
		/// </summary>
		private ClawMachine _machine;

		public void Start()
		{
			if(Setting == null)
			{
				Destroy(gameObject);
			}
		}

		public void Init(ClawMachine machine, ClawMachineBoxSetting setting)
		{
			Setting = setting;
			_machine = machine;
			var roomSetting = Game.Instance.Data.MapData.CurrentMapTile.RoomSetting;
			BoxBackgroundRenderer.sprite = roomSetting.Prefab.GetRoomSprite(ERoomSpriteType.ClawMachineBackground);
			BasketRenderer.sprite = roomSetting.Prefab.GetRoomSprite(ERoomSpriteType.ClawMachineBasket);
			StartCoroutine(UnstuckItemsCoroutine());

		}

		/// <summary>
		/// Counts only Combat items in the drop zone; at most 100 overlapping colliders are
		/// seen, any beyond are not counted.
		/// </summary>
		public int CountItemsInDropZone()
		{
			var contactFilter = new ContactFilter2D()
			{
				layerMask = Runtime.Configuration.ItemsLayerMask,
				useLayerMask = true,
			};
			var results = new Collider2D[100];
			var count = DropZoneTrigger.Overlap(contactFilter, results);
			var counter = 0;
			for (var i = 0; i < count; i++)
			{
				var item = results[i].GetComponent<PickupItem>();
				if(item != null && item.Data.Setting.Type == EPickupItemType.Combat)
				{
					++counter;
				}
			}
			return counter;
		}

		/// <summary>
		/// Returns the size of the largest group of Combat items sharing one setting; 3 of A
		/// and 2 of B give 3, an empty zone gives 0.
		/// </summary>
		public int CountIdenticalItemsInDropZone()
		{
			var contactFilter = new ContactFilter2D()
			{
				layerMask = Runtime.Configuration.ItemsLayerMask,
				useLayerMask = true,
			};
			// As in CountItemsInDropZone, only the first 100 overlapping colliders are seen, and
			// colliders without a PickupItem are skipped.
			var results = new Collider2D[100];
			var count = DropZoneTrigger.Overlap(contactFilter, results);
			var itemCounter = new Dictionary<PickupItemSetting, int>();
			for (var i = 0; i < count; i++)
			{
				var item = results[i].GetComponent<PickupItem>();
				if(item != null && item.Data.Setting.Type == EPickupItemType.Combat)
				{
					// TryAdd seeds a count of 0 only the first time a setting is seen, so the
					// increment below works for both new and existing keys; items are grouped by
					// setting reference.
					itemCounter.TryAdd(item.Data.Setting, 0);
					itemCounter[item.Data.Setting]++;
				}
			}

			if (itemCounter.Count > 0)
			{
				return itemCounter.Max(i => i.Value);
			}

			return 0;
		}

		/// <summary>
		/// Adds one entry per overlapping collider, with no filtering. An item with two colliders
		/// in the trigger appears twice, and a collider without a PickupItem adds the null that
		/// GetComponent returns.
		/// </summary>
		public List<PickupItem> GetItemsInEnemyClawTrigger()
		{
			var items = new List<PickupItem>();
			var contactFilter = new ContactFilter2D()
			{
				layerMask = Runtime.Configuration.ItemsLayerMask,
				useLayerMask = true,
			};
			var results = new Collider2D[100];
			var count = EnemyClawItemTrigger.Overlap(contactFilter, results);
			for (var i = 0; i < count; i++)
			{
				var item = results[i].GetComponent<PickupItem>();
				items.Add(item);
			}
			return items;
		}

		/// <summary>
		/// Loops until the coroutine is stopped or the box is destroyed. Each pass first clears
		/// IsNearExit on every live item, then sets it on those overlapping DisableEffectsTrigger,
		/// so the flag is at most about 0.1 s stale. It reads _machine, so it needs Init to have
		/// run.
		/// </summary>
		public IEnumerator UnstuckItemsCoroutine()
		{
			while (true)
			{
				foreach (var item in _machine.CurrentItems.Where(item => item != null))
				{
					item.IsNearExit = false;
				}

				var contactFilter = new ContactFilter2D()
				{
					layerMask = Runtime.Configuration.ItemsLayerMask,
					useLayerMask = true,
				};
				var results = new Collider2D[100];
				var count = DisableEffectsTrigger.Overlap(contactFilter, results);
				for (var i = 0; i < count; i++)
				{
					var item = results[i].GetComponent<PickupItem>();
					if (item != null)
					{
						item.IsNearExit = true;
					}
				}
				yield return new WaitForSeconds(.1f);
			}
		}
		/// <summary>
		/// Unlike the polled IsNearExit flag, this checks current contact directly, so it needs the
		/// item's MainCollider to be touching the trigger right now.
		/// </summary>
		public bool ShouldDisableEffects(PickupItem item)
		{
			return DisableEffectsTrigger.IsTouching(item.MainCollider);
		}
		
		/// <summary>
		/// Disabling every bottom collider lets items fall out of the box until CloseBottomHatch
		/// enables them again.
		/// </summary>
		public void OpenBottomHatch()
		{
			foreach (var col in BottomColliders)
			{
				col.enabled = false;
			}
		}

		public void CloseBottomHatch()
		{
			foreach (var col in BottomColliders)
			{
				col.enabled = true;
			}
		}
		
		/// <summary>
		/// Picks a uniform point in the axis-aligned bounds, for example bounds from (0,0) to (4,2)
		/// give x in 0–4 and y in 0–2.
		/// </summary>
		public Vector2 GetRandomPositionInsideBox()
		{
			return new Vector2(Random.Range(MachineBounds.bounds.min.x, MachineBounds.bounds.max.x), Random.Range(MachineBounds.bounds.min.y, MachineBounds.bounds.max.y));
		}
		
		public Vector2 GetRandomPositionInsideWater()
		{
			return new Vector2(Random.Range(WaterLevel.Trigger.bounds.min.x, WaterLevel.Trigger.bounds.max.x), Random.Range(WaterLevel.Trigger.bounds.min.y, WaterLevel.Trigger.bounds.max.y));
		}
    }
}
