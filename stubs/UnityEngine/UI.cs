// Stand-in for the Unity engine API (not Unity's code): uGUI graphics and input field, event system, TextMeshPro text.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class UIBehaviour : MonoBehaviour { }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem instance;

        // Created on demand: the placeholder scene has no EventSystem object of its own.
        public static EventSystem current
        {
            get
            {
                if (instance == null)
                    instance = new GameObject("EventSystem").AddComponent<EventSystem>();
                return instance;
            }
            set { instance = value; }
        }

        GameObject selected;
        public GameObject currentSelectedGameObject => selected;
        public void SetSelectedGameObject(GameObject selected) => this.selected = selected;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class Graphic : UIBehaviour
    {
        /// <summary>
        /// While no material is set, Unity's getter gives the shared default material, whereas this
        /// stub makes and keeps a new material for each graphic.
        /// </summary>
        Material mat;
        public Color color { get; set; } = Color.white;

        // A material of its own, made on first use when none was set.
        public virtual Material material { get => mat ??= new Material((Shader)null); set => mat = value; }

        internal override bool RequiresRectTransform => true;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        internal override bool RequiresRectTransform => true;
        public virtual void Select() => EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public class InputField : Selectable
    {
        string value = "";
        public string text { get => value; set => this.value = value ?? ""; }
        public void ActivateInputField() => Select();
    }
}

namespace TMPro
{
    using UnityEngine.UI;

    public class TMP_Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
    }

    public class TextMeshProUGUI : TMP_Text { }
}
