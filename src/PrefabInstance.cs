using UnityEngine;

/// <summary>
/// Places one instance of its prefab under itself, created on first request.
/// </summary>
public class PrefabInstance : MonoBehaviour
{
    [SerializeField] private GameObject prefab;

    private Component instance;

    public T GetInstance<T>() where T : Component
    {
        if (instance == null)
        {
            var instanceObject = Instantiate(prefab, transform);
            // A blank prefab carries no component yet; it gets the one asked for.
            instance = instanceObject.GetComponent<T>();
            if (instance == null)
            {
                instance = instanceObject.AddComponent<T>();
            }
        }
        return (T)instance;
    }
}
