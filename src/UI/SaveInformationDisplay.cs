/*
 * Fills a save summary from GameData: the fighter's name, the default skin sprite and a two-line
 * description. The description is the floor number plus either the debt level in Normal mode or a
 * daily-challenge label in any other mode.
 */
using Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI {
    public class SaveInformationDisplay : MonoBehaviour {
        public TextMeshProUGUI DescriptionLabel;
        public TextMeshProUGUI NameLabel;
        public Image FighterImage;

        public void Init(GameData data) {
            NameLabel.text = data.Fighter.Setting.Name.ToString();
            FighterImage.sprite = data.Fighter.CurrentSkin.DefaultSprite;
            DescriptionLabel.text = LocaHelper.GetTranslation("Game/Map/FloorNumber",
                ("Floornumber", data.MapData.Floor.ToString()));
            // Every mode other than Normal is labelled as the daily challenge.
            if (data.GameMode == Gameplay.Difficulty.EGameMode.Normal) {
                DescriptionLabel.text += System.Environment.NewLine +
                LocaHelper.GetTranslation("MainScene/DebtLevelLabel",
                    ("Level", data.DifficultyLevel.ToCompactNumberString()));
            } else {
                DescriptionLabel.text += System.Environment.NewLine +
                                         LocaHelper.GetTranslation("StartScene/CharacterSelectionScreen/DailyChallenge");
            }
        }
    }
}
