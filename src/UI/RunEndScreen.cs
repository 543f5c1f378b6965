/*
 * End-of-run screen run as a coroutine. ShowAndWait activates the screen, may play the win outro
 * video, and fills in the paw and reward items and a debt-level unlock notice. It then waits frame
 * by frame until Update sees one of two buttons. The start button builds the next floor's map and
 * hands it to the map, while the exit button marks the run as over. Both set the shared _continue
 * flag, which ends the coroutine and hides the screen.
 */
using System.Collections;
using System.Linq;
using Gameplay;
using Gameplay.Rooms.Data;
using Gameplay.Rooms.Settings;
using Platforms;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace UI {
    public class RunEndScreen : MonoBehaviour {
        public ExposedButton StartButton;
        public ExposedButton ExitButton;
        public BigItemDisplay PawItemDisplay;
        public BigItemDisplay RewardItemDisplay;
        public GameObject PawItemNewDisplay;
        public GameObject RewardItemNewDisplay;
        public TextMeshProUGUI DebtLevelLabel;

        /// <summary>
        /// Update sets this flag, and ShowAndWait clears it and polls it. It is the only handshake
        /// between the two.
        /// </summary>
        private bool _continue;

        public IEnumerator ShowAndWait(Gameplay.Fighters.Data.FighterData fighter) {
            gameObject.SetActive(true);

            // Item rewards appear only in Normal mode. Other modes hide both item displays and
            // both badges.
            bool showLuckyPaw = Runtime.ActiveSaveSettings.Mode == Gameplay.Difficulty.EGameMode.Normal;

            // The outro video is skipped when the current fighter is the one configured as the
            // Granny achievement fighter.
            if (Game.Instance.Data.Fighter.Setting != Runtime.Configuration.AchievementSetting.Granny) {
                yield return Game.Instance.VideoPlayer.PlayAndWait(EVideoType.OutroWin);
            }

            if (showLuckyPaw) {
                // Both "new" badges use the same first-run flag.
                bool isNewFighter = Game.Instance.Data.IsFirstRunWithThisCharacter;
                PawItemDisplay.gameObject.SetActive(true);
                PawItemDisplay.Init(fighter.Setting.RewardPaw.GenerateData(false), false, false);
                PawItemNewDisplay.SetActive(isNewFighter);
                
                // Only the first reward item is shown. A fighter with none hides the reward slot
                // and its badge.
                var unlockedItem = fighter.Setting.RewardItems.FirstOrDefault();
                if (unlockedItem != null) {
                    RewardItemDisplay.gameObject.SetActive(true);
                    RewardItemDisplay.Init(unlockedItem.GenerateData(false), false, false);
                    RewardItemNewDisplay.SetActive(isNewFighter);
                } else {
                    RewardItemDisplay.gameObject.SetActive(false);
                    RewardItemNewDisplay.SetActive(false);
                }
            } else {
                PawItemDisplay.gameObject.SetActive(false);
                RewardItemDisplay.gameObject.SetActive(false);
                RewardItemNewDisplay.SetActive(false);
                PawItemNewDisplay.SetActive(false);
            }

            // The label is reset before each showing so a previous notice never lingers.
            DebtLevelLabel.gameObject.SetActive(false);
            DebtLevelLabel.text = "";

            // The notice requires the run to be past the last floor. With EndFloor 10, Floor 9
            // gives 10, which is not greater, so only Floor 10 or above passes. It then shows only
            // if DifficultyLevel + 1 is above the unlocked level and not above the maximum, e.g.
            // level 3 with 2 unlocked and a maximum of 20.
            if (Game.Instance.Data.MapData.Floor + 1 > Runtime.Configuration.EndFloor) {
                int debtLevel = Game.Instance.Data.DifficultyLevel + 1;
                if (debtLevel > Runtime.Progress.ProgressData.UnlockedDifficultyLevel &&
                    debtLevel <= Runtime.Configuration.MaxDifficultyLevel) {
                    DebtLevelLabel.gameObject.SetActive(true);
                    DebtLevelLabel.text = LocaHelper.GetTranslation("MainScene/Endscreen/DebtLevelUnlocked",
                        ("Level", debtLevel.ToCompactNumberString()));
                }
            }

            _continue = false;
            while (!_continue) {
                // Yielding any value just waits one frame.
                yield return true;
            }
            
            gameObject.SetActive(false);
        }

        public void Update() {
            if (StartButton.Clicked(true, true)) {
                Game.Instance.Map.FloorChange = true;
                System.Random rand = new System.Random();
                int floor = Game.Instance.Data.MapData.Floor + 1;
                var visitedMaps = Game.Instance.Data.VisitedMaps;
                // The next map is picked for Floor + 1 from the current map setting and the
                // visited maps, then generated. Picking and generating each use their own
                // time-seeded System.Random.
                var map = MapData.GetNextMap(
                    Game.Instance.Data.MapData.Setting,
                    visitedMaps,
                    new(),
                    floor,
                    new System.Random()
                ).GenerateData(rand, floor, visitedMaps, new());
        
                Game.Instance.Map.NextMap = map;
                _continue = true;
            }

            if (ExitButton.Clicked(true, true)) {
                // Exit advances the floor counter, then flags the game as over and the run as
                // exited. No next map is set.
                Game.Instance.Data.MapData.Floor++;
                Game.Instance.IsGameOver = true;
                Game.Instance.Data.HasExitedRun = true;
                _continue = true;
            }
        }

        /// <summary>
        /// True only while the screen and all of its parents are active.
        /// </summary>
        public bool IsShown() {
            return gameObject.activeInHierarchy;
        }
    }
}
