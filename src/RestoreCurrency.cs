/*
 * A cooldown timer that grants a fixed amount of one currency through MoneyManager once the
 * cooldown has passed since the last claim. Config values arrive once through SetupConfigValues,
 * and a second call throws. Only the last claim time is saved, to the server saver.
 */
using System;
using UnityEngine;

public class RestoreCurrency
{
	private DateTime lastClaimTime;
	private TimeSpan? cooldown;
	private int? restoreAmount;

	public InGameCurrencies Currency { get; private set; }

	private string GetPrefix()
	{
		return "RestoreCurrency." + Currency + ".";
	}

	public void Init(InGameCurrencies currency)
	{
		Currency = currency;
		Clear();
	}

	public void Clear()
	{
		cooldown = null;
		restoreAmount = null;
	}

	public void Save(SaveGame.ISaver saverLocal, SaveGame.ISaver saverServer)
	{
		saverServer.SaveItem(GetPrefix() + "lastClaimTime", lastClaimTime);
	}

	public void Load(SaveGame.ILoader loaderLocal, SaveGame.ILoader loaderServer)
	{
		// Without a saved time, the claim time defaults to now, so a new player waits a full
		// cooldown.
		lastClaimTime = loaderServer.LoadItem(GetPrefix() + "lastClaimTime", ConfigAndDateLoader.Instance.NTPBasedDate);
	}

	public void SetupConfigValues(TimeSpan cooldown, int restoreAmount)
	{
		if (this.cooldown != null)
			throw new Exception("RestoreCurrency. SetupConfigValues already performed for: " + Currency);

		this.cooldown = cooldown;
		this.restoreAmount = restoreAmount;
	}

	public bool IsReadyToClaim()
	{
		// Adding a null cooldown gives null, so nothing is ready before SetupConfigValues.
		// Example: a claim at 10:00 with a 4-hour cooldown is ready from 14:00.
		DateTime? startTime = lastClaimTime + cooldown;
		return startTime != null && startTime <= ConfigAndDateLoader.Instance.NTPBasedDate;
	}

	/// <summary>
	/// At 13:00 in the example above, 1 hour is left; once ready, the result is zero rather than
	/// negative.
	/// </summary>
	public TimeSpan GetTimeLeft()
	{
		if (IsReadyToClaim())
			return TimeSpan.Zero;
		else
			return lastClaimTime + cooldown.Value - ConfigAndDateLoader.Instance.NTPBasedDate;
	}

	public void TryClaim()
	{
		if (!IsReadyToClaim())
			return;

        lastClaimTime = ConfigAndDateLoader.Instance.NTPBasedDate;
		MoneyManager.Instance.AddCurrency(Currency, restoreAmount.Value);
	}
}
