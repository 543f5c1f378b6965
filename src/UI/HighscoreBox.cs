/*
 * Fills one highscore row: a difficulty label chosen by the record's format version, the floor
 * reached, highlight colours, and a fixed row of paw slots that is rebuilt on each Init.
 */
using System.Linq;
using I2.Loc;
using Platforms.Persistency;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    public class HighscoreBox : SelectableUIElement
    {
        public TextMeshProUGUI DifficultyLabel;
        public TextMeshProUGUI FloorLabel;
        public Color NormalColor;
        public Color HighlightColor;
        
        public Transform PawListParent;
        public HighscorePawItem PawPrefab;

        public void Init(DifficultyLevelHighscore highscore, bool highlightFloor, bool highlightDifficulty, bool dailyChallenge)
        {
            // A version above 2 shows the numeric debt level, version 2 maps levels 0 to 3 to
            // named difficulties, and older records show the beta label. A version 2 level outside
            // 0 to 3 leaves the label text unchanged.
            if (highscore.Version > 2)
            {
                DifficultyLabel.text = LocaHelper.GetTranslation("MainScene/DebtLevelLabel", ("Level", highscore.DifficultyLevel.ToCompactNumberString()));
            }
            else if (highscore.Version == 2)
            {
                switch (highscore.DifficultyLevel)
                {
                    case 0:
                        DifficultyLabel.text = LocalizationManager.GetTranslation("Enums/EDifficultyLevel/Normal");
                        break;
                    case 1:
                        DifficultyLabel.text = LocalizationManager.GetTranslation("Enums/EDifficultyLevel/Hard");
                        break;
                    case 2:
                        DifficultyLabel.text = LocalizationManager.GetTranslation("Enums/EDifficultyLevel/VeryHard");
                        break;
                    case 3:
                        DifficultyLabel.text = LocalizationManager.GetTranslation("Enums/EDifficultyLevel/Nightmare");
                        break;
                }
            }
            else
            {
                DifficultyLabel.text = LocaHelper.GetTranslation("StartMenu/BetaLabel");
            }

            // The daily challenge label replaces whichever difficulty text was set above.
            if (dailyChallenge)
            {
                DifficultyLabel.text = LocaHelper.GetTranslation("StartScene/CharacterSelectionScreen/DailyChallenge");
            }
            FloorLabel.text = LocaHelper.GetTranslation("Game/Map/FloorNumber",("Floornumber",highscore.MaxFloor.ToCompactNumberString()));;
            // Old paw entries are destroyed first, so a repeated Init does not stack extra slots.
            PawListParent.DestroyAllChildren();
            DifficultyLabel.color = highlightDifficulty ? HighlightColor : NormalColor;
            FloorLabel.color = highlightFloor ? HighlightColor : NormalColor;

            if (highscore.Version >= 2)
            {
                // There are always three slots. With two used paws, the third slot gets an empty
                // placeholder, and any paws past the third are not shown.
                var maxUsablePaws = 3;
                for (var i = 0; i < maxUsablePaws; i++)
                {
                    var entry = Instantiate(PawPrefab, PawListParent);
                    if (i < highscore.UsedPaws.Count)
                    {
                        var pawId = highscore.UsedPaws[i];
                        // An id with no matching configured item yields null, which shows as an
                        // empty slot.
                        var paw = Platforms.Runtime.Configuration.Items.FirstOrDefault(i => i.PersistentId == pawId);
                        entry.Init(paw);
                    }
                    else
                    {
                        entry.Init(null);
                    }
                }
            }
        }
    }
}
