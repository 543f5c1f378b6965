/*
 * A claw-machine item that builds its own physics body, sprite and collider from a PickupItemData,
 * then runs its behaviour each fixed step. FixedUpdate drives the work: it syncs scale, applies
 * haunting jumps, checks whether the item reached the target box, and otherwise runs every enabled
 * proximity effect (magnet, item effects, upgrades, replacement, consuming, glue, wandering, air
 * stream) against nearby items. Applied item effects are stored on Data.ActiveEffects, and
 * ApplyItemModifications rebuilds size, bounciness, lucky chance and jumping from that whole list
 * each time. Init must run before anything else, because the rigidbody, renderer, collider and
 * colour updater it adds are used by every later method.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Abilities;
using Gameplay.Abilities.ItemEffects;
using Gameplay.Claws;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Liquid;
using Gameplay.Liquid.Settings;
using Gameplay.Values;
using Sirenix.Utilities;
using UI;
using Unity.VisualScripting;
using UnityEngine;
using Utils;
using Random = System.Random;
using Vector2 = UnityEngine.Vector2;

namespace Gameplay.Items {
	public class PickupItem : MonoBehaviour {
		/// <summary>
		/// Runtime data of this item; reassigned by ChangeData, and the source of its settings,
		/// seed, base values and active effects.
		/// </summary>
		internal PickupItemData Data;
		public PickupItemData DeckItem;
		/// <summary>
		/// Half-diagonal of the current sprite bounds, recomputed in Init and ChangeData.
		/// </summary>
		internal float   Radius;
		internal bool    RemoveUpgradeWhenCollected = false;
		internal bool    UseTwiceWhenCollected      = false;
		internal bool    RemoveWhenCollected        = false;
		internal bool    IsNearExit                 = false;
		private SpriteRenderer _spriteRenderer;
		internal Rigidbody2D RigidBody;
		protected internal Collider2D MainCollider = null;

		private ClawMachine _machine;

		private UpdateItemEffectColor _colorUpdater;
		private Vector3               _scale;
		private bool    _jumpAround      = false;
		private float   _jumpDelay       = 0;
		private float   _lastJumpTime    = 0;
		private float   _maxJumpDelay    = 0;
		private float   _minJumpDelay    = 0;
		private float   _minJumpForce    = 0;
		private float   _maxJumpForce    = 0;
		private bool    _moveTargetSet      = false;
		private float   _moveTargetSetTime  = 0;
		private Vector2 _moveTargetPoint    = Vector2.zero;
		/// <summary>
		/// Effector components and their trigger colliders are created lazily by the magnet and
		/// air-stream effects, then only toggled on and off.
		/// </summary>
		private PointEffector2D _pointEffector = null;
		private AreaEffector2D _areaEffector = null;
		private BoxCollider2D _areaEffectorBox;
		private CircleCollider2D _pointEffectorCircle;
		/// <summary>
		/// Time of the last UnGlue; the glue effect will not attach to an item within 0.1 seconds
		/// of that item's own UnGlue.
		/// </summary>
		private float _unGlueTime;
		/// <summary>
		/// Joints this item owns, keyed by the item each joint connects to; created on the first
		/// glue update.
		/// </summary>
		private Dictionary<PickupItem, FixedJoint2D> _gluedItems = null;

		/// <summary>
		/// Set once the item has entered the target box, so a second fixed step in the same frame
		/// cannot report the pickup twice.
		/// </summary>
		internal bool HasBeenRemoved = false;

		/// <summary>
		/// Adds a Rigidbody2D, SpriteRenderer, collider and colour updater with AddComponent, so it
		/// is meant to run once per GameObject; later data swaps go through ChangeData.
		/// </summary>
		public void Init(ClawMachine machine, PickupItemData data) {
			HasBeenRemoved = false;
			_scale         = Vector3.one;
			_machine       = machine;
			_scale         = Vector3.one;
			_jumpAround    = false;
			transform.localScale = _scale;
			gameObject.layer     = data.Material.Layer;
			IsNearExit     = false;
			Data           = data;
			if (data.Setting.Type == EPickupItemType.LuckyPaw) {
				// Lucky paws start at the global item scale, and FixedUpdate keeps them in step
				// with it.
				gameObject.transform.localScale = Vector3.one * Game.Instance.Data.ItemScale;
			}

			RigidBody = gameObject.AddComponent<Rigidbody2D>();
			RigidBody.useAutoMass    = true;
			RigidBody.interpolation  = RigidbodyInterpolation2D.Interpolate;
			RigidBody.gravityScale   = 1;
			_spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
			_spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleOutsideMask;
			_spriteRenderer.material        = Platforms.Runtime.Configuration.ItemSpriteMaterial;
			// The seeded generator gives the same colour and sprite for the same seed; GetColor
			// must be called before GetImage, as ChangeData does, or the sequence of draws
			// differs.
			Random r = new Random(data.Seed);
			_spriteRenderer.material.color  = data.Setting.GetColor(r);
			_spriteRenderer.sprite          = data.Setting.GetImage(r, null);
			_spriteRenderer.sortingLayerName = "Items";
			// Example: a sprite whose bounds are 2 by 1 units has extents (1, 0.5), so Radius is
			// about 1.118.
			Radius                           = _spriteRenderer.sprite.bounds.extents.magnitude;
			// The collider is built after the sprite is assigned because the polygon shape is
			// taken from that sprite.
			SetupCollider();
			gameObject.AddComponent<AllIn1SpriteShader.SetAtlasUvs>();
			_colorUpdater = gameObject.AddComponent<UpdateItemEffectColor>();
			_colorUpdater.Init(Data, _spriteRenderer, true);
			UseTwiceWhenCollected = false;
			RemoveUpgradeWhenCollected = false;
			RigidBody.sharedMaterial = Platforms.Runtime.Configuration.DefaultPhysicsMaterial;
		}

		/// <summary>
		/// With keepSeed the old seed is written into the passed data object, so the new item keeps
		/// the same random draws; keepCollider leaves the existing collider untouched.
		/// </summary>
		public void ChangeData(PickupItemData data, bool keepSeed = true, bool keepCollider = false) {
			gameObject.layer = data.Material.Layer;
			int oldSeed = Data.Seed;
			Data       = data;
			if (keepSeed) {
				Data.Seed = oldSeed;
			}

			Random r = new Random(data.Seed);
			_spriteRenderer.material.color = data.Setting.GetColor(r);
			_spriteRenderer.sprite         = data.Setting.GetImage(r, null);
			Radius = _spriteRenderer.sprite.bounds.extents.magnitude;
			if (!keepCollider) {
				SetupCollider();
			}
			_colorUpdater.Init(Data, _spriteRenderer, true);
		}

		/// <summary>
		/// Replaces the current collider with a circle or a sprite-shaped polygon; circles get
		/// heavy angular damping (5) so they roll less, while polygons keep almost none (0.05).
		/// </summary>
		private void SetupCollider() {
			if (Data.Setting.HasCircleCollider) {
				Destroy(MainCollider);
				MainCollider = gameObject.AddComponent<CircleCollider2D>();
				((CircleCollider2D)MainCollider).radius = Data.Setting.CircleColliderRadius;
				RigidBody.angularDamping                = 5;
			} else {
				Destroy(MainCollider);
				MainCollider = gameObject.AddComponent<PolygonCollider2D>();
				((PolygonCollider2D)MainCollider).UpdateShapeToSprite(_spriteRenderer.sprite);
				RigidBody.angularDamping = 0.05f;
			}

			// Density is set on the new collider so that useAutoMass gives the body a mass from
			// the material.
			MainCollider.density = Data.Material.Density;
		}

		/// <summary>
		/// Clears glue and effects left from earlier, then applies each start effect with this item
		/// as source, allowing duplicates so repeated entries in StartEffects are not skipped by
		/// source.
		/// </summary>
		public void HasSpawned() {
			UnGlue();
			Data.ActiveEffects.Clear();
			if (Data.Setting.StartEffects != null) {
				foreach (var startEffect in Data.Setting.StartEffects) {
					ApplyItemEffect(this, startEffect, true);
				}
			}
		}


		/// <summary>
		/// Coroutine: pushes every item-layer body inside the radius with an impulse, waits one
		/// frame, then removes this item from the machine and destroys it.
		/// </summary>
		public IEnumerator Explode(float radius, float strength) {
			// The result buffer holds 100 colliders, so OverlapCircle reports at most 100 hits;
			// the same limit applies to every proximity query below.
			Collider2D[] allOverlappedObjects = new Collider2D[100];
			int          overlapCount         = Physics2D.OverlapCircle(this.transform.position, radius, new ContactFilter2D() {
				useLayerMask = true, layerMask = Platforms.Runtime.Configuration.ItemsLayerMask
			}, allOverlappedObjects);
			for (int i = 0; i < overlapCount; i++) {
				allOverlappedObjects[i].gameObject.GetComponent<Rigidbody2D>().AddExplosionForce(
					strength, this.transform.position, radius, 1, ForceMode2D.Impulse);
			}

			yield return true;
			_machine.RemoveItem(this, false);
			Destroy(gameObject);
		}

		/// <summary>
		/// While the machine overview is open, items similar to the highlighted one are drawn on
		/// the DungeonUI layer above the interface; every other frame the normal Items layer is
		/// restored.
		/// </summary>
		public void Update() {
			bool highLight = false;
			if (Game.Instance.ClawMachineOverview.IsShown() && ItemOverlayDisplay.HighlightedItem != null) {
				highLight = Data.IsSimilarTo(ItemOverlayDisplay.HighlightedItem);
			}

			if (highLight) {
				_spriteRenderer.sortingLayerName = "DungeonUI";
				_spriteRenderer.sortingOrder     = 2;
			} else {
				_spriteRenderer.sortingLayerName = "Items";
				_spriteRenderer.sortingOrder     = 0;
			}
		}

		/// <summary>
		/// Virtual so subclasses can extend the per-step item logic.
		/// </summary>
		public virtual void FixedUpdate() {
			// An item whose machine or box is gone destroys itself instead of running any effect.
			if (_machine == null || _machine.ClawMachineBox == null) {
				Destroy(gameObject);
				return;
			}
			if (Data.Setting.Type == EPickupItemType.LuckyPaw) {
				// Lucky paws follow both their own effect scale and the global item scale; glue is
				// dropped on both sides before the scale is changed.
				Vector3 scale = _scale * Game.Instance.Data.ItemScale;
				if (gameObject.transform.localScale != scale) {
					UnGlue();
					gameObject.transform.localScale = scale;
				}
			}
			UpdateItemEffects();
			// Pickup is checked before the proximity effects and returns early, so a collected
			// item does not act on its neighbours in the frame it is destroyed; HasBeenRemoved
			// keeps a second fixed step of that frame from picking it up again.
			if (HasBeenRemoved) {
				return;
			}
			// Touching the target trigger counts as a pickup: the machine is told first, then the
			// GameObject is destroyed in the same step.
			if (_machine.ClawMachineBox.TargetBoxTrigger.IsTouching(MainCollider)) {
				HasBeenRemoved = true;
				_machine.OnPickedUp(this);
				Destroy(gameObject);
				return;
			}

			UpdateProximityEffects();
		}

		/// <summary>
		/// Haunting: after each random delay the item gets an upward impulse in a random direction.
		/// </summary>
		private void UpdateItemEffects() {
			if (_jumpAround && Time.time > _lastJumpTime + _jumpDelay) {
				_lastJumpTime = Time.time;
				_jumpDelay    = UnityEngine.Random.Range(_minJumpDelay, _maxJumpDelay);
				var jumpForce = UnityEngine.Random.Range(_minJumpForce, _maxJumpForce);
				// The int overloads of Range are used, so x is a whole number from -10 to 9 and y
				// from 1 to 9; y is never zero or negative, so the jump always points upward.
				var jumpDir   = new Vector2(UnityEngine.Random.Range(-10, 10), UnityEngine.Random.Range(1, 10)).normalized;
				// Multiplying by mass makes the change in velocity depend only on the force value;
				// for example a force of 4 gives a speed change of 4 whatever the item weighs.
				RigidBody.AddForce(jumpDir * jumpForce * RigidBody.mass, ForceMode2D.Impulse);
			}
		}

		/// <summary>
		/// Reports whether any proximity effect of this item's setting has an enabled
		/// SplitSlingshotBall entry.
		/// </summary>
		public bool HasSplitBallEffect() {
			foreach (var effect in Data.Setting.ProximityEffects) {
				if (effect.SplitSlingshotBall != null && effect.SplitSlingshotBall.Enabled) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Runs each enabled part of each proximity effect with its conditions checked once per
		/// effect per step; disabled effector parts still get called with false so their components
		/// can be switched off.
		/// </summary>
		private void UpdateProximityEffects() {
			if (IsNearExit) {
				// Items near the exit drop all glue, theirs and joints other items hold to them.
				UnGlue();
			}
			foreach (var proxEffect in Data.Setting.ProximityEffects) {
				bool conditionsMet = proxEffect.CheckConditions(this);
				if (proxEffect.Magnetic != null && proxEffect.Magnetic.Enabled) {
					UpdateMagnetProximityEffect(proxEffect, conditionsMet);
				}

				if (proxEffect.ItemEffect != null && proxEffect.ItemEffect.Enabled) {
					UpdateItemEffectProximityEffect(proxEffect, conditionsMet);
				}

				if (proxEffect.UpgradeItems != null && proxEffect.UpgradeItems.Enabled) {
					UpdateUpgradeEffect(proxEffect, conditionsMet);
				}

				if (proxEffect.ItemReplacement != null && proxEffect.ItemReplacement.Enabled) {
					UpdateItemReplacementProximityEffect(proxEffect, conditionsMet);
				}

				if (proxEffect.ConsumeItems != null && proxEffect.ConsumeItems.Enabled) {
					UpdateConsumeItemProximityEffect(proxEffect, conditionsMet);
				}
				if (proxEffect.GlueItems != null && proxEffect.GlueItems.Enabled) {
					UpdateGlueItemEffect(proxEffect, conditionsMet);
				}

				if (proxEffect.MoveAround != null && proxEffect.MoveAround.Enabled) {
					UpdateMoveEffect(proxEffect, conditionsMet);
				}
				if (proxEffect.AirStream != null && proxEffect.AirStream.Enabled) {
					UpdateAirstreamEffect(proxEffect, conditionsMet);
				}
			}
			// The water level gets its turn on this item after all proximity effects.
			_machine.ClawMachineBox.WaterLevel.ApplyEffect(this);
		}

		/// <summary>
		/// Destroys every joint this item owns and asks every current item in the machine to
		/// destroy the joint it holds to this one, so no glue is left in either direction.
		/// </summary>
		private void UnGlue() {
			_unGlueTime = Time.time;
			if (_gluedItems != null && _gluedItems.Count > 0) {
				foreach (var pair in _gluedItems) {
					Destroy(pair.Value);
				}
				_gluedItems.Clear();
			}
			foreach (var item in _machine.CurrentItems) {
				item.UnGlueOtherItem(this);
			}
		}

		/// <summary>
		/// Drops the joint this item holds to the given item, if any.
		/// </summary>
		private void UnGlueOtherItem(PickupItem pickupItem) {
			if (_gluedItems != null && _gluedItems.ContainsKey(pickupItem)) {
				Destroy(_gluedItems[pickupItem]);
				_gluedItems.Remove(pickupItem);
			}
		}

		/// <summary>
		/// The first enabled step builds an AreaEffector2D with a trigger box from the current stat
		/// values; later steps only toggle it, so size, angle and strength stay as first computed.
		/// </summary>
		private void UpdateAirstreamEffect(ProximityEffect proxEffect, bool enableEffect) {
			if (enableEffect) {
				if (_areaEffector != null) {
					_areaEffector.enabled    = true;
					_areaEffectorBox.enabled = true;
				} else {
					float                     strength =     (float)proxEffect.AirStream.Strength.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
					float                     height   =     (float)proxEffect.AirStream.Height.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
					float                     width    =     (float)proxEffect.AirStream.Width.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
					float                     angle    =     (float)proxEffect.AirStream.Angle.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
					float                     offsetX  =     (float)proxEffect.AirStream.OffsetX.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
					float                     offsetY  =     (float)proxEffect.AirStream.OffsetY.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
					_areaEffector                      =  gameObject.AddComponent<AreaEffector2D>();
					_areaEffector.useColliderMask      =  true;
					// PushAllItems widens the mask to every item layer; otherwise only the
					// configured effector layer is pushed.
					if (proxEffect.AirStream.PushAllItems) {
						_areaEffector.colliderMask       = Platforms.Runtime.Configuration.ItemsLayerMask;
					} else {
						_areaEffector.colliderMask       = proxEffect.AirStream.EffectorLayer;
					}

					_areaEffector.forceMagnitude       = strength;
					_areaEffector.forceAngle           = angle;
					_areaEffectorBox                   = gameObject.AddComponent<BoxCollider2D>();
					_areaEffectorBox.size              = new Vector2(width, height);
					_areaEffectorBox.usedByEffector    = true;
					_areaEffectorBox.isTrigger         = true;
					_areaEffectorBox.offset            = new Vector2(offsetX, offsetY);
				}
			} else {
				if (_areaEffector != null) {
					_areaEffector.enabled = false;
					_areaEffectorBox.enabled = false;
				}
			}
		}

		/// <summary>
		/// Wandering: pushes toward a random target until the target is reached or its time runs
		/// out, then picks a new target.
		/// </summary>
		private void UpdateMoveEffect(ProximityEffect proxEffect, bool enableEffect) {
			if (!enableEffect) {
				return;
			}

			float freq       = (float)proxEffect.MoveAround.MoveFrequency.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
			float moveSpeed  = (float)proxEffect.MoveAround.MoveSpeed.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
			float dist       = Vector2.Distance(RigidBody.position, _moveTargetPoint);
			// The target is kept while less than freq seconds have passed since its set time and
			// the item is more than 0.5 units away from it.
			if (_moveTargetSet && Time.time - _moveTargetSetTime < freq && dist > 0.5f) {
				
				Vector2 direction = _moveTargetPoint - RigidBody.position;
				// The force is scaled by the fixed time step, so moveSpeed acts per second of
				// simulated time.
				RigidBody.AddForce(direction.normalized * Time.fixedDeltaTime * moveSpeed, ForceMode2D.Force);
				var targetRotation = Quaternion.AngleAxis(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg, Vector3.forward);
				// The item turns toward its heading by a Slerp fraction of fixedDeltaTime times
				// moveSpeed each step.
				RigidBody.MoveRotation(Quaternion.Slerp(transform.rotation, targetRotation, Time.fixedDeltaTime * moveSpeed));
			} else {
				float radius = (float)proxEffect.MoveAround.Radius.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
				if (proxEffect.MoveAround.OnlyMoveInsideWater) {
					_moveTargetPoint = Game.Instance.ClawMachine.ClawMachineBox.GetRandomPositionInsideWater();
				} else {
					_moveTargetPoint = Game.Instance.ClawMachine.ClawMachineBox.GetRandomPositionInsideBox();
				}
				_moveTargetSet     = true;
				// The set time is pushed into the future by up to half a period, so each target
				// lasts between freq and 1.5 times freq; for example with freq 2 and a draw of 0.6
				// the item chases it for 2.6 seconds.
				_moveTargetSetTime = Time.time + UnityEngine.Random.Range(0, freq / 2);
			}
		}

		/// <summary>
		/// Glue keeps a set of FixedJoint2D links from this item to nearby target items and
		/// rebuilds the set as items leave or are destroyed.
		/// </summary>
		private void UpdateGlueItemEffect(ProximityEffect proxEffect, bool enableEffect) {
			if (!enableEffect) {
				return;
			}

			if (_gluedItems == null) {
				_gluedItems = new Dictionary<PickupItem, FixedJoint2D>();
			}
			// The loop runs over a copy of the pairs because entries are removed while iterating.
			foreach (var pair in _gluedItems.ToList()) {
				if (pair.Key == null || pair.Key.IsDestroyed()) {
					if (pair.Value != null && !pair.Value.IsDestroyed()) {
						Destroy(pair.Value);
					}
					_gluedItems.Remove(pair.Key);
				}
			}
			// RemoveGlue or nearness to the exit releases every joint this item owns and ends the
			// step.
			if (proxEffect.GlueItems.RemoveGlue || IsNearExit) {
				if (_gluedItems != null && _gluedItems.Count > 0) {
					foreach (var pair in _gluedItems) {
						Destroy(pair.Value);
					}
					_gluedItems.Clear();
					return;
				}
			} else {
				// The glue radius scales with the item's own size, so a shrunk item glues over a
				// smaller area.
				float radius = (float)proxEffect.GlueItems.Radius.GetValue(Game.Instance.Data.Fighter, Data.BaseValues) * _scale.x;
				Collider2D[] allOverlappedObjects = new Collider2D[100];
				int          overlapCount         = Physics2D.OverlapCircle(this.transform.position, radius, new ContactFilter2D() {
					useLayerMask = false
				}, allOverlappedObjects);
				for (int i = 0; i < overlapCount; i++) {
					var item = allOverlappedObjects[i].GetComponent<PickupItem>();
					if (item != null) {
						if (item != this && proxEffect.GlueItems.Target.IsTarget(item) || proxEffect.ApplyToSelf) {
							if (!_gluedItems.ContainsKey(item)) {
								// The 0.1 second check uses the other item's unglue time, so an
								// item that just shed its glue is not grabbed again right away.
								if (Time.time - item._unGlueTime > 0.1f) {
									var joint = RigidBody.AddComponent<FixedJoint2D>();
									joint.connectedBody               = item.RigidBody;
									// A joint pulled with more than 75 units of force destroys
									// itself; its now-null dictionary entry is cleared on a later
									// step.
									joint.breakAction                 = JointBreakAction2D.Destroy;
									joint.breakForce                  = 75;
									joint.autoConfigureConnectedAnchor = true;
									_gluedItems.Add(item, joint);
								}
							} else if (_gluedItems[item] == null || _gluedItems[item].IsDestroyed()) {
								_gluedItems.Remove(item);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Every matched item in the radius is consumed in the same step, each adding its own
		/// particles, sound and base-value change.
		/// </summary>
		private void UpdateConsumeItemProximityEffect(ProximityEffect proxEffect, bool enableEffect) {
			if (!enableEffect) {
				return;
			}

			float radius = (float)proxEffect.ConsumeItems.Radius.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
			Collider2D[] allOverlappedObjects = new Collider2D[100];
			int          overlapCount         = Physics2D.OverlapCircle(this.transform.position, radius, new ContactFilter2D() {
				useLayerMask = false
			}, allOverlappedObjects);
			for (int i = 0; i < overlapCount; i++) {
				var item = allOverlappedObjects[i].GetComponent<PickupItem>();
				if (item != null) {
					if (item != this && proxEffect.ConsumeItems.Target.IsTarget(item) || proxEffect.ApplyToSelf) {
						if (proxEffect.ConsumeItems.ShowParticleEffect) {
							var particles = UnityEngine.Object.Instantiate(proxEffect.ConsumeItems.ParticleSystem, item.transform.position, item.transform.rotation);
							particles.Play();
						}
						if (proxEffect.ConsumeItems.PlaySound) {
							AudioSystem.PlaySoundEffect(proxEffect.ConsumeItems.Sound, Vector3.zero, 0f);
						}
						// The named base value of this item is changed once per consumed item; for
						// example a value of 2 with an amount of 1.5 becomes 3 when multiplying or
						// 3.5 when adding.
						if (proxEffect.ConsumeItems.ChangeBaseValues) {
							double value     = proxEffect.ConsumeItems.ChangeAmount.GetValue(Game.Instance.Dungeon.Fighter.FighterData, Data.BaseValues);
							var    baseValue = Data.BaseValues.FirstOrDefault(b => b.Name == proxEffect.ConsumeItems.BaseValue);
							if (baseValue != null) {
								if (proxEffect.ConsumeItems.Multiply) {
									baseValue.Value *= value;
								} else {
									baseValue.Value += value;
								}
							}
						}
						// The second argument is true for every item type except Filler.
						_machine.RemoveItem(item, item.Data.Setting.Type != EPickupItemType.Filler);
						Destroy(item.gameObject);
					}
				}
			}
		}

		/// <summary>
		/// Turns matched items within the radius into freshly generated data of the replacement
		/// setting, keeping each item's seed and rebuilding its collider.
		/// </summary>
		private void UpdateItemReplacementProximityEffect(ProximityEffect proxEffect, bool enableEffect) {
			if (!enableEffect) {
				return;
			}

			float radius = (float)proxEffect.ItemReplacement.Radius.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
			Collider2D[] allOverlappedObjects = new Collider2D[100];
			int          overlapCount         = Physics2D.OverlapCircle(this.transform.position, radius, new ContactFilter2D() {
				useLayerMask = false
			}, allOverlappedObjects);
			for (int i = 0; i < overlapCount; i++) {
				var item = allOverlappedObjects[i].GetComponent<PickupItem>();
				if (item != null) {
					if (item != this && proxEffect.ItemReplacement.Target.IsTarget(item) || proxEffect.ApplyToSelf) {
						// Items already of the replacement setting are left alone, so they are not
						// regenerated on every step.
						if (item.Data.Setting != proxEffect.ItemReplacement.ItemReplacement) {
							item.ChangeData(proxEffect.ItemReplacement.ItemReplacement.GenerateData(false), true, false);
						}
					}
				}
			}
		}

		/// <summary>
		/// Magnetism works in two ways: a PointEffector2D with a negative magnitude, which pulls
		/// bodies on the chosen layers toward this item, and a force on this item itself toward
		/// those bodies.
		/// </summary>
		private void UpdateMagnetProximityEffect(ProximityEffect proxEffect, bool enableEffect) {
			if (enableEffect) {
				if (_pointEffector != null) { 
					_pointEffector.enabled    = true;
					_pointEffectorCircle.enabled = true;
				} else {
					_pointEffector                   =  gameObject.AddComponent<PointEffector2D>();
					_pointEffector.useColliderMask   =  true;
					// Like the air stream, the effector's values are fixed when it is first built;
					// only the manual pull below reads the current stats each step.
					_pointEffector.colliderMask      =  proxEffect.Magnetic.Layer;
					_pointEffector.forceMagnitude    =  -(float)proxEffect.Magnetic.Strength
																		   .GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
					_pointEffector.forceMode         =  proxEffect.Magnetic.ForceMode;
					_pointEffector.distanceScale     =   (float)proxEffect.Magnetic.DistanceScale
																		   .GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
					_pointEffectorCircle              =  gameObject.AddComponent<CircleCollider2D>();
					_pointEffectorCircle.radius       = (float)(proxEffect.Magnetic.Radius.GetValue(Game.Instance.Data.Fighter,
																					   Data.BaseValues) *
															Game.Instance.Data.MagnetismMultiplier);
					_pointEffectorCircle.usedByEffector = true;
					_pointEffectorCircle.isTrigger      = true;
				}
			} else {
				if (_pointEffector != null) {
					_pointEffector.enabled    = false;
					_pointEffectorCircle.enabled = false;
				}
			}
			if (!enableEffect) {
				return;
			}
			
			// Both radii are multiplied by the global magnetism multiplier.
			float radius = (float)(proxEffect.Magnetic.Radius.GetValue(Game.Instance.Data.Fighter, Data.BaseValues) *
								   Game.Instance.Data.MagnetismMultiplier);
			Collider2D[] allOverlappedObjects = new Collider2D[100];
			int          overlapCount         = Physics2D.OverlapCircle(this.transform.position, radius, new ContactFilter2D() {
				useLayerMask = false
			}, allOverlappedObjects);
			Vector2 magVector = Vector2.zero;
			for (int i = 0; i < overlapCount; i++) {
				var col = allOverlappedObjects [i];
				if (proxEffect.Magnetic.Layer.Contains(col.gameObject.layer)) {
					Vector2 direction = col.attachedRigidbody.position - RigidBody.position;
					float   distance = radius;
					// Lerp clamps its fraction, so each neighbour adds a unit direction weighted
					// by one minus distance over radius; with radius 4, a body 1 unit away counts
					// 0.75 and one at 4 or more counts 0.
					Vector2 multiplier = Vector2.Lerp(Vector2.one, Vector2.zero, 1 / distance * direction.magnitude);
					magVector += direction.normalized * multiplier;
				}
			}

			float strength = (float)proxEffect.Magnetic.Strength.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
			// The summed direction is scaled by the positive strength, so this item is drawn
			// toward the crowd of layer members.
			RigidBody.AddForce(magVector * strength, ForceMode2D.Force);
		}

		/// <summary>
		/// Applies the configured item effect to every matched item in range, with this item's data
		/// as source; ApplyItemEffect skips it if that source already gave it.
		/// </summary>
		private void UpdateItemEffectProximityEffect(ProximityEffect proxEffect, bool enableEffect) {
			if (!enableEffect) {
				return;
			}

			float radius = (float)proxEffect.ItemEffect.Radius.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
			Collider2D[] allOverlappedObjects = new Collider2D[100];
			int          overlapCount         = Physics2D.OverlapCircle(this.transform.position, radius, new ContactFilter2D() {
				useLayerMask = false
			}, allOverlappedObjects);
			for (int i = 0; i < overlapCount; i++) {
				var item = allOverlappedObjects[i].GetComponent<PickupItem>();
				if (item != null) {
					if (item != this && proxEffect.ItemEffect.Target.IsTarget(item) || proxEffect.ApplyToSelf) {
						item.ApplyItemEffect(Data, proxEffect.ItemEffect.Effect);
					}
				}
			}
		}

		/// <summary>
		/// Every eligible item in range is replaced with its upgrade each step the conditions hold,
		/// as long as CanBeUpgraded allows it; the collider is kept, so the shape does not change
		/// with the upgrade.
		/// </summary>
		private void UpdateUpgradeEffect(ProximityEffect proxEffect, bool enableEffect) {
			if (!enableEffect) {
				return;
			}

			float radius = (float)proxEffect.UpgradeItems.Radius.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
			Collider2D[] allOverlappedObjects = new Collider2D[100];
			int          overlapCount         = Physics2D.OverlapCircle(this.transform.position, radius, new ContactFilter2D() {
				useLayerMask = false
			}, allOverlappedObjects);
			for (int i = 0; i < overlapCount; i++) {
				var item = allOverlappedObjects[i].GetComponent<PickupItem>();
				if (item != null) {
					if (item != this && item.Data.CanBeUpgraded() || proxEffect.ApplyToSelf) {
						PickupItemData upgradeItem = item.Data.GenerateUpdate();
						item.ChangeData(upgradeItem, true, true);
					}
				}
			}
		}

		/// <summary>
		/// The liquid is returned whenever the box exists, even when the item is not under it.
		/// </summary>
		public bool IsSubmerged(out LiquidSetting liquid) {
			liquid = null;
			if (Game.Instance.ClawMachine.ClawMachineBox == null) {
				return false;
			}
			WaterLevel waterLevel = Game.Instance.ClawMachine.ClawMachineBox.WaterLevel;
			liquid = waterLevel.GetLiquid();
			return Game.Instance.ClawMachine.ClawMachineBox.WaterLevel.IsSubmerged(this);
		}

		/// <summary>
		/// The effect is added only if no active effect with the same setting matches; an existing
		/// one blocks it when it lists the same source or when allowDuplicatesFromSameSource is
		/// true.
		/// </summary>
		public void ApplyItemEffect(object source, ItemEffectSetting effect, bool allowDuplicatesFromSameSource = false) {
			if (CanApplyEffect(effect)) {
				if (!Data.ActiveEffects.Any(e => (allowDuplicatesFromSameSource || e.Sources.Contains(source)) && e.Setting == effect)) {
					ItemEffectData effectData = effect.GenerateData();
					Data.AddEffect(source, effectData);
					ApplyItemModifications();
				}
			}
		}

		/// <summary>
		/// Rebuilds size, bounce material, lucky chance and haunting from all active effects, so it
		/// is safe to call after each change; each effect is applied Count times.
		/// </summary>
		private void ApplyItemModifications() {
			float        size  = 1;
			bool         adapt = false;
			_jumpAround = false;
			Data.AdditionalLuckyChance = 0;
			RigidBody.sharedMaterial = Platforms.Runtime.Configuration.DefaultPhysicsMaterial;
			foreach (var activeEffect in Data.ActiveEffects) {
				for (int i = 0; i < activeEffect.Count; i++) { 
					foreach (var modification in activeEffect.Setting.ItemModifications) {
						if (modification is ChangeItemSize ChangeItemSize) { 
							// Sizes multiply: one effect of 1.5 with a count of 2 gives 2.25.
							size *= (float)ChangeItemSize.Size.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
							adapt = true;
						}
						if (modification is IncreaseLuckyChance incLuckyChance) {
							Data.AdditionalLuckyChance = incLuckyChance.CalculateLuckyChance(Data.AdditionalLuckyChance, Game.Instance.Data.Fighter, Data.BaseValues);
						}
						if (modification is ChangePhysicsMaterial changeMat) {
							RigidBody.sharedMaterial = changeMat.NewMaterial;
							// A physics-material swap also shrinks the item to 70 percent, so
							// together with the example above the size would be 1.575.
							size                    *= 0.7f;
							adapt                    = true;
						}
						// With several haunting effects, the last one in the list sets the jump
						// values.
						if (modification is HauntItem hauntItem) {
							_jumpAround = true;
							_minJumpForce = (float)hauntItem.MinHauntForce.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
							_maxJumpForce = (float)hauntItem.MaxHauntForce.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
							_minJumpDelay = (float)hauntItem.MinDelay.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
							_maxJumpDelay = (float)hauntItem.MaxDelay.GetValue(Game.Instance.Data.Fighter, Data.BaseValues);
						}
					}
				}
			}

			// Without a size or material effect the previous scale is kept rather than reset to 1.
			if (adapt) {
				_scale = Vector3.one * size;
			}
		}

		/// <summary>
		/// An effect is accepted only if it can change something on this item: non-stackable
		/// effects already present are refused, size, haunt, use-count and material effects always
		/// pass, and damage, block or lucky-chance effects need a matching ability.
		/// </summary>
		private bool CanApplyEffect(ItemEffectSetting effect) {
			if (!effect.Stackable && Data.HasEffect(effect)) {
				return false;
			}
			if (effect.ItemModifications.Any(d => d is ChangeItemSize || d is HauntItem || d is IncreaseUseCount || d is ChangePhysicsMaterial)) {
				return true;
			}
			if (effect.ItemModifications.Any(d => d is IncreaseLuckyChance) && Data.Setting.HasLuckyAbilities) {
				return true;
			}
			bool damageModifier = effect.ItemModifications.Any(d => d is IncreaseDamage || d is SpreadDamage);
			bool blockModifier = effect.ItemModifications.Any(d => d is IncreaseBlock);
			foreach (var ability in Data.Setting.Abilities) {
				// The non-short-circuit & gives the same result as && here, since both sides are
				// plain bools.
				if (ability.Damage.Enabled & damageModifier) {
					return true;
				}
				// On the main abilities, block modifiers only count for blocks that add rather
				// than multiply; pet and lucky abilities have no such check.
				if (ability.Block.Enabled & blockModifier && !ability.Block.Multiply) {
					return true;
				}
			}

			if (Data.Setting.HasPetAbilities) {
				foreach (var ability in Data.Setting.PetAbilities) {
					if (ability.Damage.Enabled & damageModifier) {
						return true;
					}
					if (ability.Block.Enabled & blockModifier) {
						return true;
					}
				}
			}
			if (Data.Setting.HasLuckyAbilities) {
				foreach (var ability in Data.Setting.LuckyAbilities) {
					if (ability.Damage.Enabled & damageModifier) {
						return true;
					}
					if (ability.Block.Enabled & blockModifier) {
						return true;
					}
				}
			}
			return false;
		}
		
		/// <summary>
		/// Any claw change clears the use-twice flag.
		/// </summary>
		public void OnClawChanged(Claw currentClaw) {
			UseTwiceWhenCollected = false;
		}
	}
}
