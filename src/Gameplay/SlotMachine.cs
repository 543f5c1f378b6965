/*
 * Runs a three-reel slot machine screen. Init builds the machine box and its reels. A successful
 * buy on the start button calls StartGame, which picks the outcome before anything moves.
 * SpinCoroutine then stops the reels on symbols that show that outcome and pays out an item,
 * coins, a character unlock or the jackpot. Update refreshes the labels, hides the start button
 * while a spin runs and turns a leave click into the flag that ends SlotMachineLoop. Across spins
 * the code keeps a room-seeded random generator, the capped list of won items, free-spin coupons
 * and the persistent jackpot counter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.Boxes;
using Gameplay.Boxes.Settings;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Rooms.Data;
using Gameplay.Rooms.Settings;
using Newtonsoft.Json;
using static Platforms.Runtime;
using TMPro;
using UI;
using UnityEngine;
using Utils;
using Random = System.Random;

namespace Gameplay
{
    public class SlotMachine : MonoBehaviour
    {
        public ItemDeckDisplay DeckDisplay;
        public ItemDeckDisplay PerkDisplay;
        public PhysicalRewardItem RewardItemPrefab;
        public BuyButton StartButton;
        public ExposedButton LeaveButton;
        public TextMeshProUGUI ItemLabel;
        public TextMeshProUGUI JackpotLabel;
        internal SlotMachineBox SlotMachineBox;
        private enum ESlotMachineState
        {
            WaitingForCoin,
            Spinning,
            End
        }

        private ESlotMachineState _state;
        private SlotMachineBoxSetting _boxSetting;
        private double _rerollCost;

        public bool IsActive => _isInitialized;

        private bool _isInitialized;
        private bool _finished;

        private double _lastPopupTime;
        /// <summary>
        /// Seeded from the current room seed in Init, so symbol draws and item rolls repeat the
        /// same sequence for the same seed and the same order of calls.
        /// </summary>
        private Random _random;
        private MapTileData _roomData;
        private SlotMachineSymbolSetting _winningSymbol;
        private bool _hasWon;
        /// <summary>
        /// Marks a losing spin that shows the chosen symbol on the first two reels and a different
        /// symbol on the third.
        /// </summary>
        private bool _tease;
        private List<PickupItemData> _rewards;
        /// <summary>
        /// Cap on item rewards for this machine, set to 2 in Init. Once it is reached, item wins
        /// spawn nothing and character wins skip their coin shower.
        /// </summary>
        private int _rewardCount;
        private AudioSource _spinningLoop;
        /// <summary>
        /// Remaining free spins. While this is above zero the start button costs 0.
        /// </summary>
        private int _gamblingCoupons;
        private double _gamblingCost;

        public void Init(SlotMachineBoxSetting box)
        {
            // CleanUp runs first and removes the StartGame subscription and any previous box, so a
            // second Init does not add a second buy handler or leave an old box in the scene.
            CleanUp();
            _rewardCount = 2;
            _rewards = new List<PickupItemData>();
            _roomData = Game.Instance.Data.MapData.CurrentMapTile;
            _random = new Random(Game.Instance.Data.CurrentRoomSeed);

            _boxSetting = box;

            _hasWon = false;
            _tease = false;
            _winningSymbol = null;
            
            gameObject.SetActive(true);

            DeckDisplay.Init(Game.Instance.Data.Items);
            PerkDisplay.Init(Game.Instance.Data.Perks);
            SlotMachineBox = _boxSetting.CreateBox(this);

            // Reels are filled only with non-losing symbols, so a loss is shown as a mismatch of
            // real symbols rather than as a loss symbol.
            var possibleRewards = _roomData.RoomSetting.SlotMachineSettings.Where(s => s.Reward != ESlotMachineReward.Loss).ToList();

            _gamblingCoupons = 0;
            if (Game.HasSpecialPerk(Items.Settings.ESpecialPerkEffect.ModifiedGambling))
            {
                // Trace: 5 coupons start with a cost of 0. Each spin removes one before the next
                // price is set, so after spin 5 none remain and the button shows the full cost.
                // The first five spins are therefore free.
                _gamblingCoupons = 5;
            }

            _gamblingCost = Game.Instance.CalculateSlotMachineCost();
            double cost = _gamblingCoupons > 0 ? 0 : _gamblingCost;
            
            StartButton.Init(Configuration.MainCurrency, cost);
            // The button raises this event only after a successful purchase.
            StartButton.OnBuySuccessful += StartGame;
            
            foreach (var reel in SlotMachineBox.Reels)
            {
                reel.Init(possibleRewards);
            }

            _state = ESlotMachineState.WaitingForCoin;

            _isInitialized = true;
        }

        /// <summary>
        /// Returns a new list, so callers can't change _rewards. The list is empty when nothing was
        /// won or when Init has not run.
        /// </summary>
        public List<PickupItemData> GetRewardItems()
        {
            var result = new List<PickupItemData>();
            if (_rewards != null && _rewards.Count > 0)
            {
                result.AddRange(_rewards.ToList());
            }
            
            return result;
        }

        /// <summary>
        /// The caller yields on this coroutine, which clears _finished and then waits frame by
        /// frame until a leave click sets it. Init does not clear _finished, so after an earlier
        /// leave Update stays idle until this loop starts again.
        /// </summary>
        public IEnumerator SlotMachineLoop()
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

        private void StartGame()
        {
            // A coupon is spent before the next spin is priced. The clamp keeps the count at 0
            // when no perk gave coupons, so decrementing from 0 does not leave it negative.
            _gamblingCoupons--;
            if (_gamblingCoupons <= 0)
            {
                _gamblingCoupons = 0;   
            }

            double cost = _gamblingCoupons > 0 ? 0 : _gamblingCost;
            StartButton.UpdateCost(cost);
            
            _state = ESlotMachineState.Spinning;

            // dice only decides the tease, and it is not drawn from the room-seeded _random.
            double dice = Utils.ExtensionMethods.GetRandomNumber(0, 100);
            _hasWon = false;
            _tease = false;
            // The outcome is chosen before any reel moves: a weighted draw over all symbols,
            // losing ones included, using each symbol's Probability.
            _winningSymbol = _roomData.RoomSetting.SlotMachineSettings.RandomItemProbability(s => s.Probability, _random);

            // Every spin raises the persistent jackpot by one, win or lose. Only the Jackpot
            // payout resets it.
            ProgressData.SlotJackpot++;
            
            if (_winningSymbol.Reward == ESlotMachineReward.Loss)
            {
                //20 % chance that the machine teases you with a symbol
                if (dice < 20)
                {
                    // _hasWon stays false on a tease, so nothing is paid. The substituted symbol
                    // only sets what the reels display.
                    _tease = true;
                    var possibleRewards = _roomData.RoomSetting.SlotMachineSettings.Where(s => s.Reward != ESlotMachineReward.Loss).ToList();
                    _winningSymbol = possibleRewards.RandomItemProbability(s => s.Probability, _random);
                }
            }
            else
            {
                _hasWon = true;
            }
            
            StartCoroutine(SpinCoroutine());
        }

        private IEnumerator SpinCoroutine()
        {
            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlotMachineLeverPull, Vector3.zero);

            // The handle animation is started but not awaited, so it plays while the reels begin
            // spinning.
            StartCoroutine(SlotMachineBox.AnimateSlotHandle(1f));

            yield return new WaitForSeconds(0.05f);
            
            _spinningLoop = AudioSystem.StartSoundLoop(Configuration.AudioSettings.SlotMachineSpinningLoop);
            
            foreach (var reel in SlotMachineBox.Reels)
            {
                yield return reel.StartSpinning();
            }

            SlotMachineSymbolSetting reel1Symbol, reel2Symbol, reel3Symbol;
            // Three different non-losing symbols, none equal to the chosen outcome, fill the reels
            // that must not match.
            SlotMachineSymbolSetting randomSymbol1 = _roomData.RoomSetting.SlotMachineSettings.Where(s => s != _winningSymbol && s.Reward != ESlotMachineReward.Loss).ToList().RandomItem(_random);
            SlotMachineSymbolSetting randomSymbol2 = _roomData.RoomSetting.SlotMachineSettings.Where(s => s != _winningSymbol && s.Reward != ESlotMachineReward.Loss && s != randomSymbol1).ToList().RandomItem(_random);
            SlotMachineSymbolSetting randomSymbol3 = _roomData.RoomSetting.SlotMachineSettings.Where(s => s != _winningSymbol && s.Reward != ESlotMachineReward.Loss && s != randomSymbol1 && s != randomSymbol2).ToList().RandomItem(_random);

            // Win: all three reels show the outcome. Tease: reels 1 and 2 show it and reel 3 shows
            // randomSymbol3, which differs from it. Plain loss: three different symbols, so no two
            // reels match.
            reel1Symbol = _hasWon || _tease ? _winningSymbol : randomSymbol1;
            reel2Symbol = _hasWon || _tease ? _winningSymbol : randomSymbol2;
            reel3Symbol = _hasWon ? _winningSymbol : randomSymbol3;
            
            // Reels stop in order, each followed by a lock-in sound. The spinning loop sound stops
            // only after the third reel.
            yield return SlotMachineBox.Reels[0].StopSpinning(reel1Symbol);
            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlotMachineLockInSound, Vector3.zero);
            yield return SlotMachineBox.Reels[1].StopSpinning(reel2Symbol);
            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlotMachineLockInSound, Vector3.zero);
            yield return SlotMachineBox.Reels[2].StopSpinning(reel3Symbol);
            AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlotMachineLockInSound, Vector3.zero);
            AudioSystem.StopSoundLoop(_spinningLoop);
            if (_hasWon)
            {
                if (_winningSymbol.Reward == ESlotMachineReward.Item)
                {
                    AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlotMachineSmallPriceSound, Vector3.zero);
                    // With the cap of 2, the first two item wins spawn a physical item and record
                    // it. Later item wins play the sound and give nothing.
                    if (_rewards.Count < _rewardCount)
                    {
                        PhysicalRewardItem item =
                            Instantiate(RewardItemPrefab, SlotMachineBox.RewardSpawnPoint);
                        item.transform.position = SlotMachineBox.RewardSpawnPoint.position;


                        PickupItemData itemData = _winningSymbol.Item.GetItem(_random);
                        item.Init(Instance.MouseToolTip, this, itemData);

                        _rewards.Add(itemData);
                   
                        yield return new WaitForSeconds(1f);
                    }
                }
                else if (_winningSymbol.Reward == ESlotMachineReward.UnlockCharacter)
                {
                    AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlotMachineJackpotSound, Vector3.zero);
                    
                    if (_rewards.Count < _rewardCount)
                    {
                        // Ten coins, each worth the spin cost, start one frame apart. The unlock
                        // and achievement below happen even when the cap is reached and no coins
                        // spawn.
                        for (int i = 0; i < 10; i++)
                        {
                            StartCoroutine(SpawnCoin(1.5f, _gamblingCost));
                            yield return true;
                        }
                    }
                    
                    ProgressData.UnlockItem(_winningSymbol.Character);
                    PlatformHandler.UnlockAchievement(_winningSymbol.UnlockAchievement);
                }
                else if (_winningSymbol.Reward == ESlotMachineReward.Coins)
                {
                    AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlotMachineSmallPriceSound, Vector3.zero);

                    // Pays ten times the spin cost. For example, a cost of 20 gives ten coins of
                    // 20, or 200 in total. Each coin credits its value after 1.5 s.
                    for (int i = 0; i < 10; i++)
                    {
                        StartCoroutine(SpawnCoin(1.5f, _gamblingCost));
                        yield return true;
                    }
                }
                else if (_winningSymbol.Reward == ESlotMachineReward.Jackpot)
                {
                    AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlotMachineJackpotSound, Vector3.zero);

                    var jackpot = ProgressData.SlotJackpot;

                    // The jackpot is split over 100 coins, each carrying one hundredth of the
                    // counter, so together they pay about the counter's value. Each coin waits a
                    // random 1 to 2 s, and the coins start 0.02 s apart.
                    double partialWinAmount = jackpot / 100;
                    for (int i = 0; i < 100; i++)
                    {

                        StartCoroutine(SpawnCoin((float)(_random.NextDouble()+1), partialWinAmount));
                        yield return new WaitForSeconds(0.02f);
                    }

                    // The counter restarts at 100 after paying out, and StartGame adds one per
                    // spin from there.
                    ProgressData.SlotJackpot = 100;
                }

                StartCoroutine(Game.Instance.Dungeon.NPC.PlayAnimation(Game.Instance.Dungeon.NPC.Data.Setting.HappyAnimation, Game.Instance.Dungeon.NPC.Data.Setting.IdleAnimation));
            }
            else
            {
                AudioSystem.PlaySoundEffect(Configuration.AudioSettings.SlotMachineNoPriceSound, Vector3.zero);
            }

            // Back in WaitingForCoin, Update shows the start button again.
            _state = ESlotMachineState.WaitingForCoin;
        }

        /// <summary>
        /// Shows a coin at the reward spawn point for waitTime seconds, then removes it and credits
        /// coinValue. The number popup at the fighter appears only after the currency animation has
        /// finished.
        /// </summary>
        private IEnumerator SpawnCoin(float waitTime, double coinValue)
        {
            PhysicalRewardItem item =
                Instantiate(RewardItemPrefab, SlotMachineBox.RewardSpawnPoint);
            item.transform.position = SlotMachineBox.RewardSpawnPoint.position;

            PickupItemData itemData = Configuration.Coin.GenerateData(false);

            item.Init(Instance.MouseToolTip, this, itemData);
            yield return new WaitForSeconds(waitTime);
            Destroy(item.gameObject);
            yield return Game.Instance.AddCurrencyWaitForAnimation(Configuration.MainCurrency, coinValue);
            Game.Instance.Dungeon.NumberDisplay.ShowCurrency(Game.Instance.Dungeon.Fighter.transform.position, Configuration.MainCurrency, coinValue);
        }

        /// <summary>
        /// Works when no box exists, because the null check skips the destroy. A still-running
        /// spinning loop is stopped here so its sound does not outlive the machine.
        /// </summary>
        public void CleanUp()
        {
            StartButton.OnBuySuccessful -= StartGame;
            if (SlotMachineBox != null )
            {
                Destroy(SlotMachineBox.gameObject);
            }

            SlotMachineBox = null;

            _isInitialized = false;

            if (_spinningLoop != null)
            {
                _spinningLoop.Stop();
                _spinningLoop = null;
            }
        }

        public void Update()
        {
            if (!_isInitialized)
            {
                return;
            }

            if (_finished)
            {
                return;
            }
            
            // Hiding the button during a spin means no second purchase can call StartGame while
            // the animation is still running.
            StartButton.gameObject.SetActive(_state == ESlotMachineState.WaitingForCoin);

            
            ItemLabel.text = "0/" + _rewardCount;
            if (_rewards != null)
            {
                // Shows won items against the cap, for example 1/2.
                ItemLabel.text = Mathf.Min(_rewardCount, _rewards.Count) + "/" + _rewardCount;
            }

            JackpotLabel.text = LocaHelper.GetTranslation("MainScene/SlotMachineScreen/JackpotLabel",
                new[] { ("Number", ProgressData.SlotJackpot.ToCompactNumberString()) });

            // A leave click only sets _finished. The caller waiting on SlotMachineLoop then
            // continues, and Update does nothing from the next frame on.
            if (LeaveButton.Clicked())
            {
                LeaveButtonClicked();
            }
        }
    }
}
