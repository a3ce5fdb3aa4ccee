using UnityEngine;

/// <summary>
/// A mission of the shipped config and the extra car placed in it (Position zero: none).
/// </summary>
public class MissionInfo
{
    public class ExtraCar
    {
        public ExtraCar(string name, Vector3 position)
        {
            Name = name;
            Position = position;
        }

        public string Name { get; private set; }
        public Vector3 Position { get; private set; }
    }

    public MissionInfo(int id, ExtraCar extraCarInfo)
    {
        Id = id;
        ExtraCarInfo = extraCarInfo;
    }

    public int Id { get; private set; }
    public ExtraCar ExtraCarInfo { get; private set; }
}
