using UnityEngine;

/// <summary>
/// A set of sprites looked up by name. The art is missing, so each is a blank placeholder with
/// that name.
/// </summary>
public class SpriteHolder : MonoBehaviour
{
    public Sprite GetSprite(string name)
    {
        return new Sprite { name = name };
    }
}
