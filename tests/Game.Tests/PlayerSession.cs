using System;
using System.Globalization;
using System.IO;
using Player;

namespace Game.Tests
{
    /// <summary>
    /// The player started in-process, as a person starts it, driven by the README's typed commands.
    /// Each session begins at the start menu, with a fresh data folder unless told to keep the last one.
    /// </summary>
    public class PlayerSession
    {
        /// <summary>From the start menu through save slot 1, the first fighter, debt level 0 and the lucky paws to floor 1's map.</summary>
        public static readonly string[] NewRun =
        {
            "wait 0.1", "click StartGameButton", "click SlotPrefab(Clone)", "wait 0.1",
            "click CharacterSelectionScreen/StartButton", "wait 0.5", "click DifficultySelectionScreen/NextButton",
            "wait 0.5", "click LuckyPawSelectionScreen/StartButton", "wait 2",
        };

        /// <summary>From floor 1's map into the first room.</summary>
        public static readonly string[] IntoFirstRoom =
        {
            "press UIRightButton", "wait 1", "press UIUpButton", "wait 1", "press UIDownButton", "wait 4",
        };

        public readonly StringWriter Output = new StringWriter();
        public readonly GamePlayer Player;

        /// <param name="assets">Content to start on (a copy from ContentCopy); the shipped content when null.</param>
        public PlayerSession(bool keepData = false, string assets = null)
        {
            if (!keepData)
            {
                Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid()));
            }
            Player = new GamePlayer(Output);
            string shipped = Environment.GetEnvironmentVariable("GAME_ASSETS_DIR");
            Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", assets ?? shipped);
            try
            {
                Player.Start();
            }
            finally
            {
                Environment.SetEnvironmentVariable("GAME_ASSETS_DIR", shipped);
            }
            // The intro plays at the first start of the process: skipped, so every session begins at the menu.
            Run("wait 0.1", "click IntroVideoPlayer/SkipButton", "wait 0.1");
        }

        /// <summary>A copy of the shipped content with each (file, old text, new text) replaced; no old text: a new file.</summary>
        public static string ContentCopy(params (string File, string Old, string New)[] edits)
        {
            string shipped = GamePlayer.FindAssets();
            string copy = Path.Combine(Path.GetTempPath(), "game-assets-" + Guid.NewGuid());
            foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(copy, Path.GetRelativePath(shipped, file))));
                File.Copy(file, Path.Combine(copy, Path.GetRelativePath(shipped, file)));
            }
            foreach ((string file, string old, string replacement) in edits)
            {
                string text = old.Length == 0 ? "" : File.ReadAllText(Path.Combine(copy, file));
                Xunit.Assert.Contains(old, text);
                File.WriteAllText(Path.Combine(copy, file), old.Length == 0 ? replacement : text.Replace(old, replacement));
            }
            return copy;
        }

        /// <summary>Holds left or right until the current claw stands over the item (it moves at its horizontal speed in game time).</summary>
        public void MoveClawOver(Gameplay.Items.PickupItem item)
        {
            Gameplay.Claws.Claw claw = Gameplay.Game.Instance.ClawMachine.CurrentClaw;
            float distance = item.transform.position.x - claw.Slider.position.x;
            string seconds = (Math.Abs(distance) / claw.Data.Setting.HorizontalSpeed / UnityEngine.Time.timeScale).ToString(CultureInfo.InvariantCulture);
            Run((distance > 0 ? "hold UIRightButton " : "hold UILeftButton ") + seconds);
        }

        public void Run(params string[] lines)
        {
            foreach (string line in lines)
            {
                Player.Execute(line);
            }
        }

        public string Screen()
        {
            Output.GetStringBuilder().Clear();
            Player.Execute("screen");
            return Output.ToString();
        }
    }
}
