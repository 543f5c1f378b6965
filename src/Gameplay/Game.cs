/*
 * Runs one play session as a single scene-wide controller. Start loads a saved run or creates a
 * fresh one, then GameLoop repeats once per map room until the run ends. Each pass picks the
 * current tile, sets up the matching machine, shop or combat, and starts sub-coroutines that
 * report completion through shared boolean flags. GameLoop waits until every flag is set, then
 * grants rewards and moves on. Update handles per-frame input, pausing, time scale and sound
 * muting. The remaining methods recompute perk-driven stats, roll rewards, scale costs by floor,
 * and change currency while keeping the on-screen display current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Claws;
using Gameplay.Claws.Data;
using Gameplay.Claws.Settings;
using Gameplay.Currencies;
using Gameplay.Enemies.Settings;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Liquid.Settings;
using Gameplay.Pets;
using Gameplay.Rooms;
using Gameplay.Rooms.Data;
using Gameplay.Rooms.Settings;
using Platforms;
using Platforms.Settings;
using UI;
using UI.TabbedPopup;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;

namespace Gameplay
{
	/// <summary>
	/// Singleton scene component. Most static helpers below read Instance.Data, so they work only
	/// after Awake has set Instance and StartNewGame has created Data.
	/// </summary>
	public class Game : MonoBehaviour
	{
		/// <summary>
		/// Set by the first instance to run Awake. Any later instance destroys its own GameObject
		/// instead of replacing this reference.
		/// </summary>
		public static Game Instance;

		[Header("References")]
		public Camera Camera;
		/// <summary>
		/// The machines below are hidden and cleaned up at the start of every room. GameLoop then
		/// initialises and activates only the ones the current tile type needs.
		/// </summary>
		public ClawMachine ClawMachine;
		public PachinkoMachine PachinkoMachine;
		public TumblerMachine TumblerMachine;
		public LuckyWheel LuckyWheel;
		public SlotMachine SlotMachine;
		public Dungeon Dungeon;
		/// <summary>
		/// Drives next-room selection and floor changes in GameLoop through DecideNextRoom,
		/// FloorChange and NextMap.
		/// </summary>
		public global::Gameplay.Rooms.Map Map;

		/// <summary>
		/// GameLoop switches these canvases on or off to match the room's machines. Only
		/// DungeonCanvas is switched on for every room.
		/// </summary>
		public Transform ClawMachineCanvas;
		public Transform DungeonCanvas;
		public Transform PachinkoCanvas;
		public Transform LuckyWheelCanvas;
		public Transform SlotMachineCanvas;
		public Transform TumblerCanvas;

		[Header("UI Components")]
		public ExposedButton ExitButton;
		public TabbedPopupWindow PopupWindow;
		public ItemRewardSelectionTab RewardSelectionTabPrefab;
		public DeckTab DeckTabPrefab;
		public StatsTab StatsTabPrefab;
		public AutomaticRestartPopup AutomaticRestartPopup;
		public StageChangeDisplay StageChange;
		public RoomEnterScreen RoomEnterScreen;
		public PauseScreen PauseScreen;
		public IntroVideoPlayer VideoPlayer;
		public GameOverScreen GameOverScreen;
		public MapUI MapUI;
		public CurrencyListDisplay CurrencyDisplay;
		public RecycleUI RecycleUI;
		public UpgradeUI UpgradeUI;
		public AlchemistUI AlchemistUI;
		public FortuneTellerUI FortuneTellerUI;
		public SecretBossDoorUI SecretBossDoorUI;
		public RunEndScreen RunEndScreen;
		public TMPro.TextMeshProUGUI FloorLabel;
		public ExposedButton BackpackButton;
		public UnityEngine.UI.Image BackpackImage;
		public ItemOverlayDisplay ClawMachineOverview;
		public CombatOverviewDisplay DungeonOverview;
		public ExposedButton ClawMachineOverviewButton;
		public ExposedButton DungeonOverviewButton;
		public UnityEngine.UI.Image DarkForegroundImage;

		// Data
		// Each program instance only has one game data
		[NonSerialized] public GameData Data;

		// Private Fields
		internal bool IsPaused;
		/// <summary>
		/// Hand-off flag between ClawMachineLoop and DungeonLoop. The claw loop sets it to true
		/// when a player turn is finished. The combat loop sets it back to false when the next
		/// player turn begins. EarlyExitIfFightOver clears it.
		/// </summary>
		internal bool IsEnemyTurn;
		internal bool IsGameOver;

		/// <summary>
		/// Completion flags for the per-room sub-coroutines. GameLoop pre-sets a flag to true when
		/// its coroutine is not started, then waits until all five are true.
		/// </summary>
		private bool _clawMachineLoopFinished;
		private bool _dungeonLoopFinished;
		private bool _shopLoopFinished;
		private bool _gamblingLoopFinished;
		private bool _tumblerLoopFinished;
		/// <summary>
		/// Created without a seed in StartNewGame and shared by map decisions, Dungeon, claw
		/// machine start items, reward popups and item duplication.
		/// </summary>
		private System.Random _randomGenerator;
		/// <summary>
		/// The item whose tooltip is currently shown. HandleTooltip compares against it so the
		/// tooltip is only re-shown when the hovered item changes.
		/// </summary>
		private PickupItem _hoveredItem;
		/// <summary>
		/// When true, GameLoop skips the normal next-room decision for a finished tile. Pending
		/// floor changes are still processed.
		/// </summary>
		private bool _skipFloor;
		private bool _hideCursor;
		/// <summary>
		/// Realtime timestamps in seconds, which timeScale does not affect. The first two record
		/// the last frame on which the pause screen or an overlay was visible. The third records
		/// the last input seen by HandleAutomaticRestart.
		/// </summary>
		private double _lastPauseScreenTime;
		private double _lastOverlayTime;
		private double _lastInputTime;
		/// <summary>
		/// Index into Configuration.Enemies used by the F3 cheat. It wraps back to zero after the
		/// last entry.
		/// </summary>
		private int _currentEnemyIndex;

		// Unity Methods
		public void Awake()
		{
			// A second instance removes itself and returns before touching any state, so the first
			// instance stays the only one.
			if (Instance != null)
			{
				Destroy(gameObject);
				return;
			}

			Instance = this;
			IsPaused = false;
			// Starts the inactivity timer at scene load. Otherwise the idle time would be measured
			// from application start.
			_lastInputTime = Time.realtimeSinceStartupAsDouble;

			// The map UI starts hidden.
			MapUI.Hide();
		}

		public void Update()
		{
			// Uses realtime rather than scaled time, so time spent paused (timeScale 0) still
			// counts toward the session run time.
			Data.CurrentSessionRunTime = Time.realtimeSinceStartupAsDouble - Data.CurrentSessionStartTime;

			HandleTooltip();

			// Passes false so open overlays do not block these buttons. This lets the overview
			// buttons close the overlay they opened.
			if (!IsPopupShown(false))
			{
				if (BackpackButton.Clicked(true, true))
				{
					// Both overviews are closed before the deck and stats popup opens, so they do
					// not sit underneath it.
					ClawMachineOverview.Show(false);
					DungeonOverview.Show(false);
					StartCoroutine(ShowDeckAndStats());
				}

				if (ClawMachineOverviewButton.Clicked(true, true))
				{
					ClawMachineOverview.Show(!ClawMachineOverview.IsShown());
				}

				if (DungeonOverviewButton.Clicked(true, true))
				{
					DungeonOverview.Show(!DungeonOverview.IsShown());
				}
			}

			// Refreshed on every frame the pause screen is visible. After it closes, the value
			// stays at its last visible frame for the cooldown check below.
			if (PauseScreen.IsShown())
			{
				_lastPauseScreenTime = Time.realtimeSinceStartupAsDouble;
			}

			if (IsAnyOverlayShown())
			{
				_lastOverlayTime = Time.realtimeSinceStartupAsDouble;
			}

			if (!PauseScreen.IsShown())
			{
				// Blocks reopening for min(0.1 s, two frames) after the pause screen was last
				// visible. At 60 fps, unscaledDeltaTime is about 0.0167, so the window is about
				// 0.033 s. An exit press that just closed the pause screen therefore cannot reopen
				// it on the next frame.
				var canShowPauseScreen = !(Time.realtimeSinceStartupAsDouble - _lastPauseScreenTime < Mathf.Min(0.1f, Time.unscaledDeltaTime * 2));

				if (Runtime.CurrentControlScheme is Platforms.EControlScheme.Mouse or Platforms.EControlScheme.Keyboard)
				{
					// On mouse and keyboard the same short cooldown also applies to overlays, so
					// an exit press that closes an overlay does not fall through and open the
					// pause screen.
					var overlayShown = Time.realtimeSinceStartupAsDouble - _lastOverlayTime < Mathf.Min(0.1f, Time.unscaledDeltaTime * 2);
					if (overlayShown)
					{
						canShowPauseScreen = false;
					}
				}

				// The first Clicked form opens the pause screen regardless of the cooldown. Only
				// the second form is gated by canShowPauseScreen.
				if (ExitButton.Clicked(true, false) || (canShowPauseScreen && ExitButton.Clicked(true, true)))
				{
					PauseScreen.Show(true);
				}
			}

			// IsPopupShown is called with overlays included, so an open overview or item details
			// panel also freezes the game. A timeScale of 0 stalls every WaitForSeconds in the
			// gameplay coroutines until it is lifted.
			IsPaused = IsPopupShown();
			Time.timeScale = IsPaused ? 0 : CalculateGameSpeed();

			if (IsPaused)
			{
				// Sound effects are muted while paused by setting the mixer to the decibel value
				// of 0 percent. Unpausing restores the volume from the active settings every
				// frame.
				Runtime.Configuration.MainMixer.SetFloat("SFXVolume", ExtensionMethods.PercentageToDecibel(0));
			}
			else
			{
				Runtime.Configuration.MainMixer.SetFloat("SFXVolume", ExtensionMethods.PercentageToDecibel(Runtime.Settings.ActiveSettings.SFXVolume));
			}
		}

		// ReSharper disable once UnusedMember.Local
		private void HandleAutomaticRestart()
		{
			// Any button on Rewired player 0 resets the idle timer.
			var anyButton = global::Rewired.ReInput.players.GetPlayer(0).GetAnyButton();
			if (anyButton)
			{
				_lastInputTime = Time.realtimeSinceStartupAsDouble;
			}

			var inactiveTime = Time.realtimeSinceStartupAsDouble - _lastInputTime;

			// 3 Minutes
			if (inactiveTime > 180 && !AutomaticRestartPopup.IsShown())
			{
				// Shown only when it is not already visible, so the popup is not re-triggered
				// every frame while the idle time stays above the limit.
				AutomaticRestartPopup.Show(true);
			}
		}

		/// <summary>
		/// Lists the same three displays that IsPopupShown checks when includeOverlay is true.
		/// </summary>
		public bool IsAnyOverlayShown()
		{
			return ClawMachineOverview.IsShown() || DungeonOverview.IsShown() || Runtime.Instance.ItemDetails.IsShown();
		}

		// ReSharper disable once UnusedMember.Local
		private void HandleCheats()
		{
			// F2 grants 20 of the main currency through AddCurrency, which also refreshes the
			// display.
			if (Input.GetKeyDown(KeyCode.F2))
			{
				AddCurrency(Runtime.Configuration.MainCurrency, 20);
			}

			if (Input.GetKeyDown(KeyCode.F3))
			{
				// F3 destroys every current enemy. In combat rooms it then spawns the next
				// configured enemy. For example, with five configured enemies, index 4 advances to
				// 5 and wraps to 0.
				if (Dungeon.Enemies is { Count: > 0 })
				{
					foreach (var enemy in Dungeon.Enemies)
					{
						Destroy(enemy.gameObject);
					}

					if (Dungeon.CurrentRoom.Setting.IsCombat())
					{
						_currentEnemyIndex++;
						if (Runtime.Configuration.Enemies.Length <= _currentEnemyIndex)
						{
							_currentEnemyIndex = 0;
						}

						Dungeon.Enemies = Dungeon.CurrentRoom.SpawnEnemyFromIndex(_currentEnemyIndex);
					}
				}
			}

			if (Input.GetKeyDown(KeyCode.F4))
			{
				// F4 rolls 30 random rewards of Normal to Epic rarity and logs how often each tag
				// appeared, most frequent first.
				var r = new System.Random();
				var result = new Dictionary<EItemTag, int>();
				for (var i = 0; i < 30; i++)
				{
					var item = GetRandomItemReward(EItemRarity.Normal, EItemRarity.Epic, r);
					foreach (var tag in item.Tags)
					{
						if (!result.TryAdd(tag, 1))
						{
							// TryAdd fails when the tag is already counted, so the existing count
							// is incremented instead.
							result[tag]++;
						}
					}
				}

				foreach (var res in result.OrderByDescending(t => t.Value))
				{
					var tag = res.Key;
					Debug.Log(tag + " " + res.Value);
				}
			}
		}

		/// <summary>
		/// Maps the speed setting to the timeScale used while unpaused. Normal is 1.3 rather than
		/// 1. Any unlisted value falls back to the Fast value of 1.75.
		/// </summary>
		public float CalculateGameSpeed()
		{
			switch (Runtime.Settings.ActiveSettings.Speed)
			{
				case GameSpeed.Normal: return 1.3f;
				case GameSpeed.Fast: return 1.75f;
				case GameSpeed.Ultra: return 2f;
				default: return 1.75f;
			}
		}

		/// <summary>
		/// Shows the item tooltip for the pickup nearest the cursor. When a blocking screen is
		/// open, it hides any tooltip shown so far.
		/// </summary>
		private void HandleTooltip()
		{
			var wasHovering = _hoveredItem != null;

			if (IsPaused || PopupWindow.IsShown() || PauseScreen.IsShown() || MapUI.IsShown() || GameOverScreen.IsShown() || RunEndScreen.IsShown())
			{
				if (wasHovering)
				{
					_hoveredItem = null;
					Runtime.Instance.MouseToolTip.Hide();
				}

				return;
			}

			// A raycast with a zero direction returns every 2D collider overlapping the cursor's
			// world point.
			var mousePosition = Camera.ScreenToWorldPoint(Input.mousePosition);
			var hits = Physics2D.RaycastAll(mousePosition, Vector2.zero);

			// Hits are mapped to the PickupItem on the hit rigidbody's GameObject and ordered by
			// distance from the cursor. The nearest overlapping item wins when several overlap.
			var sortedItems = hits.Where(h => h.rigidbody != null && !h.collider.usedByEffector) // Exclude backpack and walls
				.Select(i => i.rigidbody.gameObject.GetComponent<PickupItem>()).Where(i => i != null).OrderBy(d => Vector2.Distance(mousePosition, d.transform.position));
			var closestItem = sortedItems.FirstOrDefault();

			if (closestItem != null)
			{
				// The tooltip is only re-shown when the nearest item changes, not every frame.
				if (_hoveredItem != closestItem)
				{
					_hoveredItem = closestItem;
					Runtime.Instance.MouseToolTip.Show(_hoveredItem.Data, 1);
				}
			}
			else if (wasHovering)
			{
				_hoveredItem = null;
				Runtime.Instance.MouseToolTip.Hide();
			}
		}

		public void Start()
		{
			// When nothing has set ActiveSaveSettings before this scene starts, defaults are built
			// from the configured editor start fighter with save slot -1.
			if (Runtime.ActiveSaveSettings == null)
			{
				Runtime.ActiveSaveSettings = new SaveSettings
				{
					SaveSlot = -1,
					Fighter = Runtime.Configuration.EditorStartFighter,
					Deck = Runtime.Configuration.EditorStartFighter.StartConfiguration,
					Skin = Runtime.Configuration.EditorStartFighter.DefaultSkin,
					Mode = Difficulty.EGameMode.Normal,
					DifficultyLevel = 0,
				};
			}

			StartNewGame();
		}

		public void StartNewGame()
		{
			// Loads the slot's save when the platform reports one, otherwise initialises a fresh
			// run. Both branches create a new unseeded generator, which is not taken from the
			// save.
			if (Runtime.PlatformHandler.HasSave(Runtime.ActiveSaveSettings.SaveSlot))
			{
				Data = new GameData();
				_randomGenerator = new System.Random();

				Runtime.PlatformHandler.LoadGame(Runtime.ActiveSaveSettings.SaveSlot, Data);
			}
			else
			{
				Data = new GameData();
				_randomGenerator = new System.Random();
				Data.InitFreshGame(_randomGenerator);
			}

			// PostLoad runs for loaded and fresh data alike.
			Data.PostLoad();

			IsGameOver = false;

			// GameLoop keeps running until the run ends, so this is the single entry into the room
			// cycle.
			StartCoroutine(GameLoop());

			Runtime.Instance.NotificationScreen.Clear();
		}

		public void AddNewItem(PickupItemData item)
		{
			Data.AddNewItem(item);
		}

		/// <summary>
		/// Besides storing the perk, this refreshes the claw machine's perk display so the new perk
		/// shows immediately.
		/// </summary>
		public void AddNewPerk(PickupItemData perk)
		{
			Data.AddNewPerk(perk);
			ClawMachine.PerkDisplay.RefreshItems(Data.Perks);
		}

		// ReSharper disable once CognitiveComplexity
		public void UpdatePerks()
		{
			// Example: BaseHealth 100 with a PlayerHealthDecrease of 0.2 starts the new maximum at
			// 80, before perk bonuses.
			double newMaxHp = Data.Fighter.Setting.BaseHealth * (1 - Data.Difficulty.PlayerHealthDecrease);
			var oldHealth = Data.Fighter.Health;

			// Absolute health missing from the current maximum, clamped at 0 when health exceeds
			// the maximum.
			var currentLostHealth = Math.Max(Data.Fighter.MaxHealth - oldHealth, 0);
			// Fraction of maximum health still held, capped at 1. For example, 30 of 60 gives 0.5.
			var healthPercentageLostBefore = Math.Min(1, 1 / Data.Fighter.MaxHealth * oldHealth);

			var fluffSpawnCount = Data.Fighter.Setting.StartConfiguration.FluffCount;
			var maxItemsPerRound = Data.Fighter.Setting.StartConfiguration.MaxItemsPerRound;
			var magnetismMultiplier = 1f;
			double criticalChance = 10;
			var criticalDamageIncrease = 1.5;
			double priceReduction = 0;
			double additionalPoison = 0;
			var currencyMultiplier = 1d;
			var attackPetDamageMultiplier = 1d;
			var damageMultiplier = 1.0;
			var blockMultiplier = 1.0;
			var rewardClawCount = 1;
			// Difficulty can cut the base perk choice count from 2 to 1 before perks add to it.
			var maximumPerkChoices = Data.Difficulty.ReducedPerkChoices ? 1 : 2;
			var minimumWaterLevel = 0.0f;
			double retainedBlock = 0;
			double retainedDodge = 0;
			var clawTimerActive = false;
			double clawTimer = 0;
			double etherealStayChance = 0;
			// No effect in the switch below changes this value, so it always stays 2.
			var criticalHealingMultiplier = 2;
			double healingMultiplier = 1;
			double frostDamageIncrease = 0;
			double spikeDamageIncrease = 0;
			float fortuneIncrease = 1;
			double rareDropChanceIncrease = 0;
			var enemyDamageIncrease = 0f;
			var enemyHealthIncrease = 0f;
			var propellerTime = 6f;
			var duplicationChance = 0f;
			var luckyChance = 10;

			var specialPerks = Game.GetAllSpecialPerks();

			foreach (var specialPerk in specialPerks)
			{
				var specialPerkEffect = specialPerk.Effect;
				var baseValues = specialPerk.BaseValues;

				// Most cases add to a running total. ClawTimer and ReduceHealing overwrite
				// instead, so the last matching entry wins. Integer totals truncate each
				// contribution separately: two entries worth 0.5 add 0, not 1. Effects without a
				// case here are read elsewhere through HasSpecialPerk or GetFirstSpecialPerk.
				switch (specialPerkEffect.SpecialEffect)
				{
					case ESpecialPerkEffect.IncreaseMaxHp:
						var specialPerkHpIncreaseAmount = specialPerkEffect.MaxHpIncrease.GetValue(Instance.Data.Fighter, baseValues);
						newMaxHp += specialPerkHpIncreaseAmount;
						break;
					case ESpecialPerkEffect.ChangeItemCapacity:
						maxItemsPerRound += (int)specialPerkEffect.CapacityIncrease.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.MinimumWaterLevel:
						minimumWaterLevel += (float)specialPerkEffect.MinimumWaterLevel.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.ChangeFluffAmount:
						fluffSpawnCount += (int)specialPerkEffect.FluffIncrease.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.RetainBlock:
						retainedBlock += specialPerkEffect.RetainedBlockAmount.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.IncreaseMagnetism:
						var magnetismMultiplierIncrease = (float)specialPerkEffect.MagnetismIncrease.GetValue(Instance.Data.Fighter, baseValues);
						magnetismMultiplier += magnetismMultiplierIncrease;
						break;
					case ESpecialPerkEffect.IncreaseCurrencyGain:
						var specialPerkCurrencyMultiplierIncrease = specialPerkEffect.CurrencyMultiplier.GetValue(Instance.Data.Fighter, baseValues);
						currencyMultiplier += specialPerkCurrencyMultiplierIncrease;
						break;
					case ESpecialPerkEffect.IncreasePetDamageMultiplier:
						var specialPerkDamageMultiplierIncrease = specialPerkEffect.PetDamageMultiplier.GetValue(Instance.Data.Fighter, baseValues);
						attackPetDamageMultiplier += specialPerkDamageMultiplierIncrease;
						break;
					case ESpecialPerkEffect.IncreaseDamageMultiplier:
						var specialPerkPlayerDamageMultiplierIncrease = specialPerkEffect.DamageMultiplier.GetValue(Instance.Data.Fighter, baseValues);
						damageMultiplier += specialPerkPlayerDamageMultiplierIncrease;
						break;
					case ESpecialPerkEffect.IncreaseBlockMultiplier:
						var specialPerkBlockMultiplierIncrease = specialPerkEffect.BlockMultiplier.GetValue(Instance.Data.Fighter, baseValues);
						blockMultiplier += specialPerkBlockMultiplierIncrease;
						break;
					case ESpecialPerkEffect.IncreaseCritChance:
						var specialPerkCritChanceIncrease = specialPerkEffect.CritChanceIncrease.GetValue(Instance.Data.Fighter, baseValues);
						criticalChance += specialPerkCritChanceIncrease;
						break;
					case ESpecialPerkEffect.IncreaseCritDamage:
						var specialPerkCritDamageIncrease = specialPerkEffect.CritDamageIncrease.GetValue(Instance.Data.Fighter, baseValues);
						criticalDamageIncrease += specialPerkCritDamageIncrease;
						break;
					case ESpecialPerkEffect.IncreaseRewardClawCount:
						var specialPerkRewardClawIncrease = specialPerkEffect.RewardClawIncrease.GetValue(Instance.Data.Fighter, baseValues);
						rewardClawCount += (int)specialPerkRewardClawIncrease;
						break;
					case ESpecialPerkEffect.IncreasePerkChoiceCount:
						var specialPerkPerkChoiceCountIncrease = specialPerkEffect.PerkChoiceCountIncrease.GetValue(Instance.Data.Fighter, baseValues);
						maximumPerkChoices += (int)specialPerkPerkChoiceCountIncrease;
						break;
					case ESpecialPerkEffect.ReducePrices:
						var specialPerkPriceReduction = specialPerkEffect.PriceReduction.GetValue(Instance.Data.Fighter, baseValues);
						priceReduction += specialPerkPriceReduction;
						break;
					case ESpecialPerkEffect.ClawTimer:
						clawTimerActive = true;
						// Any ClawTimer entry switches the timer on. Its duration is the value of
						// the last entry processed.
						clawTimer = specialPerkEffect.ClawTimer.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.RetainDodge:
						retainedDodge += specialPerkEffect.RetainedDodgeAmount.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.IncreasePoisonStacks:
						additionalPoison += specialPerkEffect.IncreasePoisonAmount.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.IncreaseEtherealStayChance:
						etherealStayChance += specialPerkEffect.IncreaseEtherealStayChance.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.FrostIncreasesDamage:
						frostDamageIncrease += specialPerkEffect.FrostDamageIncrease.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.IncreasedSpikeDamage:
						spikeDamageIncrease += specialPerkEffect.SpikeDamageIncrease.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.IncreaseFortuneTokenLuck:
						fortuneIncrease += (float)specialPerkEffect.FortuneIncrease.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.IncreaseLuckyChance:
						luckyChance += (int)specialPerkEffect.LuckyChanceIncrease.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.IncreaseRareDrops:
						rareDropChanceIncrease += specialPerkEffect.RareDropChanceIncrease.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.IncreaseEnemyDamage:
						enemyDamageIncrease += (float)specialPerkEffect.EnemyDamageIncrease.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.IncreaseEnemyHealth:
						enemyHealthIncrease += (float)specialPerkEffect.EnemyHealthIncrease.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.IncreasePropellerTime:
						propellerTime += (float)specialPerkEffect.PropellerTimeIncrease.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.DuplicateRandomItem:
						duplicationChance += (float)specialPerkEffect.DuplicationChance.GetValue(Instance.Data.Fighter, baseValues);
						break;
					case ESpecialPerkEffect.ReduceHealing:
						// Converts a percentage reduction into a multiplier. For example, 25 gives
						// 0.75. Values over 100 clamp to 0.
						var normalizedHealingIncrease = 1 - 0.01 * specialPerkEffect.HealingReduction.GetValue(Instance.Data.Fighter, baseValues);
						healingMultiplier = Math.Max(0, normalizedHealingIncrease);
						break;
				}
			}

			Data.LuckyChance = luckyChance;
			Data.PropellerTime = propellerTime;
			Data.EnemyDamageIncrease = enemyDamageIncrease;
			Data.EnemyHealthIncrease = enemyHealthIncrease;
			Data.CurrencyMultiplier = currencyMultiplier;
			Data.FortuneMultiplier = fortuneIncrease;
			Data.MagnetismMultiplier = magnetismMultiplier;
			Data.Fighter.RetainedDodge = retainedDodge;
			Data.Fighter.RetainedBlock = retainedBlock;
			Data.EtherealStayChance = etherealStayChance;
			Data.CriticalHealingMultiplier = criticalHealingMultiplier;
			Data.HealingMultiplier = healingMultiplier;
			Data.FrostDamageIncrease = frostDamageIncrease;
			Data.RareDropChanceIncrease = rareDropChanceIncrease;
			Data.SpikeDamageIncrease = spikeDamageIncrease;
			Data.DuplicationChance = duplicationChance;

			// When the maximum shrinks, the health proportion is kept. Max 100 to 80 at 50 health
			// (0.5) gives 40. When it grows or stays the same, the absolute missing health is
			// kept. Max 80 to 100 with 60 health (20 missing) gives 80.
			if (Data.Fighter.MaxHealth > newMaxHp)
			{
				Data.Fighter.MaxHealth = newMaxHp;
				Data.Fighter.Health = Data.Fighter.MaxHealth * healthPercentageLostBefore;
			}
			else
			{
				Data.Fighter.MaxHealth = newMaxHp;
				Data.Fighter.Health = newMaxHp - currentLostHealth;
			}

			Data.MinimumWaterLevel = minimumWaterLevel;
			Data.CriticalDamageMultiplier = criticalDamageIncrease;
			Data.FluffSpawnCount = fluffSpawnCount;
			Data.MaxItemsPerRound = maxItemsPerRound;
			Data.CriticalChance = criticalChance;
			Data.PriceReduction = priceReduction;
			Data.ClawTimerActive = clawTimerActive;
			Data.PetDamageMultiplier = attackPetDamageMultiplier;
			Data.DamageMultiplier = damageMultiplier;
			Data.BlockMultiplier = blockMultiplier;
			Data.ClawTimer = (float)clawTimer;
			Data.RewardClawCount = rewardClawCount;
			Data.MaxPerkChoiceCount = maximumPerkChoices;
			Data.AdditionalPoison = additionalPoison;
		}

		/// <summary>
		/// Each pass of the outer loop is one room: reset, choose a tile, set up machines, run
		/// sub-coroutines until all finish, apply end-of-fight effects, then either grant rewards
		/// or end the run. It exits only on game over.
		/// </summary>
		public IEnumerator GameLoop()
		{
			while (true)
			{
				// Every machine and room UI is cleaned and hidden here, so the previous room
				// leaves nothing active.
				CurrencyDisplay.Init();

				ClawMachine.CleanUp();
				ClawMachine.gameObject.SetActive(false);

				PachinkoMachine.CleanUp();
				PachinkoMachine.gameObject.SetActive(false);

				TumblerMachine.CleanUp();
				TumblerMachine.gameObject.SetActive(false);

				SlotMachine.CleanUp();
				SlotMachine.gameObject.SetActive(false);

				LuckyWheel.CleanUp();
				LuckyWheel.gameObject.SetActive(false);

				FortuneTellerUI.CleanUp();
				FortuneTellerUI.gameObject.SetActive(false);

				SecretBossDoorUI.CleanUp();
				SecretBossDoorUI.gameObject.SetActive(false);

				UpdatePerks();

				var newTile = Data.MapData.CurrentMapTile;
				var floorChange = false;

				CurrencyDisplay.gameObject.SetActive(false);
				BackpackImage.sprite = Data.Fighter.CurrentSkin.BackpackSprite;
				DungeonOverview.Show(false);
				ClawMachineOverview.Show(false);
				ClawMachineOverviewButton.gameObject.SetActive(false);
				DungeonOverviewButton.gameObject.SetActive(false);
				// Physics2D.gravity is global, so it is set back to the usual downward value
				// before every room.
				Physics2D.gravity = new Vector2(0f, -9.81f);

				// A new room is chosen only when there is no current tile or the current tile can
				// no longer be entered. An unfinished tile is re-entered.
				if (newTile == null || !newTile.CanBeEntered)
				{
					if (!_skipFloor && !Map.FloorChange)
					{
						Data.Statistics.SetStat(Statistics.EStatisticType.FloorReached, Data.MapData.Floor);
						Runtime.PlatformHandler.SetStatusMessage(Data.MapData.Floor, Data.Fighter.Setting.Name.ToString());
						yield return Map.DecideNextRoom(_randomGenerator);
						// Each chosen room gets a fresh seed. Reward helpers called without a
						// generator seed from it, so repeated rolls within one room give the same
						// sequence.
						Data.CurrentRoomSeed = new System.Random().Next();
					}

					// Loops in case the next decision also changes floor. Each pass records
					// floor+1 as reached, closes the floor statistics scope, swaps in the next map
					// with its exit nodes, and decides again. floorChange is then passed to
					// Dungeon.Init.
					while (Map.FloorChange)
					{
						Data.Statistics.SetStat(Statistics.EStatisticType.FloorReached, (Data.MapData.Floor + 1));
						Data.Statistics.EndScope(Statistics.EStatisticScope.Floor);
						Data.MapData = Map.NextMap;
						Data.MapData.GenerateExitNodes();
						yield return Map.DecideNextRoom(_randomGenerator);
						Data.CurrentRoomSeed = new System.Random().Next();
						floorChange = true;
					}
				}

				// Read only after any map swap above, so it refers to the room actually being
				// entered.
				var room = Data.MapData.CurrentMapTile.RoomSetting;
				var gamblingMachine = room.GamblingMachineType;

				if (room.IsBossFight())
				{
					if (room.IsGrannyFight)
					{
						Runtime.Instance.MusicPlayer.PlayStandaloneMusic(Runtime.Configuration.AudioSettings.GrannyFightMusic, true);
					}
					else
					{
						Runtime.Instance.MusicPlayer.StartPlaylist(Runtime.Configuration.AudioSettings.BossFightPlaylist);
					}
				}
				else if (room.IsCombat())
				{
					Runtime.Instance.MusicPlayer.StartPlaylist(Runtime.Configuration.AudioSettings.FightPlaylist);
				}
				else
				{
					Runtime.Instance.MusicPlayer.StartPlaylist(Runtime.Configuration.AudioSettings.RestingPlaylist);
				}

				PachinkoCanvas.gameObject.SetActive(false);
				LuckyWheelCanvas.gameObject.SetActive(false);
				SlotMachineCanvas.gameObject.SetActive(false);
				CurrencyDisplay.gameObject.SetActive(true);

				// With an EndFloor of 10, floor 3 reads "3/10". Past the end floor the divisor
				// becomes infinity, so floor 12 reads "12/∞".
				var floorString = Data.MapData.Floor + "/" + Runtime.Configuration.EndFloor;

				if (Data.MapData.Floor > Runtime.Configuration.EndFloor)
				{
					floorString = Data.MapData.Floor + "/∞";
				}

				FloorLabel.text = LocaHelper.GetTranslation("Game/Map/FloorNumber", ("Floornumber", floorString));

				// The debt level is appended only for difficulty levels above 0.
				if (Data.DifficultyLevel > 0)
				{
					FloorLabel.text += " - " + LocaHelper.GetTranslation("MainScene/DebtLevelLabel", ("Level", Data.DifficultyLevel.ToCompactNumberString()));
				}

				var roomType = Data.MapData.CurrentMapTile.Type;

				// These flags decide which sub-coroutines start, which canvases are active and
				// which overview buttons appear.
				var hasClawMachine = false;
				var hasCombat = false;
				var hasShop = false;
				var hasGambling = false;
				var hasTumbler = false;
				var showClawMachineOverview = false;
				UpdatePerks();
				// Resets fighter, item and perk base values so nothing carries into the new room.
				PreEnteringRoom();

				switch (roomType)
				{
					case EMapTileType.Fight:
					case EMapTileType.Bossfight:
					case EMapTileType.HardFight:
					case EMapTileType.GrannyFight:
						// Fight rooms use the player's own claws and deck in the claw machine.
						ClawMachine.Init(Runtime.Configuration.ClawMachineBox, Data.Claws, Data.Items, true, true);
						hasClawMachine = true;
						showClawMachineOverview = true;
						hasCombat = true;

						break;
					case EMapTileType.Healing:
						// Healing rooms fill the machine with the room's start items. They get
						// RewardClawCount reward claws, which are the default claw unless a perk
						// with SpecialRewardRoomClaw supplies its own claw and liquid. Only the
						// first such perk is used.
						var startItems = GetClawMachineStartItems(Data.MapData.CurrentMapTile.RoomSetting, _randomGenerator);
						var rewardClaws = new List<ClawData>();
						LiquidSetting rewardLiquid = null;

						if (GetFirstSpecialPerk(ESpecialPerkEffect.SpecialRewardRoomClaw, out var perkEffect))
						{
							var specialPerkClaw = perkEffect.Effect.RewardRoomClaw;
							rewardLiquid = perkEffect.Effect.RewardRoomLiquid;

							for (var i = 0; i < Data.RewardClawCount; i++)
							{
								rewardClaws.Add(specialPerkClaw.GenerateData());
							}
						}
						else
						{
							for (var i = 0; i < Data.RewardClawCount; i++)
							{
								rewardClaws.Add(Data.DefaultClaw.GenerateData());
							}
						}

						ClawMachine.Init(Runtime.Configuration.ClawMachineBox, rewardClaws, startItems, false, false, rewardLiquid);
						hasClawMachine = true;
						showClawMachineOverview = true;
						break;

					case EMapTileType.MysteryClawMachine:
						// Mystery rooms use the room's own claw order and default liquid instead
						// of the player's claws.
						var firstStartItems = GetClawMachineStartItems(Data.MapData.CurrentMapTile.RoomSetting, _randomGenerator);
						var defaultWaterLevel = Data.MapData.CurrentMapTile.RoomSetting.DefaultLiquid;
						var firstClaws = new List<ClawData>();
						foreach (var claw in room.ClawOrder)
						{
							firstClaws.Add(claw.GenerateData());
						}

						ClawMachine.Init(Runtime.Configuration.ClawMachineBox, firstClaws, firstStartItems, false, false, defaultWaterLevel);
						hasClawMachine = true;
						showClawMachineOverview = true;
						break;
					case EMapTileType.Shredder:
						hasShop = true;
						RecycleUI.Init();
						break;
					case EMapTileType.UpgradeSmith:
						hasShop = true;
						UpgradeUI.Init();
						break;
					case EMapTileType.Alchemist:
						hasShop = true;
						AlchemistUI.Init();
						break;
					case EMapTileType.FortuneTeller:
						hasShop = true;
						FortuneTellerUI.Init();
						break;
					case EMapTileType.GrannyLair:
						hasShop = true;
						SecretBossDoorUI.Init();
						break;
					case EMapTileType.PerkReward:
						hasTumbler = true;
						// Offers 10 perk candidates. Passing no generator makes them seeded from
						// CurrentRoomSeed. MaxPerkChoiceCount from UpdatePerks limits how many can
						// be taken.
						TumblerMachine.Init(Runtime.Configuration.TumblerBox, GetRandomPerkRewards(10, rnd: null, perkType: EPickupItemType.Perk), Data.MaxPerkChoiceCount);
						break;
					case EMapTileType.Gambling:
						hasGambling = true;
						switch (gamblingMachine)
						{
							case EGamblingMachineType.Pachinko:
								PachinkoMachine.Init(Runtime.Configuration.PachinkoBox);
								PachinkoCanvas.gameObject.SetActive(true);
								showClawMachineOverview = true;
								break;
							case EGamblingMachineType.LuckyWheel:
								LuckyWheel.Init(Runtime.Configuration.LuckyWheelBox);
								LuckyWheelCanvas.gameObject.SetActive(true);
								showClawMachineOverview = true;
								break;
							// Unlike the other two gambling machines, the slot machine does not
							// enable the claw machine overview button.
							case EGamblingMachineType.SlotMachine:
								SlotMachine.Init(Runtime.Configuration.SlotMachineBox);
								SlotMachineCanvas.gameObject.SetActive(true);
								break;
						}

						break;
				}

				// The dungeon is initialised and its canvas shown for every room type, not only
				// combat rooms.
				Dungeon.Init(Data.Fighter, Data.MapData.CurrentMapTile.RoomSetting, _randomGenerator, floorChange);
				ClawMachineCanvas.gameObject.SetActive(hasClawMachine);
				ClawMachine.gameObject.SetActive(hasClawMachine);
				DungeonCanvas.gameObject.SetActive(true);

				TumblerMachine.gameObject.SetActive(hasTumbler);
				TumblerCanvas.gameObject.SetActive(hasTumbler);

				ClawMachineOverviewButton.gameObject.SetActive(showClawMachineOverview);
				DungeonOverviewButton.gameObject.SetActive(hasCombat);

				// The entry screen plays first. Pre-fight values are reset, then the run is saved
				// before the room is entered.
				yield return RoomEnterScreen.ShowAndHide();

				Data.Fighter.ResetPreFight();

				SaveGame();

				yield return Dungeon.EnterRoom(_randomGenerator);

				// Sub-coroutines that are not started are marked finished up front, so the wait
				// below does not block on them.
				_clawMachineLoopFinished = !hasClawMachine;
				_dungeonLoopFinished = !hasCombat;
				_shopLoopFinished = !hasShop;
				_gamblingLoopFinished = !hasGambling;
				_tumblerLoopFinished = !hasTumbler;

				if (hasClawMachine)
				{
					StartCoroutine(ClawMachineLoop());
				}

				// Rooms with a claw machine but no enemies also run DungeonLoop, which drives
				// their non-combat turn cycle.
				if (hasCombat || hasClawMachine)
				{
					StartCoroutine(DungeonLoop());
				}

				if (hasShop)
				{
					StartCoroutine(ShopLoop());
				}

				if (hasGambling)
				{
					StartCoroutine(GamblingLoop(gamblingMachine));
				}

				if (hasTumbler)
				{
					StartCoroutine(TumblerLoop());
				}

				// Polls once per frame until every sub-coroutine reports done.
				while (true)
				{
					if (_clawMachineLoopFinished && _dungeonLoopFinished && _shopLoopFinished && _gamblingLoopFinished && _tumblerLoopFinished)
					{
						break;
					}

					// In mystery rooms the claw loop is considered finished as soon as the dungeon
					// loop is.
					if (room.RoomType == EMapTileType.MysteryClawMachine && _dungeonLoopFinished)
					{
						_clawMachineLoopFinished = true;
					}

					yield return true;
				}

				// Duplicate Items at the end of a Fight
				if (hasCombat)
				{
					// Duplicates the last item used in the fight. LastUsedItem is then cleared so
					// the same item is not copied again after a later fight.
					if (HasSpecialPerk(ESpecialPerkEffect.DuplicateLastItem))
					{
						var itemData = Data.LastUsedItem;

						if (itemData != null)
						{
							AddNewItem(itemData.CreateDuplicate());
						}

						Data.LastUsedItem = null;
					}

					// The roll is on a 0 to 100 scale, so a DuplicationChance of 25 succeeds about
					// one time in four. The copied item is picked with the shared generator.
					if (HasSpecialPerk(ESpecialPerkEffect.DuplicateRandomItem) && Random.Range(0f, 100f) <= Data.DuplicationChance)
					{
						var item = Data.Items[_randomGenerator.Next(0, Data.Items.Count)];
						AddNewItem(item.CreateDuplicate());
					}
				}

				DungeonOverview.Show(false);
				ClawMachineOverview.Show(false);

				// Short real-game pause before the death check. Because it uses scaled time, it
				// waits longer while paused.
				yield return new WaitForSeconds(0.1f);

				// On death, health is pinned to 0, values are reset, the save is deleted, and the
				// game over screen appears after 3 seconds. Breaking here ends GameLoop.
				if (Data.Fighter.Health < 1 || Data.Fighter.HasDied || IsGameOver)
				{
					Data.Fighter.Health = 0;
					PostFight();
					Runtime.DeleteCurrentSave();

					yield return new WaitForSeconds(3f);

					GameOverScreen.Show();
					break;
				}

				// The tile is marked completed only after the player survived the room.
				Data.MapData.CurrentMapTile.Completed = true;

				PostFight();

				yield return Dungeon.ExitRoom(_randomGenerator);

				yield return ShowRewardScreen();

				FortuneTellerUI.gameObject.SetActive(false);

				// Checked again because the reward flow, which itself tests IsGameOver, can end
				// the run.
				if (IsGameOver)
				{
					Runtime.DeleteCurrentSave();
					GameOverScreen.Show();
					break;
				}

				// When the secret door was chosen, the current tile becomes the boss room. The
				// entrance video is skipped if the fighter is the achievement's Granny setting.
				if (room.RoomType == EMapTileType.GrannyLair && SecretBossDoorUI.EnterBossRoom)
				{
					Data.MapData.CurrentMapTile.ChangeToGrannyBossRoom(_randomGenerator);

					if (Data.Fighter.Setting != Runtime.Configuration.AchievementSetting.Granny)
					{
						yield return VideoPlayer.PlayAndWait(EVideoType.SecretBossEntrance);
					}
				}

				// Closes the per-room statistics scope once the room is fully finished.
				Data.Statistics.EndScope(Statistics.EStatisticScope.Fight);
			}
		}

		/// <summary>
		/// Resets the fighter, every item's effects and base values, and every perk's base values
		/// before the room starts.
		/// </summary>
		private void PreEnteringRoom()
		{
			Data.Fighter.ResetBaseValues();

			foreach (var item in Data.Items)
			{
				item.ResetItemEffects();
				item.ResetBaseValues();
			}

			foreach (var perk in Data.Perks)
			{
				perk.ResetBaseValues();
			}
		}

		/// <summary>
		/// Applies the same resets as PreEnteringRoom once the room has ended, on both the death
		/// path and the survival path.
		/// </summary>
		private void PostFight()
		{
			Data.Fighter.ResetBaseValues();

			foreach (var item in Data.Items)
			{
				item.ResetItemEffects();
				item.ResetBaseValues();
			}

			foreach (var perk in Data.Perks)
			{
				perk.ResetBaseValues();
			}
		}

		public void SaveGame()
		{
			// Saves to the slot stored in Data, not the one in ActiveSaveSettings.
			Runtime.PlatformHandler.SaveGame(Data.SaveSlot, Data);
		}

		/// <summary>
		/// Runs claw machine turns until the room finishes. Each turn waits for the enemy turn to
		/// end, drains water left from the last turn, and raises water to the perk minimum in
		/// combat rooms. It then collects items until the turn is over, records timing statistics,
		/// and hands control to DungeonLoop by setting IsEnemyTurn.
		/// </summary>
		private IEnumerator ClawMachineLoop()
		{
			_clawMachineLoopFinished = false;
			IsEnemyTurn = false;
			var hadWater = false;
			Debug.Log("Claw Machine Loop Started");

			do
			{
				if (EarlyExitIfFightOver())
				{
					break;
				}

				while (IsEnemyTurn)
				{
					if (EarlyExitIfFightOver())
					{
						// This break only leaves the waiting loop. The check after the water steps
						// is what leaves the turn loop.
						break;
					}

					yield return true;
				}

				if (hadWater)
				{
					yield return ClawMachine.ClawMachineBox.WaterLevel.DrainWater(0.35f);
				}

				// The water level is raised only in combat rooms, only when a perk grants a
				// positive minimum, and only when the current level is below it.
				if (GetCurrentRoom().IsCombat() && Data.MinimumWaterLevel > 0 && ClawMachine.ClawMachineBox.WaterLevel.GetWaterLevel() < Data.MinimumWaterLevel)
				{
					yield return ClawMachine.ClawMachineBox.WaterLevel.ChangeWaterLevel(Dungeon.Fighter, Data.MinimumWaterLevel, _randomGenerator);
				}

				if (EarlyExitIfFightOver())
				{
					break;
				}

				var startTime = Time.realtimeSinceStartupAsDouble;

				Instance.ClawMachine.DeckDisplay.RefreshItems(Instance.Data.Items);

				// The turn is started and DungeonLoop is notified that the machine is filled
				// before any collection happens.
				yield return ClawMachine.StartTurn();
				yield return Dungeon.ClawMachineFilled();

				// ReSharper disable once LoopVariableIsNeverChangedInsideLoop
				do
				{
					if (EarlyExitIfFightOver())
					{
						break;
					}

					yield return ClawMachine.CollectItems();

					if (EarlyExitIfFightOver())
					{
						break;
					}

					ClawMachine.IncreaseRoundCount();
					// The claw despawns in its own coroutine and is not awaited, so the next
					// collection can begin while it is still running.
					StartCoroutine(ClawMachine.DespawnClaw());
				}
				while (!ClawMachine.IsTurnOver());

				// Ends the turn once IsTurnOver is true, or once an early exit broke out of the
				// collection loop.
				yield return ClawMachine.EndTurn();

				var timeForThisTurn = Time.realtimeSinceStartupAsDouble - startTime;
				Data.Statistics.SetStat(Statistics.EStatisticType.TotalTimeInSeconds, timeForThisTurn);
				Data.Statistics.EndScope(Statistics.EStatisticScope.Turn);

				// A level under 0.01 counts as no water, so a tiny residue does not trigger a
				// drain next turn.
				hadWater = ClawMachine.ClawMachineBox.WaterLevel.GetWaterLevel() >= 0.01f;
				// Hands the turn to DungeonLoop, which waits for this flag before ending the
				// player turn.
				IsEnemyTurn = true;
			}

			while (!EarlyExitIfFightOver() && !Dungeon.HasFinishedRoom());

			Debug.Log("Claw Machine Loop Ended");
			_clawMachineLoopFinished = true;
		}

		/// <summary>
		/// Runs the turn cycle for the current tile. Combat rooms alternate player and enemy turns.
		/// Healing and mystery rooms repeat player turns only. Every path finishes by clearing
		/// IsEnemyTurn and setting the dungeon completion flag.
		/// </summary>
		private IEnumerator DungeonLoop()
		{
			var room = Data.MapData.CurrentMapTile;

			Debug.Log("Dungeon Loop Started");

			if (room.RoomSetting.IsCombat())
			{
				_dungeonLoopFinished = false;
				do
				{
					AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.PlayerTurnSound);
					yield return StageChange.ShowAndHide(LocaHelper.GetTranslation("MainScene/StageChange/PlayerTurn"));
					// Clearing the flag releases ClawMachineLoop to start the player's claw turn.
					IsEnemyTurn = false;

					// Player Turn
					yield return Dungeon.PlayerTurnStart();

					if (EarlyExitIfFightOver())
					{
						break;
					}

					// Waits until the claw loop has handed over and the collected item display has
					// no items left, so the enemy turn cannot start before collected items are
					// used.
					while (!IsEnemyTurn || ClawMachine.CollectedItemDisplay.HasItemsLeft())
					{
						if (EarlyExitIfFightOver())
						{
							break;
						}

						yield return true;
					}

					if (EarlyExitIfFightOver())
					{
						break;
					}

					yield return Dungeon.PlayerTurnEnd();

					if (EarlyExitIfFightOver())
					{
						break;
					}

					// The combat delay runs on scaled time, so game speed and pausing both affect
					// it.
					yield return new WaitForSeconds(Runtime.Configuration.GetCombatDelay);

					if (EarlyExitIfFightOver())
					{
						break;
					}

					// Enemy Turn
					AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.EnemyTurnSound);
					yield return StageChange.ShowAndHide(LocaHelper.GetTranslation("MainScene/StageChange/EnemyTurn"));
					yield return Dungeon.EnemyAttack();
				}
				while (!Dungeon.HasFinishedRoom());

				Debug.Log("Dungeon Loop Ended");
				IsEnemyTurn = false;
				_dungeonLoopFinished = true;
			}

			// Rooms without enemies repeat player turns until the dungeon reports the room
			// finished. A combat room skips this block and reaches the else branch, which sets the
			// same end values again.
			if (room.Type is EMapTileType.Healing or EMapTileType.MysteryClawMachine)
			{
				_dungeonLoopFinished = false;
				do
				{
					// Player Turn
					yield return Dungeon.PlayerTurnStart();
					while (!IsEnemyTurn)
					{
						if (EarlyExitIfFightOver())
						{
							break;
						}

						yield return true;
					}

					yield return Dungeon.PlayerTurnEnd();
				}
				while (!EarlyExitIfFightOver() && !Dungeon.HasFinishedRoom());

				Debug.Log("Dungeon Loop Ended");
				IsEnemyTurn = false;
				_dungeonLoopFinished = true;
			}
			else
			{
				Debug.Log("Dungeon Loop Ended");
				IsEnemyTurn = false;
				_dungeonLoopFinished = true;
			}
		}

		/// <summary>
		/// Waits for whichever shop UI matches the tile type. Other tile types finish immediately.
		/// </summary>
		private IEnumerator ShopLoop()
		{
			_shopLoopFinished = false;

			var currentTile = Data.MapData.CurrentMapTile;

			if (currentTile.Type == EMapTileType.Shredder)
			{
				yield return RecycleUI.ShowAndWait();
			}
			else if (currentTile.Type == EMapTileType.UpgradeSmith)
			{
				yield return UpgradeUI.ShowAndWait();
			}
			else if (currentTile.Type == EMapTileType.Alchemist)
			{
				yield return AlchemistUI.ShowAndWait();
			}
			else if (currentTile.Type == EMapTileType.GrannyLair)
			{
				yield return SecretBossDoorUI.ShowAndWait();
			}
			else if (currentTile.Type == EMapTileType.FortuneTeller)
			{
				yield return FortuneTellerUI.ShowAndWait();
			}

			_shopLoopFinished = true;
		}

		/// <summary>
		/// Runs the chosen machine's own loop to completion. An unlisted machine type finishes
		/// immediately.
		/// </summary>
		private IEnumerator GamblingLoop(EGamblingMachineType machine)
		{
			_gamblingLoopFinished = false;

			switch (machine)
			{
				case EGamblingMachineType.Pachinko:
					yield return PachinkoMachine.PachinkoLoop();
					break;
				case EGamblingMachineType.LuckyWheel:
					yield return LuckyWheel.LuckyWheelLoop();
					break;
				case EGamblingMachineType.SlotMachine:
					yield return SlotMachine.SlotMachineLoop();
					break;
			}

			_gamblingLoopFinished = true;
		}

		private IEnumerator TumblerLoop()
		{
			_tumblerLoopFinished = false;

			yield return TumblerMachine.TumblerLoop();

			_tumblerLoopFinished = true;
		}

		/// <summary>
		/// Not a pure check. When the room is finished, it also marks the dungeon loop done, clears
		/// the enemy turn and cancels the claw turn. Both loops call it repeatedly, so these side
		/// effects can happen many times in one room.
		/// </summary>
		private bool EarlyExitIfFightOver()
		{
			if (Dungeon.HasFinishedRoom())
			{
				_dungeonLoopFinished = true;
				IsEnemyTurn = false;
				ClawMachine.CancelTurn();
				Debug.Log("Dungeon Loop Early Exit");
				return true;
			}

			return false;
		}

		/// <summary>
		/// Picks the reward flow by tile type. Fights offer an item choice. Bosses heal the player,
		/// may show the run end screen, and offer an item or perk choice. Gambling, reward rooms
		/// and the fortune teller offer whatever the room produced. Tile types not listed end
		/// without a reward.
		/// </summary>
		private IEnumerator ShowRewardScreen()
		{
			var roomType = Data.MapData.CurrentMapTile.Type;
			var room = Data.MapData.CurrentMapTile;

			var seed = _randomGenerator.Next();

			if (roomType == EMapTileType.Fight || roomType == EMapTileType.HardFight)
			{
				// Show Normal Rewards
				Runtime.Instance.MusicPlayer.StopCurrentMusic();
				AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.VictorySound);
				yield return new WaitForSeconds(2.5f);
				// Normal and hard fights offer one random item at the regular reroll cost.
				yield return ShowRewardSelectionPopup(ERewardType.RandomItem, Runtime.Configuration.RerollCost, 1);
				yield break;
			}

			if (roomType == EMapTileType.GrannyFight)
			{
				Runtime.Instance.MusicPlayer.StopCurrentMusic();
				AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.VictorySound);

				// Heals by a fraction of maximum health set by difficulty, capped at the maximum,
				// unless a perk with NoHealAfterBoss is held. For example, max 100, health 40 and
				// BossHealing 0.3 give min(100, 70) = 70.
				if (!HasSpecialPerk(ESpecialPerkEffect.NoHealAfterBoss))
				{
					Data.Fighter.Health = Math.Min(Data.Fighter.MaxHealth, Data.Fighter.Health + Data.Fighter.MaxHealth * Data.Difficulty.BossHealing);
				}

				yield return new WaitForSeconds(2.5f);

				if (!IsGameOver)
				{
					yield return ShowRewardSelectionPopup(ERewardType.RandomPerk, Runtime.Configuration.PerkRerollCost, 1);
				}

				yield break;
			}

			if (roomType == EMapTileType.Bossfight)
			{
				Runtime.Instance.MusicPlayer.StopCurrentMusic();
				AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.VictorySound);

				if (!HasSpecialPerk(ESpecialPerkEffect.NoHealAfterBoss))
				{
					Data.Fighter.Health = Math.Min(Data.Fighter.MaxHealth, Data.Fighter.Health + Data.Fighter.MaxHealth * Data.Difficulty.BossHealing);
				}

				yield return new WaitForSeconds(2.5f);

				// On the final floor the run end screen shows before any reward.
				if (Data.MapData.Floor == Runtime.Configuration.EndFloor)
				{
					yield return RunEndScreen.ShowAndWait(Data.Fighter);
				}

				if (!IsGameOver)
				{
					// The first of two bosses on a non-final floor gives an item choice. Every
					// other boss gives a perk choice.
					if (room.IsFirstOfTwoBosses && Data.MapData.Floor != Runtime.Configuration.EndFloor)
					{
						yield return ShowRewardSelectionPopup(ERewardType.RandomItem, Runtime.Configuration.RerollCost, 1);
					}
					else
					{
						yield return ShowRewardSelectionPopup(ERewardType.RandomPerk, Runtime.Configuration.PerkRerollCost, 1);
					}
				}

				yield break;
			}

			if (roomType == EMapTileType.Gambling)
			{
				var machine = room.RoomSetting.GamblingMachineType;
				switch (machine)
				{
					case EGamblingMachineType.Pachinko:
						// A pachinko round that collected nothing gives no reward screen.
						if (PachinkoMachine.CollectedItem == null)
						{
							yield break;
						}

						Runtime.Instance.MusicPlayer.StopCurrentMusic();
						AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.VictorySound);
						yield return new WaitForSeconds(0.5f);
						yield return ShowRewardSelectionPopup(ERewardType.SpecificItem, 0, 1, new List<PickupItemData> { PachinkoMachine.CollectedItem });

						yield break;
					case EGamblingMachineType.LuckyWheel:
						var luckyWheelItems = LuckyWheel.GetRewardItems();
						if (luckyWheelItems.Count <= 0)
						{
							yield break;
						}

						Runtime.Instance.MusicPlayer.StopCurrentMusic();
						AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.VictorySound);
						yield return new WaitForSeconds(0.5f);
						// pickCount equals the number of items, so every lucky wheel and slot
						// machine item can be taken.
						yield return ShowRewardSelectionPopup(ERewardType.SpecificItem, 0, luckyWheelItems.Count, luckyWheelItems);

						yield break;
					case EGamblingMachineType.SlotMachine:
						var items = SlotMachine.GetRewardItems();
						if (items.Count <= 0)
						{
							yield break;
						}

						Runtime.Instance.MusicPlayer.StopCurrentMusic();
						AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.VictorySound);
						yield return new WaitForSeconds(0.5f);
						yield return ShowRewardSelectionPopup(ERewardType.SpecificItem, 0, items.Count, items);

						yield break;
				}

				yield break;
			}

			if (roomType is EMapTileType.MysteryClawMachine or EMapTileType.Healing)
			{
				if (Dungeon.RewardItems is { Count: > 0 })
				{
					// At most the first three dungeon reward items are offered.
					var rewardItems = Dungeon.RewardItems.Take(3).ToList();
					Runtime.Instance.MusicPlayer.StopCurrentMusic();
					AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.VictorySound);
					yield return new WaitForSeconds(0.5f);
					yield return ShowRewardSelectionPopup(ERewardType.SpecificItem, 0, rewardItems.Count, rewardItems);
				}

				yield break;
			}

			if (roomType == EMapTileType.PerkReward)
			{
				var tumblerItems = TumblerMachine.GetRewardItems();
				Runtime.Instance.MusicPlayer.StopCurrentMusic();
				AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.VictorySound);
				yield return new WaitForSeconds(0.5f);

				if (tumblerItems is { Count: > 0 })
				{
					// Victory sound and delay play even when the tumbler produced nothing. The
					// popup only opens when items exist.
					yield return ShowRewardSelectionPopup(ERewardType.SpecificItem, 0, 1, tumblerItems);
				}

				yield break;
			}

			if (roomType == EMapTileType.FortuneTeller)
			{
				if (FortuneTellerUI.BoughtItem is { } reward)
				{
					Runtime.Instance.MusicPlayer.StopCurrentMusic();
					AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.VictorySound);
					yield return new WaitForSeconds(0.5f);
					yield return ShowRewardSelectionPopup(ERewardType.SpecificItem, 0, 1, new List<PickupItemData> { reward });
				}

				yield break;
			}
		}

		/// <summary>
		/// Opens a deck and stats popup unless a popup or the game over screen is already open, and
		/// waits for it to close.
		/// </summary>
		public IEnumerator ShowDeckAndStats()
		{
			if (!PopupWindow.IsShown() && !GameOverScreen.IsShown())
			{
				PopupWindow.Init(false);

				var deckTab = Instantiate(DeckTabPrefab, PopupWindow.ContentParent);
				deckTab.Init(Data.Items, Data.Perks);

				var statsTab = Instantiate(StatsTabPrefab, PopupWindow.ContentParent);
				statsTab.Init();

				PopupWindow.AddTab(deckTab);
				PopupWindow.AddTab(statsTab, false);

				yield return PopupWindow.ShowAndWait(true);
			}
		}

		/// <summary>
		/// Builds a popup with reward, deck and stats tabs and waits for it to close. When the
		/// reward tab reports a selection, it applies each chosen item by type. Items and perks are
		/// added and counted toward tag and material preferences. Fortune cards are stored as perks
		/// without being counted. Any other type is ignored.
		/// </summary>
		private IEnumerator ShowRewardSelectionPopup(ERewardType rewardType, double rerollCost, int pickCount, List<PickupItemData> specificItems = null)
		{
			PopupWindow.Init(false);
			var rewardTab = Instantiate(RewardSelectionTabPrefab, PopupWindow.ContentParent);
			rewardTab.Init(rewardType, pickCount, rerollCost, _randomGenerator, specificItems);

			var deckTab = Instantiate(DeckTabPrefab, PopupWindow.ContentParent);
			deckTab.Init(Data.Items, Data.Perks);

			var statsTab = Instantiate(StatsTabPrefab, PopupWindow.ContentParent);
			statsTab.Init();

			PopupWindow.AddTab(rewardTab);
			PopupWindow.AddTab(deckTab, false);
			PopupWindow.AddTab(statsTab, false);

			yield return PopupWindow.ShowAndWait(false);

			if (rewardTab.ItemsSelected)
			{
				foreach (var reward in rewardTab.ChosenItems)
				{
					if (reward.Setting.Type == EPickupItemType.Item)
					{
						AddNewItem(reward);
						RegisterChosenItem(reward.Setting);
					}

					if (reward.Setting.Type == EPickupItemType.Perk)
					{
						AddNewPerk(reward);
						RegisterChosenItem(reward.Setting);
					}

					if (reward.Setting.Type == EPickupItemType.FortuneCard)
					{
						AddNewPerk(reward);
					}
				}
			}
		}

		/// <summary>
		/// Adds 1 per tag to Data.ItemTags and, for items only, 1 to the material's preference
		/// count. The Changed flags are then raised.
		/// </summary>
		public void RegisterChosenItem(PickupItemSetting item)
		{
			foreach (var itemTag in item.Tags)
			{
				var gain = 1;

				if (!Data.ItemTags.TryAdd(itemTag, gain))
				{
					Data.ItemTags[itemTag] += gain;
				}
			}

			Data.TagsChanged = true;

			if (item.Type == EPickupItemType.Item)
			{
				var gain = 1;

				if (!Data.MaterialPreference.TryAdd(item.Material, gain))
				{
					Data.MaterialPreference[item.Material] += gain;
				}

				Data.PreferredMaterialChanged = true;
			}
		}

		/// <summary>
		/// Builds count distinct item rewards. The generator defaults to one seeded from
		/// CurrentRoomSeed. Each slot rolls a 30 percent chance of a completely random drop and
		/// weights droppable items at or above the minimum rarity. Items already picked in this
		/// call or present in previousItems get weight 0, so a reroll shows different items.
		/// </summary>
		public List<PickupItemData> GetRandomItemRewards(int count, List<PickupItemData> previousItems = null, System.Random rnd = null, bool upgraded = false,
			EItemRarity minimumRarity = EItemRarity.Normal)
		{
			rnd ??= new System.Random(Data.CurrentRoomSeed);

			var rewards = new List<PickupItemData>();
			for (var i = 0; i < count; i++)
			{
				var completelyRandom = rnd.Next(0, 100) < 30;

				var item = Platforms.Runtime.Configuration.Items.Where(i => i.CanDrop() && i.Type == EPickupItemType.Item && !(i.Rarity < minimumRarity)).ToList()
					.RandomItemProbability(newItem =>
					{
						if (rewards.Any(r => r.Setting == newItem))
						{
							return 0;
						}

						if (previousItems != null && previousItems.Any(p => p.Setting == newItem))
						{
							// Don't show last room's items
							return 0;
						}

						return newItem.CalculateDropProbability(true, completelyRandom);
					}, rnd);

				rewards.Add(item.GenerateData(upgraded));
			}

			return rewards;
		}

		public PickupItemSetting GetRandomItemReward(EItemRarity minimumRarity, System.Random random, List<PickupItemData> previousItems = null)
		{
			// Draws a single item. previousItems are filtered out instead of weighted to zero, and
			// the completely-random roll happens once per call.
			var rnd = random ?? new System.Random(Data.CurrentRoomSeed);
			var completelyRandom = rnd.Next(0, 100) < 30;

			var item = Platforms.Runtime.Configuration.Items.Where(i =>
			{
				if (i.CanDrop() && (previousItems == null || previousItems.All(x => x.Setting != i)))
				{
					return i.Type == EPickupItemType.Item && i.Rarity >= minimumRarity;
				}

				return false;
			}).ToList().RandomItemProbability(newItem => newItem.CalculateDropProbability(true, completelyRandom), rnd);

			return item;
		}

		/// <summary>
		/// Same draw as the overload above, with both rarity bounds inclusive.
		/// </summary>
		public PickupItemSetting GetRandomItemReward(EItemRarity minimumRarity, EItemRarity maximumRarity, System.Random random, List<PickupItemData> previousItems = null)
		{
			var rnd = random ?? new System.Random(Data.CurrentRoomSeed);
			var completelyRandom = rnd.Next(0, 100) < 30;

			var item = Platforms.Runtime.Configuration.Items.Where(i =>
				{
					if (i.CanDrop() && (previousItems == null || previousItems.All(x => x.Setting != i)))
					{
						return i.Type == EPickupItemType.Item && i.Rarity >= minimumRarity && i.Rarity <= maximumRarity;
					}

					return false;
				}).ToList()
				.RandomItemProbability(newItem => newItem.CalculateDropProbability(true, completelyRandom), rnd);

			return item;
		}

		/// <summary>
		/// Draws up to count distinct perks of perkType. A perk is a candidate if it is not owned,
		/// or if it is owned, stackable and below any stack limit. With a StackLimit of 3, a perk
		/// held twice stays eligible; one held three times does not. An empty candidate pool
		/// returns an empty list. The completely-random roll is made once for the whole batch.
		/// </summary>
		public List<PickupItemData> GetRandomPerkRewards(int count, List<PickupItemData> previousItems = null, System.Random rnd = null, EPickupItemType perkType = EPickupItemType.Perk)
		{
			rnd ??= new System.Random(Data.CurrentRoomSeed);

			var rewards = new List<PickupItemData>();

			var completelyRandom = rnd.Next(0, 100) < 30;
			var possiblePerks = Runtime.Configuration.Items.Where(i => i.CanDrop() && i.Type == perkType && Data.Perks.All(p => p.Setting != i || p.Setting.IsStackable && (!p.Setting.HasStackLimit || p.PerkCount < p.Setting.StackLimit))).ToList();
			if (possiblePerks.Count > 0)
			{
				for (var i = 0; i < count; i++)
				{
					var perk = possiblePerks.RandomItemProbability(newItem =>
					{
						if (rewards.Any(r => r.Setting == newItem))
						{
							return 0;
						}

						if (previousItems != null && previousItems.Any(p => p.Setting == newItem))
						{
							// Dont show the previous items again
							return 0;
						}

						// Fortune cards pass false as the first drop-probability argument. Regular
						// perks pass true.
						var isFortuneCard = perkType == EPickupItemType.FortuneCard;

						return newItem.CalculateDropProbability(!isFortuneCard, completelyRandom);
					}, rnd);

					rewards.Add(perk.GenerateData());
				}
			}

			return rewards;
		}

		/// <summary>
		/// Builds the items placed in a claw machine room. Rooms that are not claw machine rooms
		/// get an empty list. Mystery rooms can add every key item not yet recorded as used in
		/// persistent progress. Healing rooms can add secret door items the player does not already
		/// hold, until the secret room has been entered. Then each configured entry is added when
		/// it passes its ShouldAddItem roll.
		/// </summary>
		public List<PickupItemData> GetClawMachineStartItems(RoomSetting room, System.Random rnd)
		{
			var startItems = new List<PickupItemData>();

			if (room.IsClawMachineRoom)
			{
				if (room.RoomType == EMapTileType.MysteryClawMachine)
				{
					if (room.SpawnHareLeQuinnKeys)
					{
						var possibleHareLeQuinnItems = Runtime.Configuration.Items.Where(i => i.IsHareLeQuinnKey && !Runtime.Progress.ProgressData.UsedHareLeQuinnKeys.Contains(i.PersistentId));

						foreach (var start in possibleHareLeQuinnItems)
						{
							var data = start.GenerateData();
							startItems.Add(data);
						}
					}
				}

				if (room.RoomType == EMapTileType.Healing)
				{
					if (room.SpawnSecretDoorItems && !Data.HasEnteredSecretRoom)
					{
						var possibleSecretDoorItems = Runtime.Configuration.Items.Where(i => i.Type == EPickupItemType.SecretDoorItem && Data.Perks.All(p => p.Setting != i));

						foreach (var start in possibleSecretDoorItems)
						{
							var data = start.GenerateData();
							startItems.Add(data);
						}
					}
				}

				foreach (var start in room.ClawMachineItems)
				{
					if (start.ShouldAddItem(rnd))
					{
						var amount = start.Amount;
						if (room.RoomType == EMapTileType.Healing && start.Item == Runtime.Configuration.HealingPotion)
						{
							// Healing potions in healing rooms are cut by a difficulty percentage,
							// with the removal truncated. Amount 5 at 40 percent removes 2,
							// leaving 3. Amount 3 at 50 percent removes 1, leaving 2.
							var removalAmount = Mathf.Max(0, (int)(start.Amount / 100f * Data.Difficulty.GrannyHealRemoval));
							amount = start.Amount - removalAmount;
						}

						for (var i = 0; i < amount; i++)
						{
							var data = start.GetItem(rnd);
							startItems.Add(data);
						}
					}
				}

				if (room.RoomType == EMapTileType.Healing && HasSpecialPerk(ESpecialPerkEffect.SpawnTreasureChests))
				{
					GetSpecialPerkCount(ESpecialPerkEffect.SpawnTreasureChests);
					// With the treasure chest perk, one of each of the three configured chest and
					// mystery items is added.
					startItems.Add(Runtime.Configuration.MysteryChest.GenerateData());
					startItems.Add(Runtime.Configuration.RareMysteryChest.GenerateData());
					startItems.Add(Runtime.Configuration.MysteryPerk.GenerateData());
				}
			}

			return startItems;
		}

		/// <summary>
		/// Perks add their PerkCount once when any of their effects matches. Each pet with a
		/// matching effect adds 1. For example, a matching perk held twice plus one matching pet
		/// gives 3. Pets are skipped when the dungeon or its pet list is null.
		/// </summary>
		public static int GetSpecialPerkCount(ESpecialPerkEffect effect)
		{
			var count = 0;

			count += Instance.Data.Perks
				.Where(p => p.Setting.SpecialPerkEffects.Any(s => s.SpecialEffect == effect))
				.Sum(p => p.PerkCount);

			if (Instance.Dungeon != null && Instance.Dungeon.Pets != null)
			{
				count += Instance.Dungeon.Pets
					.Count(p => p.PetData.Setting.PetPerkEffects.Any(s => s.SpecialEffect == effect));
			}

			return count;
		}

		/// <summary>
		/// True when any held perk, or any current dungeon pet, has the effect.
		/// </summary>
		public static bool HasSpecialPerk(ESpecialPerkEffect effect)
		{
			if (Instance.Data.Perks.Any(p => p.Setting.SpecialPerkEffects.Any(s => s.SpecialEffect == effect)))
			{
				return true;
			}

			if (Instance.Dungeon != null && Instance.Dungeon.Pets != null && Instance.Dungeon.Pets.Any(p => p.PetData.Setting.PetPerkEffects.Any(s => s.SpecialEffect == effect)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns one entry per effect per perk copy, so a perk held three times contributes three
		/// times in UpdatePerks. Pets contribute once each. None returns every effect. Each entry
		/// carries the BaseValues of the perk or pet it came from, which GetValue uses.
		/// </summary>
		public static List<SpecialPerkEffectData> GetAllSpecialPerks(ESpecialPerkEffect specialEffect = ESpecialPerkEffect.None)
		{
			var specialPerks = new List<SpecialPerkEffectData>();

			foreach (var perk in Instance.Data.Perks)
			{
				for (var i = 0; i < perk.PerkCount; i++)
				{
					foreach (var specialPerk in perk.Setting.SpecialPerkEffects)
					{
						if (specialEffect == ESpecialPerkEffect.None || specialPerk.SpecialEffect == specialEffect)
						{
							specialPerks.Add(new SpecialPerkEffectData
							{
								Effect = specialPerk,
								BaseValues = perk.BaseValues,
							});
						}
					}
				}
			}

			if (Instance.Dungeon != null && Instance.Dungeon.Pets != null)
			{
				foreach (var pet in Instance.Dungeon.Pets)
				{
					foreach (var specialPerk in pet.PetData.Setting.PetPerkEffects)
					{
						if (specialEffect == ESpecialPerkEffect.None || specialPerk.SpecialEffect == specialEffect)
						{
							specialPerks.Add(new SpecialPerkEffectData
							{
								Effect = specialPerk,
								BaseValues = pet.PetData.BaseValues,
							});
						}
					}
				}
			}

			return specialPerks;
		}

		/// <summary>
		/// Searches held perks only, not pets, and returns the first match in Data.Perks order.
		/// When nothing matches, the out value is null and the result is false.
		/// </summary>
		public static bool GetFirstSpecialPerk(ESpecialPerkEffect specialEffect, out SpecialPerkEffectData perkEffect)
		{
			perkEffect = null;

			foreach (var perk in Instance.Data.Perks)
			{
				foreach (var specialPerk in perk.Setting.SpecialPerkEffects)
				{
					if (specialPerk.SpecialEffect == specialEffect)
					{
						perkEffect = new SpecialPerkEffectData
						{
							Effect = specialPerk,
							BaseValues = perk.BaseValues,
						};
						break;
					}
				}

				if (perkEffect != null)
				{
					break;
				}
			}

			return perkEffect != null;
		}

		public float CalculateEnemyHealthScaleMultiplier(EnemySetting enemy)
		{
			// The multiplier starts at 0.9 plus difficulty and perk increases, and bosses add
			// more. Only floors above the enemy's base level add scaling. Base level 1 on floor 3
			// with a ScalingMultiplier of 0.05 gives (1 + 0.1)^2 = 1.21, times 0.9 = 1.089.
			var healthScaleMultiplier = 0.9f + Data.Difficulty.EnemyHealthIncrease + Data.EnemyHealthIncrease;
			if (enemy.IsBoss)
			{
				healthScaleMultiplier += Data.Difficulty.BossHealthIncrease;
			}

			if (Data.MapData.Floor > enemy.BaseLevel)
			{
				return GetScaleMultiplier(Data.MapData.Floor - enemy.BaseLevel) * healthScaleMultiplier;
			}

			return 1f * healthScaleMultiplier;
		}

		public float CalculateEnemyAttackScaleMultiplier(EnemySetting enemy)
		{
			// Same scheme as health scaling with a base of 0.8, and without a boss bonus.
			var attackScaleMultiply = 0.8f + Data.Difficulty.EnemyDamageIncrease;
			attackScaleMultiply += Data.EnemyDamageIncrease;

			if (Data.MapData.Floor > enemy.BaseLevel)
			{
				return GetScaleMultiplier(Data.MapData.Floor - enemy.BaseLevel) * attackScaleMultiply;
			}

			return 1f * attackScaleMultiply;
		}

		private float CalculateCostMultiplier(float increase)
		{
			// Combines the perk price reduction (a percentage) and the difficulty increase,
			// clamped at 0, then scales by the absolute floor. A 20 percent reduction with an
			// increase of 0.1 gives 0.9. On floor 2 with a ScalingMultiplier of 0.05 that is 0.9 ×
			// 1.21 = 1.089.
			var specialPerkPriceReduction = Math.Max(0, 1 - Instance.Data.PriceReduction / 100 + increase);
			return (float)(GetScaleMultiplier(Data.MapData.Floor) * specialPerkPriceReduction);
		}

		public double CalculatePachinkoCost()
		{
			// Gambling prices are floored but never drop below 1.
			return Mathf.Max(1, Mathf.Floor(Runtime.Configuration.PachinkoCost * CalculateCostMultiplier(Data.Difficulty.GambleCostIncrease)));
		}

		public double CalculateLuckyWheelCost()
		{
			return Mathf.Max(1, Mathf.Floor(Runtime.Configuration.LuckyWheelCost * CalculateCostMultiplier(Data.Difficulty.GambleCostIncrease)));
		}

		public double CalculateSlotMachineCost()
		{
			return Mathf.Max(1, Mathf.Floor(Runtime.Configuration.SlotMachineCost * CalculateCostMultiplier(Data.Difficulty.GambleCostIncrease)));
		}

		public double CalculateRerollCost(double baseRerollCost)
		{
			// Reroll prices are rounded, not floored, with a minimum of 1.
			return Math.Max(1, Math.Round(baseRerollCost * CalculateCostMultiplier(Data.Difficulty.RerollCostIncrease)));
		}

		public double CalculateTransmuteCost()
		{
			// Transmute, upgrade and recycle prices are floored with no minimum, so heavy
			// reductions can bring them to 0.
			return Math.Floor(Runtime.Configuration.TransmutationCost * Instance.CalculateCostMultiplier(Data.Difficulty.TransmuteCostIncrease));
		}

		public double CalculateUpgradeCost()
		{
			return Math.Floor(CalculateCostMultiplier(Data.Difficulty.UpgradeCostIncrease) * Runtime.Configuration.UpgradeCost);
		}

		public double CalculateRecycleCost()
		{
			return Math.Floor(CalculateCostMultiplier(Data.Difficulty.RecycleCostIncrease) * Runtime.Configuration.RecycleCost);
		}

		/// <summary>
		/// Computes (1 + s × floor)^floor, where s is the configured ScalingMultiplier, so both the
		/// base and the exponent grow with the floor. Floor 0 gives 1. With s = 0.05, floor 4 gives
		/// 1.2^4 ≈ 2.07.
		/// </summary>
		public static float GetScaleMultiplier(int floor)
		{
			var multiplier = Runtime.Configuration.ScalingMultiplier * floor;

			multiplier = Mathf.Pow(1 + multiplier, floor);
			return multiplier;
		}

		/// <summary>
		/// Adds the amount, plays the coin sound, records the highest balance and the total gained,
		/// then waits for the display animation to finish.
		/// </summary>
		public IEnumerator AddCurrencyWaitForAnimation(CurrencySetting currency, double amount)
		{
			Data.Currencies[currency] += amount;
			Data.Currencies[currency] = Data.Currencies[currency];

			AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.GetCoinSound, transform.position);
			Data.Statistics.SetStat(Statistics.EStatisticType.HighestCoinAmount, Data.Currencies[currency]);
			Data.Statistics.SetStat(Statistics.EStatisticType.TotalCoinsGained, amount);

			yield return CurrencyDisplay.UpdateValue(currency, Data.Currencies[currency]);
		}

		/// <summary>
		/// Subtracts without a lower bound and records no statistics. Affordability is checked
		/// separately through HasCurrency.
		/// </summary>
		public IEnumerator RemoveCurrencyWaitForAnimation(CurrencySetting currency, double amount)
		{
			AudioSystem.PlaySoundEffect(Runtime.Configuration.AudioSettings.LoseCoinSound, transform.position);

			Data.Currencies[currency] -= amount;
			Data.Currencies[currency] = Data.Currencies[currency];

			yield return CurrencyDisplay.UpdateValue(currency, Data.Currencies[currency]);
		}

		/// <summary>
		/// A zero amount returns early. Otherwise the display update runs as a coroutine that is
		/// not awaited, and no statistics are recorded, unlike the waiting variant.
		/// </summary>
		public void AddCurrency(CurrencySetting currency, double amount)
		{
			if (amount == 0)
			{
				return;
			}

			Data.Currencies[currency] += amount;
			Data.Currencies[currency] = Data.Currencies[currency];

			StartCoroutine(CurrencyDisplay.UpdateValue(currency, Data.Currencies[currency]));
		}

		/// <summary>
		/// A zero amount counts as affordable without reading the balance.
		/// </summary>
		public bool HasCurrency(CurrencySetting currency, double amount)
		{
			if (amount == 0)
			{
				return true;
			}

			return Data.Currencies[currency] >= amount;
		}

		public double GetCurrency(CurrencySetting currency)
		{
			return Data.Currencies[currency];
		}

		public void RemoveCurrency(CurrencySetting currency, double amount)
		{
			if (amount == 0)
			{
				return;
			}

			Data.Currencies[currency] -= amount;
			Data.Currencies[currency] = Data.Currencies[currency];

			StartCoroutine(CurrencyDisplay.UpdateValue(currency, Data.Currencies[currency]));
		}

		/// <summary>
		/// Needs Instance and Data to be set, like the other static helpers.
		/// </summary>
		public static RoomSetting GetCurrentRoom()
		{
			return Instance.Data.MapData.CurrentMapTile.RoomSetting;
		}

		/// <summary>
		/// Pause, popup, game over and run end screens always count as open. Overlays count only
		/// when includeOverlay is true. Update passes false so the overview buttons keep working
		/// while an overview is open.
		/// </summary>
		public bool IsPopupShown(bool includeOverlay = true)
		{
			if (PauseScreen.IsShown())
			{
				return true;
			}

			if (PopupWindow.IsShown())
			{
				return true;
			}

			if (GameOverScreen.IsShown())
			{
				return true;
			}

			if (RunEndScreen.IsShown())
			{
				return true;
			}

			if (includeOverlay)
			{
				if (DungeonOverview.IsShown())
				{
					return true;
				}

				if (ClawMachineOverview.IsShown())
				{
					return true;
				}

				if (Runtime.Instance.ItemDetails.IsShown())
				{
					return true;
				}
			}

			return false;
		}
	}
}
