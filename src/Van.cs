using UnityEngine;

/// <summary>
/// The van of a mission's extra car; an opened one was already looted.
/// </summary>
public class Van : MonoBehaviour
{
    public bool IsOpened { get; private set; }

    public void Init(bool isOpened, MissionInfo missionInfo)
    {
        IsOpened = isOpened;
        Debug.Log(string.Format("Van {0} at {1} of mission {2}, opened: {3}", name, transform.position, missionInfo.Id, isOpened));
    }
}
