using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Platforms;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Changes options from the start menu and from the pause screen by clicks, then starts a new
    /// player on the same data folder and checks the saved settings are applied.
    /// </summary>
    public class OptionsTests
    {
        private static float Mixer(string name)
        {
            Runtime.Configuration.MainMixer.GetFloat(name, out float value);
            return value;
        }

        [Fact]
        public void ChangedOptionsAreSavedAndAppliedAfterARestart()
        {
            // Four seconds of full push would take music to 1.3: the slider stops at 1.
            new PlayerSession().Run(new[] { "wait 0.1", "click OptionsButton", "click MusicSlider", "axis UIHorizontal 1 4",
                "click SpeedChooser/RightButton", "click OptionsMenu/BackButton" }.Concat(PlayerSession.NewRun).Concat(new[] {
                "click Game/ExitButton", "click PauseScreen/OptionsButton", "click SfxSlider", "axis UIHorizontal -1 1",
                "click OptionsMenu/BackButton", "wait 0.1" }).ToArray());

            JsonElement saved = JsonDocument.Parse(File.ReadAllText(Path.Combine(Application.persistentDataPath, "Settings.json"))).RootElement;
            Assert.Equal(1f, saved.GetProperty("MusicVolume").GetSingle());
            Assert.Equal(1, saved.GetProperty("Speed").GetInt32());
            Assert.InRange(saved.GetProperty("SFXVolume").GetSingle(), 0.25f, 0.35f);

            new PlayerSession(keepData: true).Run(PlayerSession.NewRun);
            Assert.Equal(0f, Mixer("MusicVolume"));
            Assert.InRange(Mixer("SFXVolume"), -12f, -9f);
            Assert.Equal(1.75f, Time.timeScale);
        }
    }
}
