/*
 * Rebuilds one entry per distinct link in the label's text, taking each entry's title, text and
 * icon from that link's information.
 */
using System.Collections.Generic;
using Gameplay.Enemies.Settings;
using Gameplay.Items.Data;
using TMPro;
using UnityEngine;
using Utils;

namespace UI
{
    /// <summary>
    /// Beside a detail popup, explains every linked term (stats, effects, materials...) found in
    /// a description label, once each, in the order they appear.
    /// </summary>
    public class TooltipExplanationList : MonoBehaviour
    {
        public RectTransform ListParent;
        public EffectListItem EntryPrefab;

        public void Init(PickupItemData item, TextMeshProUGUI description)
        {
            Fill(description);
        }

        public void Init(EnemySetting enemy, TextMeshProUGUI description)
        {
            Fill(description);
        }

        private void Fill(TextMeshProUGUI description)
        {
            ListParent.DestroyAllChildren();
            // Regenerates the label's text info first, so links in text set earlier this frame are
            // counted.
            description.ForceMeshUpdate();
            var shown = new HashSet<string>();
            TMP_TextInfo textInfo = description.textInfo;
            for (int i = 0; i < textInfo.linkCount; i++)
            {
                TMP_LinkInfo link = textInfo.linkInfo[i];
                // The ID is added before the lookup, so a repeated link is skipped even when its
                // first occurrence had no information and produced no entry.
                if (shown.Add(link.GetLinkID()) && link.GetLinkInformation(out string title, out string text, out Color _, out Sprite icon))
                {
                    Instantiate(EntryPrefab, ListParent).Init(icon, title, "", text, Color.white, true);
                }
            }
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        public bool IsShown()
        {
            // Uses activeInHierarchy, so this is false while a parent is inactive, even after
            // Show(true).
            return gameObject.activeInHierarchy;
        }
    }
}
