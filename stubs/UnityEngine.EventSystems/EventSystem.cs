// Stand-in for the engine's UI event system (UnityEngine.EventSystems): UIBehaviour, EventSystem, event data and handler interfaces.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public interface ISelectHandler : IEventSystemHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    public interface IDeselectHandler : IEventSystemHandler
    {
        void OnDeselect(BaseEventData eventData);
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system passed in is ignored in this stub; Unity's BaseEventData keeps it, so
        /// its data can reach the current input module and the selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2,
        }

        public PointerEventData(EventSystem eventSystem)
            : base(eventSystem)
        {
        }

        /// <summary>
        /// In this stub the event data carries only the button; Unity's PointerEventData also
        /// carries the pointer position, the press and click targets and the click count.
        /// </summary>
        public InputButton button { get; set; }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public abstract class BaseInputModule : UIBehaviour
    {
    }

    /// <summary>
    /// Keeps the selected object and sends events to handlers as the engine's ExecuteEvents does: only to
    /// active and enabled components; pointer presses and clicks go to the first object up the hierarchy
    /// that handles them. Click/Hover are the stand-in's entry points for the player's commands.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> _systems = new List<EventSystem>();
        private readonly List<GameObject> _hovered = new List<GameObject>();
        private bool _selecting;

        public static EventSystem current
        {
            get => _systems.Count > 0 ? _systems[0] : null;
            set
            {
                _systems.Remove(value);
                _systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject { get; private set; }

        /// <summary>
        /// This stub looks for the first active and enabled input module on this object each time
        /// it is read; Unity returns the module its own update last activated.
        /// </summary>
        public BaseInputModule currentInputModule => GetComponents<BaseInputModule>().FirstOrDefault(m => m.isActiveAndEnabled);

        protected override void OnEnable()
        {
            _systems.Add(this);
        }

        protected override void OnDisable()
        {
            _systems.Remove(this);
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            _selecting = true;
            if (selected != currentSelectedGameObject)
            {
                Execute<IDeselectHandler>(currentSelectedGameObject, h => h.OnDeselect(pointer));
                currentSelectedGameObject = selected;
                Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
            }
            _selecting = false;
        }

        /// <summary>Stand-in: a left mouse click on target (the pointer moves there first).</summary>
        public void Click(GameObject target)
        {
            Hover(target);
            PointerEventData data = new PointerEventData(this) { button = PointerEventData.InputButton.Left };
            if (Handler<ISelectHandler>(target) != currentSelectedGameObject)
            {
                SetSelectedGameObject(null, data);
            }
            GameObject pressed = Handler<IPointerDownHandler>(target);
            Execute<IPointerDownHandler>(pressed, h => h.OnPointerDown(data));
            Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            // The click goes to the click handler over which the press began, whichever object took the press.
            Execute<IPointerClickHandler>(Handler<IPointerClickHandler>(target), h => h.OnPointerClick(data));
        }

        /// <summary>Stand-in: the pointer moves onto target (null: off every object); exit and enter go to the objects it leaves and enters up to their common parent.</summary>
        public void Hover(GameObject target)
        {
            PointerEventData data = new PointerEventData(this) { button = PointerEventData.InputButton.Left };
            List<GameObject> chain = new List<GameObject>();
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                chain.Add(t.gameObject);
            }
            foreach (GameObject left in _hovered.Where(g => !chain.Contains(g)).ToArray())
            {
                Execute<IPointerExitHandler>(left, h => h.OnPointerExit(data));
            }
            foreach (GameObject entered in chain.Where(g => !_hovered.Contains(g)).ToArray())
            {
                Execute<IPointerEnterHandler>(entered, h => h.OnPointerEnter(data));
            }
            _hovered.Clear();
            _hovered.AddRange(chain);
        }

        private static bool CanReceive(Component c) => c is not Behaviour b || b.isActiveAndEnabled;

        /// <summary>The first object from target up its parents with an active handler of T.</summary>
        private static GameObject Handler<T>(GameObject target)
        {
            for (Transform t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                if (t.gameObject.GetComponents<T>().OfType<Component>().Any(CanReceive))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static void Execute<T>(GameObject target, Action<T> call)
        {
            if (target == null)
            {
                return;
            }
            foreach (T handler in target.GetComponents<T>())
            {
                if (handler is Component c && CanReceive(c))
                {
                    try
                    {
                        call(handler);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
