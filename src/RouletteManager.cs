/*
 * Holds the roulette's configured rewards and video-attempt limits, picks the next winning reward
 * and turns it into a wheel angle, and tracks spent video attempts against a restore cooldown.
 * Init subscribes to the config loader; LoadItems reads the dictionary, after which ConfigLoaded
 * parses each reward string. Attempts and the chosen reward are written to and read from the
 * server saver. CleanupBeforeOnLoad resets them first, so absent keys fall back to defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RouletteManager : CommonReader, SaveGame.ISaveable
{
	private static RouletteManager instance = new RouletteManager("roulette_");
	public static RouletteManager Instance
	{
		get { return instance; }
	}

	public const int UndefinedID = -1;
	public const AdManager.Zone VideoZone = AdManager.Zone.GetSpinsRoulette;

	public event Action AvailableAttemptsChanged = () => { };
	public event Action CentralRewardFlyingComplete = () => { };
	public event Action VideoButtonRewardFlyingComplete = () => { };

    RouletteManager(string itemPrefix) : base(itemPrefix)
    {
	}

	class ConfigRewardData
	{
		public int ID { get; set; }
		public string RewardUnparsed { get; set; }
		public int Weight { get; set; }
		public QuestReward Reward { get; set; }
	}

	List<ConfigRewardData> RewardsConfig { get; set; }

	public int NextWinRewardID { get; private set; }

	public int AvailableAttempts { get { return VideoAttemptsMax - VideoAttemptsWasted; } }

	string VideoRewardUnparsed { get; set; }

	float NextWinRewardRandomDelta { get; set; }

	int VideoAttemptsMax { get; set; }
	TimeSpan VideoRestoreCooldown  { get; set; }
	DateTime? VideoRestoreStart { get; set; }
	int VideoAttemptsWasted { get; set; }


	public void Init()
	{
		RewardsConfig = new List<ConfigRewardData>();

		ConfigAndDateLoader.Instance.Loaded += ConfigLoaded;
        ConfigAndDateLoader.Instance.NTPDateChanged += OnDateChanged;
    }

    /// <summary>
    /// The cooldown starts at the first spent attempt only, and later spends do not restart it.
    /// With a 4-hour cooldown, attempts spent at hour 0 and hour 2 both return at hour 4.
    /// </summary>
    public void IncrementVideoAttempts()
    {
		VideoAttemptsWasted++;
		if (!VideoRestoreStart.HasValue)
			VideoRestoreStart = ConfigAndDateLoader.Instance.NTPBasedDate;

		AvailableAttemptsChanged();
	}

    void OnDateChanged(DateTime now)
    {
		if (!VideoRestoreStart.HasValue)
			return;

		if (VideoAttemptsWasted == 0)
			return;

		// All attempts return at once, and the cooldown clears until the next spend.
		if (VideoRestoreStart.Value + VideoRestoreCooldown <= now)
        {
			VideoRestoreStart = null;
			VideoAttemptsWasted = 0;
			AvailableAttemptsChanged();
		}
	}

	public QuestReward ParseVideoReward()
    {
		return QuestReward.Parse(VideoRewardUnparsed);
    }

	void ConfigLoaded()
	{
		ParseVideoReward();
	
		foreach (var r in RewardsConfig)
			r.Reward = QuestReward.Parse(r.RewardUnparsed);
	}

	public override void ClearLoadedItems()
	{
		RewardsConfig.Clear();
	}

	public override bool LoadItems(Dictionary<string, object> dict)
	{
		VideoRewardUnparsed = dict["Roulette_Video_Reward"].ToString();
		VideoAttemptsMax = Convert.ToInt32(dict["Roulette_Video_Attempts"].ToString());
		VideoRestoreCooldown = TimeUtils.ParseInvariant(dict["Roulette_Video_RestoreCooldown"].ToString());

		int rewardIndex = 1;
		// Reads rouletteReward_1, rouletteReward_2 and so on until a key is missing, so a gap in
		// the numbering ends the list; each entry's ID is its 1-based number.
		while (true)
		{
			var valuesReward = GetValues(dict, "rouletteReward_" + rewardIndex, false);
			if (valuesReward == null)
				break; // no such reward found

			var rewardData = new ConfigRewardData();
			rewardData.ID = rewardIndex;
			rewardData.RewardUnparsed = valuesReward["Reward"].ToString();
			rewardData.Weight = Convert.ToInt32(valuesReward["Weight"].ToString());
			RewardsConfig.Add(rewardData);

			rewardIndex++;
		}

		// Each wheel segment needs exactly one reward entry.
		if (RewardsConfig.Count != RouletteController.SegmentsCount)
			throw new Exception("RouletteManager. RewardsConfig.Count != " + RouletteController.SegmentsCount);

		return true;
	}

	void SaveGame.ISaveable.CleanupBeforeOnLoad()
	{
		ClearNextReward();
		VideoRestoreStart = null;
		VideoAttemptsWasted = 0;
	}

	void SaveGame.ISaveable.OnLoad(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		NextWinRewardID = loaderServer.LoadItem("RouletteManager.NextWinRewardID", UndefinedID);
		NextWinRewardRandomDelta = loaderServer.LoadItem("RouletteManager.NextWinRewardRandomDelta", 0f);
		DateTime resultDate;
		// VideoRestoreStart is only set when the key was stored; OnSave writes it only while a
		// cooldown runs.
		if (loaderServer.LoadItem("RouletteManager.VideoRestoreStart", out resultDate, DateTime.MinValue))
			VideoRestoreStart = resultDate;

		VideoAttemptsWasted = loaderServer.LoadItem("RouletteManager.VideoAttemptsWasted", 0);
	}

	void SaveGame.ISaveable.OnSave(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		saverServer.SaveItem("RouletteManager.NextWinRewardID", NextWinRewardID);
		saverServer.SaveItem("RouletteManager.NextWinRewardRandomDelta", NextWinRewardRandomDelta);

		if (VideoRestoreStart.HasValue)
			saverServer.SaveItem("RouletteManager.VideoRestoreStart", VideoRestoreStart.Value);

		if (VideoAttemptsWasted != 0)
			saverServer.SaveItem("RouletteManager.VideoAttemptsWasted", VideoAttemptsWasted);
	}

	/// <summary>
	/// Stores the ID that DropManager.GenerateDrop returns from the entries' IDs and weights, plus
	/// a fresh random landing offset; both are saved with the game.
	/// </summary>
	public void SelectNextReward()
	{
		NextWinRewardID = DropManager.GenerateDrop(
			RewardsConfig.Count,
			(i) => RewardsConfig[i].ID,
			(i) => RewardsConfig[i].Weight
		);

		// The offset moves the stop point within the segment; with 12 segments of 30 degrees it
		// stays under half a segment either way.
		NextWinRewardRandomDelta = UnityEngine.Random.Range(-13f, 13f);
	}

	public void ClearNextReward()
	{
		NextWinRewardID = UndefinedID;
		NextWinRewardRandomDelta = 0;
	}

	public float GetDestinationAngleForNextReward(int fullRotationsCount)
	{
		// Winning segment calculation.
		// Id is segment ClockwiseID set in the Inspector.
		int turns = RouletteController.SegmentsCount - NextWinRewardID;
		// Example with 12 segments: reward ID 3 and 5 full rotations give turns 9 and 69 segment
		// steps, so 69 * 30 = 2070 degrees, plus DefaultRotation and the random offset.
		int currentSegmentTurns = fullRotationsCount * RouletteController.SegmentsCount + turns;

		// a single tick segment area is 30 degrees.
		float predifindedRotationAngle = 360f / RouletteController.SegmentsCount;

		float result = (currentSegmentTurns * predifindedRotationAngle) + RouletteController.DefaultRotation;

		// random value
		result += NextWinRewardRandomDelta;
		return result;
	}

	public IEnumerable<QuestReward> GetRewards()
	{
		return RewardsConfig.Select(c => c.Reward);
	}

	public void RaiseControllerRewardFlyingComplete()
	{
		CentralRewardFlyingComplete();
	}

	public void RaiseVideoButtonRewardFlyingComplete()
	{
		VideoButtonRewardFlyingComplete();
	}
}
