using UnityEngine;

/// <summary>
/// Base of the controller of the loaded scene (the map or a battle); Game.SceneController holds
/// the current one.
/// </summary>
public class SceneController : MonoBehaviour
{
}
