/*
 * Runs the lucky wheel. FillWheel shuffles the slice settings and assigns them to slices.
 * SpinAndWin then tweens the wheel's rotation by a random amount. While spinning, Update tracks
 * which slice sits closest to the peg target, and to a second target if a perk is active. When the
 * tween ends, the tracked slices pay out physical reward items with a sound, and RewardItems lists
 * what was paid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG;
using DG.Tweening;
using Gameplay.Boxes.Settings;
using Gameplay.Items;
using Gameplay.Items.Data;
using Gameplay.Items.Settings;
using Gameplay.Rooms.Settings;
using Platforms;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace Gameplay.Boxes
{
    public class LuckyWheelBox : MonoBehaviour
    {
        internal LuckyWheelBoxSetting Setting;
        public List<LuckyWheelSlice> Slices;
        public PhysicalRewardItem RewardItemPrefab;
        public Transform RewardSpawnPoint;
        public Rigidbody2D Wheel;
        public Transform TargetPoint;
        public GameObject SecondPeg;
        public Transform SecondTarget;
        /// <summary>
        /// Recreated at the start of each spin and filled by SpawnRewardItem, so it holds zero, one
        /// or two entries.
        /// </summary>
        internal List<PickupItemData> RewardItems;

        private bool _isSpinning = false;
        private LuckyWheelSlice _winningSlice;
        private LuckyWheelSlice _secondWinningSlice;
        private bool _hasSecondPeg;
        
        public void Init(LuckyWheel machine, LuckyWheelBoxSetting setting)
        {
            Setting = setting;
            _hasSecondPeg = Game.HasSpecialPerk(ESpecialPerkEffect.ModifiedGambling);
            SecondPeg.gameObject.SetActive(_hasSecondPeg);
        }

        /// <summary>
        /// Resets the spin state, then shuffles symbols with rnd, so the caller's list order
        /// changes. Only the first Slices.Count symbols are used. Slices past symbols.Count are not
        /// re-initialised.
        /// </summary>
        public void FillWheel(List<LuckyWheelSliceSetting> symbols, System.Random rnd)
        {
            _isSpinning = false;
            _winningSlice = null;
            _secondWinningSlice = null;
            symbols.Shuffle(rnd);
            for (var i = 0; i < symbols.Count; i++)
            {
                if (Slices.Count > i)
                {
                    Slices[i].Init(this, symbols[i], rnd);
                }
            }
        }

        /// <summary>
        /// Collects RewardItem from each slice that has one, in slice order.
        /// </summary>
        public List<PickupItemData> GetAllRewards()
        {
            var items = new List<PickupItemData>();
            foreach (var slice in Slices)
            {
                if (slice.RewardItem != null)
                {
                    items.Add(slice.RewardItem);
                }
            }

            return items;
        }
        
        public IEnumerator SpinAndWin(System.Random rnd)
        {
            _isSpinning = true;
            RewardItems = new List<PickupItemData>();

            // Next excludes its upper bound, so the spin is 800–1999 degrees. Duration scales
            // linearly: 800 gives 4 s and 1500 gives 7.5 s.
            var finalRotation = rnd.Next(800, 2000);
            var time = finalRotation / 2000f * 10f;
            var rotateTween = Wheel.DORotate(Wheel.rotation + finalRotation, time);
            yield return rotateTween.WaitForCompletion();
             // The winners are whatever Update last picked while the tween ran; no separate check
             // is done when the wheel stops.
             var hasReward = SpawnRewardItem(_winningSlice);
            yield return new WaitForSeconds(0.2f);
            // |= keeps hasReward true if either slot paid. Without the second peg,
            // _secondWinningSlice stays null and contributes false.
            hasReward |= SpawnRewardItem(_secondWinningSlice);
            if (hasReward)
            {
                yield return new WaitForSeconds(1f);
            }

            // Cleared only after the reward pause, so Update keeps recomputing highlights until
            // then.
            _isSpinning = false;
        }

        /// <summary>
        /// Returns false and spawns nothing when the slice or its item is null. Otherwise it spawns
        /// the reward under RewardSpawnPoint and records it in RewardItems.
        /// </summary>
        private bool SpawnRewardItem(LuckyWheelSlice slice)
        {
            if (slice == null)
            {
                return false;
            }
            if (slice.RewardItem == null)
            {
                return false;
            }
            
            var item = Instantiate(RewardItemPrefab, RewardSpawnPoint);
            item.transform.position = RewardSpawnPoint.position;
            
            var data = slice.RewardItem;
            item.Init(Runtime.Instance.MouseToolTip, this, data);
            RewardItems.Add(data);
            // Epic and above get the big-win sound; this depends on EItemRarity ordering.
            if (data.Setting.Rarity >= EItemRarity.Epic)
            {
                AudioSystem.PlaySoundEffect(Platforms.Runtime.Configuration.AudioSettings.LuckyWheelBigWin);
            }
            else
            {
                AudioSystem.PlaySoundEffect(Platforms.Runtime.Configuration.AudioSettings.LuckyWheelSmallWin);
            }
            return true;
        }

        public void Update()
        {
            if (_isSpinning)
            {
                // The slice whose CheckPoint is nearest the peg target wins. First throws if
                // Slices is empty.
                _winningSlice = Slices.OrderBy(s => Vector3.Distance(s.CheckPoint.position, TargetPoint.transform.position)).First();
                if (_hasSecondPeg)
                {
                    _secondWinningSlice = Slices.OrderBy(s => Vector3.Distance(s.CheckPoint.position, SecondTarget.transform.position)).First();
                }

                foreach (var slice in Slices)
                {
                    slice.IsHighlighted =
                        slice == _winningSlice || (_hasSecondPeg && slice == _secondWinningSlice);
                }
            }
        }
    }
}
