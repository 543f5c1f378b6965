/*
 * Runs a popup with a fixed set of tab slots that callers fill. The usual order: Init picks the
 * cycling action, hides all slots and destroys earlier content; AddTab places each content; then
 * ShowAndWait shows the window and yields until every active tab reports HasFinished and, if
 * requested, the close button is clicked, then hides and cleans up. While shown, Update handles
 * tab clicks, cycling with a button and its glyph, and keeps each content's visibility matching
 * its tab's selection.
 */
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using Platforms;
using Rewired;
using UnityEngine;
using UnityEngine.UI;

namespace UI.TabbedPopup
{
    public class TabbedPopupWindow : MonoBehaviour
    {
        /// <summary>
        /// Init picks one of these two action ids as the tab-cycling action.
        /// </summary>
        [ActionIdProperty(typeof(RewiredConsts.Action))] public int ToggleTabDownAction = 6;
        [ActionIdProperty(typeof(RewiredConsts.Action))] public int ToggleTabDownAlternativeAction = 6;

        public Image BackgroundImage;
        public Transform ContentParent;
        
        public System.Collections.Generic.List<TabSettings> Tabs;
        public ExposedButton CloseButton;
        
        public Image ToggleTabDownActionImage;
        
        private TabSettings _selectedTab;
        /// <summary>
        /// Mirrors the position of _selectedTab in Tabs and is where cycling starts.
        /// </summary>
        private int _selectedTabIndex;
        
        private bool _isShown;
        private bool _closeButtonClicked;
        private int _toggleAction;

        public void Init(bool alternativeAction)
        {
            _toggleAction = alternativeAction ? ToggleTabDownAlternativeAction : ToggleTabDownAction;

            Runtime.Instance.MouseToolTip.Hide();

            gameObject.SetActive(true);

            CloseButton.gameObject.SetActive(false);

            // Earlier content is destroyed before the slots are reset.
            Cleanup();

            foreach (TabSettings tab in Tabs)
            {
                tab.IsSelected = false;
                tab.IsActive = false;

                tab.TabButton.gameObject.SetActive(false);
                tab.ButtonBackground.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Fills the first inactive slot. When every slot is active, the content is neither placed
        /// nor hidden. With select true, the tab becomes current and sets the background; otherwise
        /// its content starts hidden.
        /// </summary>
        public void AddTab(TabbedPopupWindowContent content, bool select = true)
        {
            TabSettings freeTab = Tabs.FirstOrDefault(t => !t.IsActive);

            if (freeTab != null)
            {
                freeTab.Init(content);

                freeTab.IsSelected = select;

                if (select)
                {
                    _selectedTab = freeTab;
                    _selectedTabIndex = Tabs.IndexOf(freeTab);
                }
                
                if (select)
                {
                    content.gameObject.SetActive(true);

                    BackgroundImage.sprite = freeTab.BackgroundSprite;
                }
                else
                {
                    content.gameObject.SetActive(false);
                }
            }
        }

        public IEnumerator ShowAndWait(bool hasCloseButton = false)
        {
            _closeButtonClicked = false;

            CloseButton.gameObject.SetActive(hasCloseButton);

            Show(true);

            // Inactive slots count as finished, so with no tabs added only the close-button
            // condition can keep the loop running.
            while (!Tabs.All(t => !t.IsActive || t.Content.HasFinished()) || (hasCloseButton && !_closeButtonClicked))
                yield return true;

            Show(false);

            // Content is destroyed after hiding, so tabs must be added again before the next
            // showing.
            Cleanup();
        }

        /// <summary>
        /// Resets every slot to inactive and unselected and destroys its content, leaving index 0
        /// and no selected tab.
        /// </summary>
        private void Cleanup()
        {
            foreach (TabSettings tab in Tabs)
            {
                tab.IsSelected = false;

                if (tab.Content != null)
                    Destroy(tab.Content.gameObject);

                tab.IsActive = false;
                tab.TabButton.gameObject.SetActive(false);
            }

            _selectedTabIndex = 0;
            _selectedTab = null;
        }

        public void Update()
        {
            UpdateNavigation();

            if (CloseButton.Clicked())
            {
                _closeButtonClicked = true;
            }
            
            // Only the first clicked tab is selected in a frame.
            foreach (TabSettings tabSettings in Tabs)
            {
                if (tabSettings.TabButton.Clicked())
                {
                    SetSelectedTab(tabSettings);
                    break;
                }
            }
     
            // Every frame, each content's visibility is forced to its IsSelected flag and each tab
            // button's to its IsActive flag.
            foreach (TabSettings tab in Tabs)
            {
                if (tab.Content != null)
                    tab.Content.Show(tab.IsSelected);

                tab.TabButton.gameObject.SetActive(tab.IsActive);
            }

            TabSettings lastTab = Tabs.LastOrDefault(t => t.IsActive);
            if (lastTab != null)
            {
                // The cycling glyph sits 100 units below the last active tab button.
                ToggleTabDownActionImage.transform.localPosition = lastTab.TabButton.transform.localPosition - new Vector3(0, 100, 0);
            }
        }

        /// <summary>
        /// Reselecting the current tab does nothing. Otherwise the background, selection flags and
        /// content visibility are switched and the new index is stored.
        /// </summary>
        private void SetSelectedTab(TabSettings tab)
        {
            if (_selectedTab == tab)
                return;

            BackgroundImage.sprite = tab.BackgroundSprite;

            tab.IsSelected = true;

            if (_selectedTab != null)
            {
                _selectedTab.IsSelected = false;
                _selectedTab.Content.Show(false);
            }

            tab.Content.Show(true);

            _selectedTab = tab;
            _selectedTabIndex = Tabs.IndexOf(_selectedTab);
        }

        private void SetSelectedTab(int index)
        {
            TabSettings tab = Tabs[index];

            SetSelectedTab(tab);
        }

        public void OnLayerSelected()
        {
            if (_selectedTab != null)
                _selectedTab.Content.OnLayerSelected();
        }
        
        private void UpdateNavigation()
        {
            if (ReInput.players.GetPlayer(0).GetButtonUp(_toggleAction))
            {
                // Cycles forward on button release, wrapping to 0 past the end or when the next
                // slot is unused. Example: slots 0 and 1 active of 3, at 1 the next slot 2 is
                // inactive, so it goes back to 0.
                int newIndex = _selectedTabIndex + 1;
                if (newIndex > Tabs.Count - 1)
                    newIndex = 0;
                else
                {
                    if (!Tabs[newIndex].IsActive)
                    {
                        newIndex = 0;
                    }
                }
                    
                SetSelectedTab(newIndex);
            }

            if (Runtime.Instance != null)
            {
                // The glyph is shown only when more than one tab is active and a glyph exists for
                // the current scheme.
                if (Tabs.Count(t => t.IsActive) > 1)
                {
                    Sprite buttonGlyph = Runtime.Instance.GetButtonGlyph(_toggleAction);
                    ToggleTabDownActionImage.enabled = buttonGlyph != null;
                    ToggleTabDownActionImage.sprite = buttonGlyph;
                }
                else
                {
                    ToggleTabDownActionImage.enabled = false;
                }
            }
        }
        
        public void Show(bool show)
        {
            _isShown = show;
            
            gameObject.SetActive(show);
        }

        public bool IsShown()
        {
            return _isShown;
        }
    }

    /// <summary>
    /// One tab slot set up in the inspector. Init binds content, copies its icon to the button
    /// image, and marks the slot active with its background shown, while TabbedPopupWindow.Update
    /// turns the button itself on.
    /// </summary>
    [System.Serializable]
    public class TabSettings
    {
        public Sprite BackgroundSprite;
        public ExposedButton TabButton;
        
        [NotNull]
        public Image ButtonSprite;
        
        public GameObject ButtonBackground;

        internal TabbedPopupWindowContent Content;
        internal bool IsSelected;
        internal bool IsActive;

        public void Init(TabbedPopupWindowContent content)
        {
            ButtonSprite.sprite = content.Sprite;
            Content = content;
            IsActive = true;
            
            ButtonBackground.gameObject.SetActive(true);
        }
    }
}
