using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A set of prefabs looked up by name.
/// </summary>
public class PrefabsHolder : MonoBehaviour
{
    [SerializeField] private List<GameObject> prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name)
    {
        return prefabs.Find(p => p.name == name);
    }
}
