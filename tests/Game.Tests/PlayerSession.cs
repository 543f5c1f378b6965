using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Gameplay;
using Gameplay.Items;
using Gameplay.Items.Data;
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

        /// <summary>From floor 1's map into its fight room.</summary>
        public static readonly string[] IntoFirstFight = { "press UIRightButton", "wait 1", "press UIDownButton", "wait 4" };

        private static ClawMachine Machine => Gameplay.Game.Instance.ClawMachine;

        /// <summary>The current claw has come in and waits for the player, over a standing box.</summary>
        public static bool ClawReady => Machine.CurrentClaw != null && Machine.CurrentClaw.SpawnMovementDone && Machine.ClawMachineBox != null;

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

        /// <summary>
        /// A new run, on the shipped content or on a copy with the given edits, whose first room (or
        /// first fight) gets the named claw as its default claw and whose fights get the given claws,
        /// walked into that room until the claw is ready.
        /// </summary>
        public static PlayerSession EnterRoomWithClaw(string clawName, bool fight = false, (string, string, string)[] edits = null, params string[] fightClaws)
        {
            Gameplay.Claws.Settings.ClawSetting Setting(string name) => Platforms.Runtime.Configuration.Claws.First(c => c.name == name);
            PlayerSession run = new PlayerSession(assets: edits == null ? null : ContentCopy(edits));
            run.Run(NewRun);
            Gameplay.Game.Instance.Data.DefaultClaw = Setting(clawName);
            if (fightClaws.Length > 0)
            {
                Gameplay.Game.Instance.Data.Claws = fightClaws.Select(c => Setting(c).GenerateData()).ToList();
            }
            run.Run(fight ? IntoFirstFight : IntoFirstRoom);
            run.WaitFor(() => ClawReady);
            Xunit.Assert.Equal(clawName + "Prefab(Clone)", Machine.CurrentClaw.name);
            return run;
        }

        /// <summary>Waits in steps of 0.1 s until the condition holds, for at most the given seconds of game time.</summary>
        public void WaitFor(Func<bool> condition, int seconds = 30)
        {
            for (int i = 0; i < seconds * 10 && !condition(); i++)
            {
                Run("wait 0.1");
            }
        }

        /// <summary>
        /// Drops the claw (unless already dropped over the given items) and plays out its action while
        /// the box stands; returns the items that reached the conveyor and those that left the box.
        /// </summary>
        public (List<PickupItemData> Conveyed, List<PickupItem> Taken) DropAndCollect(List<PickupItem> before = null)
        {
            List<PickupItemData> conveyed = new List<PickupItemData>();
            List<PickupItem> taken = new List<PickupItem>();
            if (before == null)
            {
                before = Machine.CurrentItems.ToList();
                Run("press DropClaw");
            }
            for (int i = 0; i < 2000 && Machine.ClawMachineBox != null; i++)
            {
                taken = before.Where(item => !Machine.CurrentItems.Contains(item)).ToList();
                conveyed.AddRange(Machine.CollectedItemDisplay.MovingItems.Select(ui => ui.CollectedItem.ItemData).Except(conveyed));
                Run("wait 0.01");
            }
            return (conveyed, taken);
        }

        /// <summary>
        /// Destroys the items within 2.5 units of the claw's column but those spared, again after those
        /// beside it have settled; those elsewhere stay in the box.
        /// </summary>
        public void ClearClawColumn(Func<PickupItem, bool> spared = null)
        {
            for (int pass = 0; pass < 2; pass++)
            {
                foreach (PickupItem item in Machine.CurrentItems.Where(i => Math.Abs(i.transform.position.x - Machine.CurrentClaw.Slider.position.x) < 2.5f && spared?.Invoke(i) != true).ToList())
                {
                    Machine.StartCoroutine(Machine.DestroyItem(item, false));
                }
                Run("wait 1");
            }
            Xunit.Assert.NotEmpty(Machine.CurrentItems);
        }

        /// <summary>
        /// Until done: moves each ready claw over the nearest sword (else the nearest item) and drops it,
        /// or skips the turn when the box is empty.
        /// </summary>
        public void PlayUntil(Func<bool> done)
        {
            for (int step = 0; step < 3000 && !done(); step++)
            {
                Run("wait 0.1");
                if (!ClawReady)
                {
                    continue;
                }
                float x = Machine.CurrentClaw.Slider.position.x;
                PickupItem target = Machine.CurrentItems.OrderBy(i => i.Data.Setting.name != "Sword").ThenBy(i => Math.Abs(i.transform.position.x - x)).FirstOrDefault();
                if (target == null)
                {
                    Run("click Game/ClawMachine/SkipTurnButton", "wait 3");
                    continue;
                }
                MoveClawOver(target);
                Run("press DropClaw", "wait 3");
            }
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

        /// <summary>Runs the lines and returns what the game logged to stderr meanwhile.</summary>
        public string RunLogged(params string[] lines)
        {
            TextWriter error = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try
            {
                Run(lines);
            }
            finally
            {
                Console.SetError(error);
            }
            return log.ToString();
        }

        public string Screen()
        {
            Output.GetStringBuilder().Clear();
            Player.Execute("screen");
            return Output.ToString();
        }
    }
}
