/*
 * Builds the row of highlight icons on an exit node. Each Init destroys the previous icons under
 * ListParent and adds one MapHighlightItem per highlight in list order, so repeated calls replace
 * the row instead of appending to it, and an empty list leaves the row empty.
 */
using System.Collections.Generic;
using Doozy.Runtime.Signals;
using Doozy.Runtime.UIManager;
using Gameplay.Enemies;
using Gameplay.Enemies.Settings;
using Gameplay.Rooms.Settings;
using Platforms;
using Sirenix.OdinInspector;
using UI;
using UI.Colors;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;

namespace Gameplay.Rooms
{
    public class MapHighlightList : MonoBehaviour
    {
        public MapHighlightItem ItemPrefab;
        public RectTransform ListParent;

        public void Init(List<MapHighlight> highlights)
        {
            ListParent.DestroyAllChildren();

            foreach (var highlight in highlights)
            {
                var item = Instantiate(ItemPrefab, ListParent);
                item.Init(highlight);
            }
        }
    }
}
