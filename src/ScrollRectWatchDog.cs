using UnityEngine;

/// <summary>
/// Marks the leaderboard's scroll view; the engine's scroll rect does the scrolling.
/// </summary>
public class ScrollRectWatchDog : MonoBehaviour
{
}
