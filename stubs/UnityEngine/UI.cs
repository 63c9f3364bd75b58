// Stand-in for UnityEngine.UI: components as plain state. Clicks, toggles and drags reach them
// through the EventSystem stand-in (EventSystems.cs).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract partial class Graphic : UIBehaviour, IRequiresRectTransform
    {
        [SerializeField] Color graphicColor = Color.white;
        [SerializeField] Material graphicMaterial;
        [SerializeField] bool graphicRaycastTarget = true;
        public Color color { get => graphicColor; set => graphicColor = value; }
        public Material material { get => graphicMaterial; set => graphicMaterial = value; }
        public bool raycastTarget { get => graphicRaycastTarget; set => graphicRaycastTarget = value; }
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite imageSprite;
        [SerializeField] float imageFillAmount = 1f;
        public Sprite sprite { get => imageSprite; set => imageSprite = value; }
        public float fillAmount { get => imageFillAmount; set => imageFillAmount = Mathf.Clamp01(value); }

        /// <summary>Sizes the rect to the sprite's pixel size.</summary>
        public void SetNativeSize()
        {
            if (imageSprite != null) rectTransform.sizeDelta = imageSprite.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture rawTexture;
        public Texture texture { get => rawTexture; set => rawTexture = value; }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string textValue = "";
        public string text { get => textValue; set => textValue = value ?? ""; }
    }

    public partial class Selectable : UIBehaviour, IRequiresRectTransform, IPointerDownHandler
    {
        [SerializeField] bool selectableInteractable = true;
        public bool interactable { get => selectableInteractable; set => selectableInteractable = value; }
        public bool IsInteractable() => selectableInteractable;
        public void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, null);
        }

        /// <summary>A press selects it (its pressed look is not drawn).</summary>
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
    }

    public partial class Button : Selectable, IPointerClickHandler
    {
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) buttonOnClick.Invoke();
        }

        public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent buttonOnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => buttonOnClick; set => buttonOnClick = value; }
    }

    public partial class Toggle : Selectable, IPointerClickHandler
    {
        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }

        public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] ToggleEvent toggleOnValueChanged = new ToggleEvent();
        [SerializeField] bool toggleIsOn;
        ToggleGroup toggleGroup;
        public ToggleEvent onValueChanged { get => toggleOnValueChanged; set => toggleOnValueChanged = value; }

        /// <summary>The group it belongs to: one toggle of a group is on at a time.</summary>
        public ToggleGroup group
        {
            get => toggleGroup;
            set
            {
                toggleGroup?.toggles.Remove(this);
                toggleGroup = value;
                toggleGroup?.toggles.Add(this);
            }
        }

        /// <summary>
        /// Setting a new value raises onValueChanged, as in Unity. In a group, switching one on
        /// switches the others off first, and the one that is on stays on.
        /// </summary>
        public bool isOn
        {
            get => toggleIsOn;
            set
            {
                if (!value && toggleGroup != null && !toggleGroup.toggles.Exists(t => t != this && t.isOn)) return;
                if (toggleIsOn == value) return;
                toggleIsOn = value;
                if (value && toggleGroup != null) foreach (var other in toggleGroup.toggles.ToArray()) if (other != this) other.isOn = false;
                toggleOnValueChanged.Invoke(value);
            }
        }
    }

    /// <summary>Keeps one of its toggles on at a time (allowSwitchOff stays false, as the scene leaves it).</summary>
    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
    }

    public class InputField : Selectable
    {
        [SerializeField] string inputText = "";
        public string text { get => inputText; set => inputText = value ?? ""; }
    }

    public class ScrollRect : UIBehaviour, IRequiresRectTransform
    {
        [SerializeField] RectTransform scrollContent;
        [SerializeField] RectTransform scrollViewport;
        [SerializeField] Vector2 scrollNormalizedPosition;
        public RectTransform content { get => scrollContent; set => scrollContent = value; }
        public RectTransform viewport { get => scrollViewport; set => scrollViewport = value; }
        public Vector2 normalizedPosition { get => scrollNormalizedPosition; set => scrollNormalizedPosition = value; }
    }

    /// <summary>
    /// Places its active children one after another, the first at its own origin and each next one
    /// the child before's size and the spacing further on; the layout is rebuilt at the end of each
    /// frame, before it is drawn.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : UIBehaviour, IRequiresRectTransform
    {
        [SerializeField] float layoutSpacing;
        public float spacing { get => layoutSpacing; set => layoutSpacing = value; }

        /// <summary>From a child to the next one, given the child's rect.</summary>
        internal abstract Vector3 Step(Rect rect);

        void LateUpdate()
        {
            var at = Vector3.zero;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf) continue;
                child.localPosition = at;
                at += Step(((RectTransform)child).rect);
            }
        }
    }

    /// <summary>Stacks its rows downwards, each its height and the spacing below the one before.</summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override Vector3 Step(Rect rect) => new Vector3(0, -(rect.height + spacing), 0);
    }

    /// <summary>Lines its children up rightwards, each its width and the spacing right of the one before.</summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override Vector3 Step(Rect rect) => new Vector3(rect.width + spacing, 0, 0);
    }

    public class Shadow : UIBehaviour
    {
        [SerializeField] Color shadowEffectColor = new Color(0, 0, 0, 0.5f);
        public Color effectColor { get => shadowEffectColor; set => shadowEffectColor = value; }
    }

    public class Outline : Shadow { }

    public class CanvasScaler : UIBehaviour { }
}
