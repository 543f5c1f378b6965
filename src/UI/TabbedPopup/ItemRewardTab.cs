/*
 * Shows granted rewards as read-only BigItemDisplay cards and waits for the continue button, whose
 * first click makes HasFinished true. Init calls CleanUp first, which destroys the previous cards
 * and clears the continued flag, so the same tab can be filled again.
 */
using System.Collections.Generic;
using DG.Tweening;
using Gameplay.Items.Data;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.TabbedPopup
{
    public class ItemRewardTab : TabbedPopupWindowContent
    {
        public BigItemDisplay ItemRewardPrefab;
        public Transform RewardListParent;
        
        public ExposedButton ContinueButton;
        private bool _continued;

        public void Init(List<PickupItemData> rewards)
        {
            CleanUp();
            foreach (PickupItemData item in rewards)
            {
                BigItemDisplay newDisplay = Instantiate(ItemRewardPrefab, RewardListParent);
                newDisplay.Init(item, false, false, false);
            }
        }

        public override bool HasFinished()
        {
            return _continued;
        }

        public void Update()
        {
            if (ContinueButton.Clicked() && !_continued)
            {
                _continued = true;
            }
        }

        /// <summary>
        /// Must run before a refill, or old cards stay under RewardListParent and the continue
        /// state carries over.
        /// </summary>
        public void CleanUp()
        {
            _continued = false;
            foreach (Transform t in RewardListParent)
            {
                Destroy(t.gameObject);
            }
        }
    }
}
