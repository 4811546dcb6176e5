// Stand-in for Unity's UnityEngine.EventSystems: the current EventSystem with its selection, event data and handler interfaces.
namespace UnityEngine.EventSystems
{
    /// <summary>Holds the selected object; selecting sends OnDeselect/OnSelect to the handlers involved.</summary>
    public partial class EventSystem : MonoBehaviour
    {
        [System.NonSerialized] private GameObject _selected;

        public static EventSystem current { get; set; }

        public GameObject currentSelectedGameObject => _selected;

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == _selected)
            {
                return;
            }
            GameObject previous = _selected;
            _selected = selected;
            var data = new BaseEventData(this);
            if (previous != null)
            {
                foreach (IDeselectHandler handler in previous.GetComponents<IDeselectHandler>())
                {
                    handler.OnDeselect(data);
                }
            }
            if (selected != null)
            {
                foreach (ISelectHandler handler in selected.GetComponents<ISelectHandler>())
                {
                    handler.OnSelect(data);
                }
            }
        }

        protected virtual void OnEnable()
        {
            current = this;
        }

        protected virtual void OnDisable()
        {
            if (current == this)
            {
                current = null;
            }
        }
    }

    /// <summary>Data sent with an event.</summary>
    public partial class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>Data sent with a pointer event.</summary>
    public partial class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }

    /// <summary>Receives the pointer entering the object.</summary>
    public partial interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    /// <summary>Receives the pointer leaving the object.</summary>
    public partial interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    /// <summary>Receives a click on the object.</summary>
    public partial interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    /// <summary>Receives the object becoming selected.</summary>
    public partial interface ISelectHandler
    {
        void OnSelect(BaseEventData eventData);
    }

    /// <summary>Receives the object losing the selection.</summary>
    public partial interface IDeselectHandler
    {
        void OnDeselect(BaseEventData eventData);
    }
}
