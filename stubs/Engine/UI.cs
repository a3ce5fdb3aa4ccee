// Stand-in for the Unity engine's UI, events and event-system types (not the engine's code): nothing is drawn; callers raise events by invoking them.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void RemoveListener(UnityAction call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke()
        {
            foreach (var call in calls.ToArray()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.Remove(call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg0)
        {
            foreach (var call in calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public Camera pressEventCamera { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
        /// <summary>
        /// This does nothing here; the engine resizes the rect to the sprite's size.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class RawImage : Graphic { }

    public class Text : Graphic
    {
        public virtual string text { get; set; } = "";
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Toggle : MonoBehaviour
    {
        /// <summary>
        /// Setting isOn raises no value-changed event here, unlike the engine's Toggle.
        /// </summary>
        public bool isOn { get; set; }
    }

    /// <summary>
    /// These layout groups are empty, so children are never arranged as the engine would arrange
    /// them.
    /// </summary>
    public class HorizontalLayoutGroup : MonoBehaviour { }
    public class VerticalLayoutGroup : MonoBehaviour { }
    public class GridLayoutGroup : MonoBehaviour { }
    public class LayoutElement : MonoBehaviour { }
}
