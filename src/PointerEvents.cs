using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Press and release of a UI element, raised by the event system.
/// </summary>
public class PointerEvents : MonoBehaviour
{
    public UnityEvent<PointerEventData> PointerDown = new UnityEvent<PointerEventData>();
    public UnityEvent<PointerEventData> PointerUp = new UnityEvent<PointerEventData>();
}
