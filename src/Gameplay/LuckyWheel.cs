/*
 * Runs a lucky wheel room. Init resets earlier state and seeds the RNG from the current room seed.
 * It then shows the deck and perks, creates the box, fills the wheel from the room's settings and
 * hooks the start button. The caller waits on LuckyWheelLoop, which yields until _finished. A
 * successful purchase runs StartGame, which starts SpinCoroutine; that collects the box's reward
 * items and then finishes. Leaving also finishes, but is refused while spinning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using Gameplay.Boxes;
using Gameplay.Boxes.Settings;
using Gameplay.Difficulty;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Rooms.Data;
using Gameplay.Rooms.Settings;
using Platforms;
using Platforms.Persistency;
using static Platforms.Runtime;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;
using Utils;

namespace Gameplay
{
	public class LuckyWheel : MonoBehaviour
	{
		public ItemDeckDisplay DeckDisplay;
		public ItemDeckDisplay PerkDisplay;
		public BuyButton StartButton;
		public ExposedButton LeaveButton;

		internal LuckyWheelBox LuckyWheelBox;

		private enum ELuckyWheelState
		{
			WaitingForCoin,
			Spinning,
			End
		}

		private ELuckyWheelState _state = ELuckyWheelState.WaitingForCoin;
		private LuckyWheelBoxSetting _boxSetting;
		private double _rerollCost;
		private bool _isInitialized;
		private bool _finished;
		private double _lastPopupTime;
 
		public bool IsActive => _isInitialized;

		private Random _random;
		
		//Do the different preparations needed, instantiate the box if needed...
		public void Init(LuckyWheelBoxSetting box)
		{
			// CleanUp runs first to unsubscribe StartGame and destroy any earlier box, so repeated
			// Init calls do not stack handlers or boxes.
			CleanUp();
			_rewards = new();
			_roomData = Game.Instance.Data.MapData.CurrentMapTile;
			_random = new Random(Game.Instance.Data.CurrentRoomSeed);

			_boxSetting = box;
			gameObject.SetActive(true);


			DeckDisplay.Init(Game.Instance.Data.Items);
			PerkDisplay.Init(Game.Instance.Data.Perks);

			LuckyWheelBox = _boxSetting.CreateBox(this);

			// Coupons start at zero, so the first price is always the full cost.
			_gamblingCoupons = 0;
			_gamblingCost = Game.Instance.CalculateLuckyWheelCost();

			var price = _gamblingCoupons > 0 ? 0 : _gamblingCost;
			StartButton.Init(Configuration.MainCurrency, price);
			StartButton.OnBuySuccessful += StartGame;

			LuckyWheelBox.FillWheel(_roomData.RoomSetting.LuckyWheelSettings.ToList(),_random);

			_state = ELuckyWheelState.WaitingForCoin;

			_isInitialized = true;
			
		}

		public List<PickupItemData> GetAllItemsOnTheWheel()
		{
			return LuckyWheelBox.GetAllRewards();
		}
		
		public List<PickupItemData> GetRewardItems()
		{
			var result = new List<PickupItemData>();

			// Returns a new list, so callers cannot change _rewards through it.
			if (_rewards != null && _rewards.Count > 0)
			{
				result.AddRange(_rewards.ToList());
			}

			return result;
		}

		public IEnumerator LuckyWheelLoop()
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

		List<PickupItemData> _rewards;
		int _gamblingCoupons;
		double _gamblingCost;
		
		//Start the game mode
		private void StartGame()
		{
			// Coupons count down but never go below zero; at zero each start costs _gamblingCost.
			_gamblingCoupons -= 1;
			if (_gamblingCoupons <= 0)
			{
				_gamblingCoupons = 0;
			}

			var price = _gamblingCoupons > 0 ? 0 : _gamblingCost;
			StartButton.UpdateCost(price);
			
			_state = ELuckyWheelState.Spinning;
			StartCoroutine(SpinCoroutine());
		}

		MapTileData _roomData;
		
		IEnumerator SpinCoroutine()
		{
			if (_rewards == null)
			{
				_rewards = new List<PickupItemData>();
			}

			// Waits for the box's spin to finish before reading its RewardItems.
			yield return LuckyWheelBox.SpinAndWin(_random);

			_rewards.AddRange(LuckyWheelBox.RewardItems);

			// A one-second pause before the state ends and the loop is released.
			yield return new WaitForSeconds(1f);
			
			_state = ELuckyWheelState.End;
			_finished = true;
		}

		//Clean up after the game mode, The box need to be destroyed and so on...
		public void CleanUp()
		{
			StartButton.OnBuySuccessful -= StartGame;

			if (LuckyWheelBox != null)
			{
				Destroy(LuckyWheelBox.gameObject);
			}

			LuckyWheelBox = null;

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

			// The start button is shown only while waiting for a coin.
			StartButton.gameObject.SetActive(_state == ELuckyWheelState.WaitingForCoin);

			// Leaving is ignored while the wheel is spinning.
			if (LeaveButton.Clicked(true, true) && _state != ELuckyWheelState.Spinning)
			{
				LeaveButtonClicked();
			}
		}
	}
}
