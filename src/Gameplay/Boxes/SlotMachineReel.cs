/*
 * Animates one slot reel by scrolling a vertical strip of symbol instances and landing it on a
 * requested symbol. Init builds the strip, StartSpinning launches Spin to move it every frame, and
 * StopSpinning sets a target offset and flags that Spin checks before snapping into place. Both
 * coroutines share the stop fields, and StopSpinning forces the snap itself if Spin has not
 * stopped within twice StopTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Gameplay.Rooms.Settings;
using UnityEngine;
using Utils;
using static Utils.ExtensionMethods;
using Random = UnityEngine.Random;

namespace Gameplay.Boxes
{
    public class SlotMachineReel : MonoBehaviour
    {
        public SlotMachineSymbol SymbolPrefab;
        public float SymbolHeight;
        public float MoveSpeed;
        public float StopTime;

        internal List<SlotMachineSymbol>  Reel;
        public Transform SlotReelParent;
        private float _totalHeight;
        private float _stopPosition;
        private bool _shouldStop;
        private bool _hasStopped;
        private float _stopTimer;
        private bool _tease;

        public void Init(List<SlotMachineSymbolSetting> symbols)
        {
            // Rebuilds the strip from scratch, so Init can run again; an empty symbols list throws
            // at symbols[0] below.
            SlotReelParent.DestroyAllChildren();
            Reel = new List<SlotMachineSymbol>();
            ArrayUtils.Shuffle(symbols, new System.Random());
            float currentHeight = 0;
            _shouldStop = false;
            _hasStopped = false;
            _tease = false;
            foreach (var symbol in symbols)
            {
                SlotMachineSymbol slotSymbolInstance = Instantiate(SymbolPrefab, SlotReelParent);
                slotSymbolInstance.Init(symbol);
                slotSymbolInstance.transform.localPosition = new Vector3(0, currentHeight, 0);
                // Symbols stack upward; with 4 symbols and height 2 they sit at 0, 2, 4, 6 and the
                // repeat at 8, giving _totalHeight 8, which excludes the repeat.
                currentHeight += SymbolHeight;
                Reel.Add(slotSymbolInstance);
            }

            //add twice the first symbol to have a continuous loop
            SlotMachineSymbol slotSymbolInstance2 = Instantiate(SymbolPrefab, SlotReelParent);
            slotSymbolInstance2.Init(symbols[0]);
            slotSymbolInstance2.transform.localPosition = new Vector3(0, currentHeight, 0);
            Reel.Add(slotSymbolInstance2);

            _totalHeight = Mathf.Abs(currentHeight);
        }

        public IEnumerator StartSpinning()
        {
            _shouldStop = false;
            _hasStopped = false;
            _tease = false;
            _stopTimer = 0;

            // Spin runs as its own coroutine, so a caller yielding on StartSpinning resumes after
            // one frame instead of waiting for the stop.
            StartCoroutine(Spin());

            yield return true;
        }
        
        public IEnumerator Spin()
        {
            while (!_hasStopped)
            {
                
                float speed = MoveSpeed;
                if (_tease)
                {
                    speed *= 0.25f;
                }
                bool hasCrossed = SlotReelParent.localPosition.y > _stopPosition;
                
                SlotReelParent.localPosition = new Vector3(0, SlotReelParent.localPosition.y - speed * Time.unscaledDeltaTime, 0);
                
                // True when this frame's step took the strip from above the stop offset to on or
                // below it, so a large step cannot skip the target.
                bool isNormalPositive = hasCrossed && SlotReelParent.localPosition.y <= _stopPosition;
                
                _stopTimer += Time.deltaTime;
                if (_stopTimer > StopTime)
                {
                    if (_shouldStop)
                    {
                        // Also accepts landing within 0.5 units of the target, then snaps exactly
                        // onto it.
                        if (isNormalPositive || Math.Abs(SlotReelParent.localPosition.y - _stopPosition) < 0.5f)
                        {
                            Vector3 stopped = SlotReelParent.localPosition;
                            stopped.y = _stopPosition;
                            SlotReelParent.localPosition = stopped;
                            _hasStopped = true;
                            break;
                        }
                    }
                }
                
                
                // Wraps by one strip height; with _totalHeight 8, y of -8.3 becomes -0.3, which
                // looks the same because the repeated first symbol had been showing.
                if (SlotReelParent.localPosition.y < -_totalHeight)
                {
                    SlotReelParent.localPosition += new Vector3(0, _totalHeight, 0);
                }

                yield return true;
            }
        }

        public IEnumerator StopSpinning(SlotMachineSymbolSetting targetSymbol, bool tease = false)
        {
            // Picks the first matching instance, so the trailing repeat is never chosen; First
            // throws if the setting is not on this reel.
            SlotMachineSymbol slot = Reel.First(s => s.Setting == targetSymbol);
            // Negating the symbol's local y gives the strip offset that brings it to the parent's
            // origin, e.g. a symbol at 4 stops at -4.
            _stopPosition = -slot.transform.localPosition.y;
            _shouldStop = true;
            _stopTimer = 0;
            _tease = tease;
            
            
            float timer = 0;
            // Waits up to twice StopTime of unscaled time for Spin to stop the reel, after which
            // the strip is forced onto the target.
            while (!_hasStopped && timer < StopTime * 2)
            {
                timer += Time.unscaledDeltaTime;
                yield return true;
            }

            if (!_hasStopped)
            {
                Vector3 stopped = SlotReelParent.localPosition;
                stopped.y = _stopPosition;
                SlotReelParent.localPosition = stopped;
                _hasStopped = true;
            }
        }
    }
}
