/*
 * Holds one shared table that maps each creature type to its targeting info, filled through
 * AddUnitTargetingInfo and read through GetUnitTargetingInfo.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class DataReader
{
	public DataReader()
	{
	}

	private static DataReader instance = new DataReader();

	public static DataReader GetInstance()
	{
		return instance;
	}

	Dictionary<CreatureTemplate.CreatureType, UnitTargetingInfo> unitTargetingInfos = new Dictionary<CreatureTemplate.CreatureType, UnitTargetingInfo>();

	public void AddUnitTargetingInfo(CreatureTemplate.CreatureType type, UnitTargetingInfo info)
	{
		// A second add for the same type replaces the earlier info.
		unitTargetingInfos[type] = info;
	}

	public UnitTargetingInfo GetUnitTargetingInfo(CreatureTemplate.CreatureType type)
	{
		UnitTargetingInfo unitTargetingInfo;
		// Unknown types yield UnitTargetingInfo.Empty rather than throwing.
		if (!unitTargetingInfos.TryGetValue(type, out unitTargetingInfo)) {
			unitTargetingInfo = UnitTargetingInfo.Empty;
		}
		return unitTargetingInfo;
	}
}
