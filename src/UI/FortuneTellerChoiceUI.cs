using Gameplay;
using Gameplay.Fighters.Settings;
using Gameplay.NPCs;
using Platforms;
using UnityEngine;

namespace UI
{
    public class FortuneTellerChoiceUI : MonoBehaviour
    {
        public ChoiceButton AcceptChoice;

        public ChoiceButton DeclineChoice;

        public AnimatedCharacter Fiffy;
        public FighterSetting FiffyCharacter;
        public NPCSetting StandinNPC;
        public float StandinYPosition;
        public float StandinScale;
        public NPCSetting FiffyNPC;
        public float FiffyYPosition;
        public float FiffyScale;
        
        public ExposedButton ConfirmButton;
        private FortuneTellerUI _parent;
        
        /// <summary>
        /// True from OnEnable until the next OnLayerSelected, which then skips moving keyboard
        /// focus once.
        /// </summary>
        private bool _justBecameActive;

        public void Init(FortuneTellerUI parent)
        {
            _justBecameActive = false;
            _parent = parent;
            AcceptChoice.Init(false, CanSelect);
            DeclineChoice.Init(false, CanSelect);

            // When the player's fighter is FiffyCharacter, StandinNPC is shown with its own height
            // and scale. The x and z positions are kept.
            if (Game.Instance.Data.Fighter.Setting == FiffyCharacter)
            {
                Fiffy.transform.localPosition = new Vector3()
                {
                    x = Fiffy.transform.localPosition.x,
                    y = StandinYPosition,
                    z = Fiffy.transform.localPosition.z
                };
                Fiffy.transform.localScale = Vector3.one * StandinScale;
                Fiffy.Init(StandinNPC);
            }
            else
            {
                Fiffy.transform.localPosition = new Vector3()
                {
                    x = Fiffy.transform.localPosition.x,
                    y = FiffyYPosition,
                    z = Fiffy.transform.localPosition.z
                };
                Fiffy.transform.localScale = Vector3.one * FiffyScale;
                Fiffy.Init(FiffyNPC);
            }
            

            if (Runtime.CurrentControlScheme == EControlScheme.Gamepad)
            {
                AcceptChoice.Select();
            }
        }

        public void OnLayerSelected()
        {
            // Gamepad always moves focus. Keyboard moves it only if this is not the first call
            // since becoming active. Mouse never moves it.
            var shouldSelect = Runtime.CurrentControlScheme is EControlScheme.Gamepad || (Runtime.CurrentControlScheme == EControlScheme.Keyboard && !_justBecameActive);
            _justBecameActive = false;
            if (shouldSelect && Runtime.CurrentControlScheme != EControlScheme.Mouse)
            {
                AcceptChoice.Select();
            }
        }

        public void OnEnable()
        {
            _justBecameActive = true;
            // On gamepad this call also clears _justBecameActive.
            if (Runtime.CurrentControlScheme == EControlScheme.Gamepad)
            {
                OnLayerSelected();
            }
        }

        public void Update()
        {
            ConfirmButton.interactable = AcceptChoice.IsPicked || DeclineChoice.IsPicked;
            // The character display is shown only while this panel's layer is the current one.
            Fiffy.gameObject.SetActive(NavigationLayer.IsCurrentLayer(gameObject));

            // Position and scale are reapplied each frame, but the displayed NPC is chosen only in
            // Init.
            if (Game.Instance.Data.Fighter.Setting == FiffyCharacter)
            {
                Fiffy.transform.localPosition = new Vector3()
                {
                    x = Fiffy.transform.localPosition.x,
                    y = StandinYPosition,
                    z = Fiffy.transform.localPosition.z
                };
                Fiffy.transform.localScale = Vector3.one * StandinScale;
            }
            else
            {
                Fiffy.transform.localPosition = new Vector3()
                {
                    x = Fiffy.transform.localPosition.x,
                    y = FiffyYPosition,
                    z = Fiffy.transform.localPosition.z
                };
                Fiffy.transform.localScale = Vector3.one * FiffyScale;
            }
            
            if (ConfirmButton.Clicked())
            {
                if (AcceptChoice.IsPicked)
                {
                    // Setting MadeFortuneTokenDecision makes later FortuneTellerUI.Init calls skip
                    // this panel.
                    Game.Instance.Data.MadeFortuneTokenDecision = true;
                    Game.Instance.Data.HasFortuneTokens = true;
                    gameObject.SetActive(false);
                }
                else
                {
                    Game.Instance.Data.MadeFortuneTokenDecision = true;
                    Game.Instance.Data.HasFortuneTokens = false;
                    // Declining grants NoTokenPerk and ends the visit through the parent without
                    // showing any cards.
                    Game.Instance.Data.AddNewPerk(Runtime.Configuration.NoTokenPerk.GenerateData(), false);
                    _parent.LeaveRoom();
                }
            }
        }

        /// <summary>
        /// Clears both picks and always returns true, so the calling button starts from neither
        /// option being picked.
        /// </summary>
        public bool CanSelect(ChoiceButton button)
        {
            AcceptChoice.IsPicked = false;
            DeclineChoice.IsPicked = false;
            return true;
        }
    }
}
