using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Hands the event system's drag calls on this object to listeners.
/// </summary>
public class DragEvents : MonoBehaviour
{
    public UnityEvent<PointerEventData> BeginDrag { get; } = new UnityEvent<PointerEventData>();
    public UnityEvent<PointerEventData> Drag { get; } = new UnityEvent<PointerEventData>();
    public UnityEvent<PointerEventData> EndDrag { get; } = new UnityEvent<PointerEventData>();
}
