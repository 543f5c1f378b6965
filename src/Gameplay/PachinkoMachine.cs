/*
 * Runs a pachinko room. Init draws a rare reward item with an RNG seeded from the room seed, then
 * creates the box, claw and item, and hooks the start and reroll buttons. Paying moves the state
 * from WaitingForCoin to MoveClaw, and the drop input moves it to BallDrop. EndTurn(true) stores
 * CollectedItem and finishes. EndTurn(false), also called after a 7-second drop timeout, resets
 * the claw and waits for another coin. Update handles buttons, the timeout and the drop input.
 * FixedUpdate moves the bucket and the claw. PachinkoLoop yields until _finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Boxes;
using Gameplay.Boxes.Settings;
using Gameplay.Claws;
using Gameplay.Difficulty;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Rooms.Settings;
using Platforms;
using Platforms.Persistency;
using static Platforms.Runtime;
using Rewired;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;
using Utils;

namespace Gameplay
{
	public class PachinkoMachine : MonoBehaviour
	{
		public PachinkoItem ItemPrefab;
		public PachinkoClaw ClawPrefab;

		public ItemDeckDisplay DeckDisplay;
		public ItemDeckDisplay PerkDisplay;

		public ExposedButton LeftButton;
		public ExposedButton RightButton;
		public ExposedButton DropButton;
		public BuyButton StartButton;
		public BuyButton RerollButton;
		public ExposedButton LeaveButton;

		internal PickupItemData CollectedItem;
		internal PachinkoClaw Claw;
		internal PachinkoItem Item;
		internal PachinkoBox PachinkoBox;

		private enum EPachinkoState
		{
			WaitingForCoin,
			MoveClaw,
			BallDrop,
			End
		}

		private Random _randomGenerator;
		private PachinkoBoxSetting _boxSetting;
		private bool _finished;
		private PickupItemData _rewardItem;
		private EPachinkoState State = EPachinkoState.WaitingForCoin;
		private Vector2 _bucketPosition;
		private bool _moveLeft;
		private float _dropTimer;
		private RoomSetting _room;
		private double _rerollCost;
		private double _lastPopupTime;
		private bool _isInitialized;

		public bool IsActive => _isInitialized;
		List<PickupItemData> _previousRewards;
		int _gamblingCoupons;
		double _gamblingCost;

		//Do the different preparations needed, instantiate the box if needed...
		public void Init(PachinkoBoxSetting box)
		{
			// Unsubscribes the button handlers and destroys earlier objects before anything is
			// created again.
			CleanUp();
			gameObject.SetActive(true);

			DeckDisplay.Init(Game.Instance.Data.Items);
			PerkDisplay.Init(Game.Instance.Data.Perks);

			// The reward and every reroll draw from this room-seeded RNG, so they follow the room
			// seed.
			_itemRng = new Random(Game.Instance.Data.CurrentRoomSeed);
			_rewardItem = Game.Instance.GetRandomItemReward(EItemRarity.Rare, _itemRng).GenerateData(false);
			_randomGenerator = new Random();

			_boxSetting = box;
			_room = Game.GetCurrentRoom();

			PachinkoBox = _boxSetting.CreateBox(this);
			Claw = Instantiate(ClawPrefab);
			Claw.Init(this);
			Item = Instantiate(ItemPrefab);
			Item.Init(Platforms.Runtime.Instance.MouseToolTip, this, _rewardItem);
			Claw.ResetClaw(Item);
			CollectedItem = null;

			_gamblingCoupons = 0;
			_gamblingCost = Game.Instance.CalculatePachinkoCost();

			var price = _gamblingCoupons > 0 ? 0 : _gamblingCost;
			StartButton.Init(Configuration.MainCurrency, price);
			StartButton.OnBuySuccessful += StartGame;

			_rerollCost = Game.Instance.CalculateRerollCost(Configuration.PachinkoRerollCost);
			RerollButton.gameObject.SetActive(!Game.HasSpecialPerk(ESpecialPerkEffect.NoRerolls));
			RerollButton.Init(Configuration.MainCurrency, _rerollCost);
			RerollButton.OnBuySuccessful += RerollItem;

			State = EPachinkoState.WaitingForCoin;

			// The bucket position is tracked here and written back with MovePosition each physics
			// step.
			_bucketPosition = PachinkoBox.ActiveBucket.Rigidbody.position;

			_isInitialized = true;
			
			// Starts with the first reward; RerollItem adds each current reward before drawing and
			// passes the list to GetRandomItemReward.
			_previousRewards = new();
			_previousRewards.Add(_rewardItem);
		}

		Random _itemRng;

		private void RerollItem()
		{
			_previousRewards.Add(_rewardItem);
			_rewardItem = Game.Instance.GetRandomItemReward(EItemRarity.Rare, _itemRng, _previousRewards).GenerateData(false);

			// Each reroll doubles the cost, for example 10, then 20, then 40. The button is
			// re-initialised to show the new price.
			_rerollCost *= 2;
			RerollButton.Init(Configuration.MainCurrency, _rerollCost);
			Item.ChangeItem(_rewardItem);
		}

		public IEnumerator PachinkoLoop()
		{
			gameObject.SetActive(true);

			_finished = false;

			while (!_finished)
			{
				yield return true;
			}
		}

		private void LeaveButtonClicked()
		{
			_finished = true;
		}

		//Start the pachinko game mode
		private void StartGame()
		{
			_gamblingCoupons -= 1;
			if (_gamblingCoupons <= 0)
			{
				_gamblingCoupons = 0;
			}

			var price = _gamblingCoupons > 0 ? 0 : _gamblingCost;
			StartButton.UpdateCost(price);

			State = EPachinkoState.MoveClaw;
		}

		//A turn in the pachinko game has ended
		public void EndTurn(bool success)
		{
			if (success)
			{
				// Success keeps the current reward as CollectedItem and ends the loop.
				CollectedItem = _rewardItem;
				_finished = true;
				State = EPachinkoState.End;
			}
			else
			{
				// Failure puts the item back on the claw, so another payment is needed to play
				// again.
				Claw.ResetClaw(Item);
				State = EPachinkoState.WaitingForCoin;
			}
		}

		//Clean up after the game mode, The box need to be destroyed and so on...
		public void CleanUp()
		{
			// Both handlers are removed so that Init can subscribe them again without duplicates.
			StartButton.OnBuySuccessful -= StartGame;
			RerollButton.OnBuySuccessful -= RerollItem;

			if (PachinkoBox != null)
			{
				Destroy(PachinkoBox.gameObject);
			}

			PachinkoBox = null;

			if (Claw != null)
			{
				Destroy(Claw.gameObject);
			}

			Claw = null;

			if (Item != null)
			{
				Destroy(Item.gameObject);
			}

			Item = null;

			_isInitialized = false;
		}

		public void Update()
		{
			if (_isInitialized == false)
			{
				return;
			}

			if (_finished)
			{
				return;
			}

			StartButton.gameObject.SetActive(State == EPachinkoState.WaitingForCoin);
			RerollButton.gameObject.SetActive(State == EPachinkoState.WaitingForCoin && !Game.HasSpecialPerk(ESpecialPerkEffect.NoRerolls));

			// Unlike the lucky wheel, leaving is accepted in any state here.
			if (LeaveButton.Clicked(true, true))
			{
				LeaveButtonClicked();
			}

			if (State == EPachinkoState.BallDrop)
			{
				_dropTimer += Time.deltaTime;

				// A ball that has not produced a result after 7 seconds of dropping counts as a
				// failed turn.
				if (_dropTimer > 7f)
				{
					EndTurn(false);
				}
			}

			if (State == EPachinkoState.MoveClaw)
			{
				HandlePlayerInput();
			}
		}

		private void FixedUpdate()
		{
			if (_finished)
			{
				return;
			}

			//move the bucket
			if (State == EPachinkoState.BallDrop || State == EPachinkoState.MoveClaw)
			{
				// Reaching either limit flips the direction, so the bucket bounces between
				// LeftLimit and RightLimit. MoveTowards never steps past the target limit.
				if (_bucketPosition.x <= PachinkoBox.ActiveBucket.LeftLimit.position.x)
				{
					_moveLeft = false;
				}

				if (_bucketPosition.x >= PachinkoBox.ActiveBucket.RightLimit.position.x)
				{
					_moveLeft = true;
				}

				if (_moveLeft)
				{
					_bucketPosition = Vector2.MoveTowards(_bucketPosition, PachinkoBox.ActiveBucket.LeftLimit.position , Time.fixedDeltaTime * PachinkoBox.ActiveBucket.BucketMoveSpeed);
				}
				else
				{
					_bucketPosition = Vector2.MoveTowards(_bucketPosition, PachinkoBox.ActiveBucket.RightLimit.position, Time.fixedDeltaTime * PachinkoBox.ActiveBucket.BucketMoveSpeed);
				}

				PachinkoBox.ActiveBucket.Rigidbody.MovePosition(_bucketPosition);
			}

			//move the claw if player has control
			if (State == EPachinkoState.MoveClaw)
			{
				HandleClawMovement();
			}
		}

		private void HandleClawMovement()
		{
			// Ignores movement for 0.1 s after a popup. _lastPopupTime is refreshed in
			// HandlePlayerInput, which runs from Update.
			if (Time.realtimeSinceStartupAsDouble - _lastPopupTime < 0.1f)
			{
				return;
			}

			var playerRewired = ReInput.players.GetPlayer(0);
			float h = playerRewired.GetAxis(RewiredConsts.Action.MoveClawHorizontal);

			// Stick deflection below 0.3 is ignored. Buttons give a full scale of 1, and a stick
			// at 0.6 moves at 0.6, capped at 1.
			float acceptThreshold = .3f;

			//move the claw if the player hold the buttons
			if (RightButton.Pressed() || playerRewired.GetButton(RewiredConsts.Action.UIRightButton) || h >= acceptThreshold)
			{
				var scale = Mathf.Min(1, h >= acceptThreshold ? h : 1);
				Claw.MoveRight(scale);
			}

			// Checked separately from the right input, so both directions can apply in the same
			// step.
			if (LeftButton.Pressed() || playerRewired.GetButton(RewiredConsts.Action.UILeftButton) || h <= -acceptThreshold)
			{
				var scale = Mathf.Min(1,Mathf.Abs(h) >= acceptThreshold ? Mathf.Abs(h) : 1);
				Claw.MoveLeft(scale);
			}
		}
		
		//handles the player input in the pachinko game mode
		private void HandlePlayerInput()
		{
			// While a popup is shown the timestamp keeps refreshing, so input stays blocked until
			// 0.1 s after it closes.
			if (Game.Instance.IsPopupShown(true))
			{
				_lastPopupTime = Time.realtimeSinceStartupAsDouble;
			}

			if (Time.realtimeSinceStartupAsDouble - _lastPopupTime < 0.1f)
			{
				return;
			}

			var playerRewired = ReInput.players.GetPlayer(0);

			//player drop the claw
			if (DropButton.Clicked(true, true) || playerRewired.GetButtonDown(RewiredConsts.Action.DropClaw))
			{
				// The claw opens as a coroutine while the state switches to BallDrop and the
				// timeout timer restarts from zero.
				StartCoroutine(Claw.OpenClaw());
				State = EPachinkoState.BallDrop;
				_dropTimer = 0;
			}
		}
	}
}
