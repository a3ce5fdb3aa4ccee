using UnityEngine;

/// <summary>
/// Moves its object to one of the preset local positions.
/// </summary>
public class PositionChanger : MonoBehaviour
{
    [SerializeField] private Vector3[] positions = new Vector3[0];

    private int positionIndex;

    public int PositionIndex
    {
        get { return positionIndex; }
        set
        {
            positionIndex = value;
            if (value < positions.Length)
            {
                transform.localPosition = positions[value];
            }
        }
    }
}
