/*
 * Checks for and opens the URL in PlatformConstants.DeeplinkDA through the iOS plugin; other
 * platforms get false or an exception.
 */
using System;
using UnityEngine;

public class DeeplinksManager
{
	private DeeplinksManager()
	{
	}

	private static DeeplinksManager instance = new DeeplinksManager();
	public static DeeplinksManager Instance
	{
		get { return instance; }
	}

	/// <summary>
	/// False on every non-iOS platform, so checking it first keeps callers out of the exception in
	/// OpenDeadahead.
	/// </summary>
	public bool CanOpenDeadahead
	{
		get
		{
			switch (Application.platform)
			{
			case RuntimePlatform.IPhonePlayer:
				return Plugins.IOSUIApplication.Instance.CanOpenUrl(PlatformConstants.DeeplinkDA);

			default:
				return false;
			}
		}
	}

	public void OpenDeadahead()
	{
		switch (Application.platform)
		{
		case RuntimePlatform.IPhonePlayer:
		{
			// Logged before OpenUrl, so the event is already recorded if the open call throws.
			Analytics.Instance.LogEventOpenDA();

			Plugins.IOSUIApplication.Instance.OpenUrl(PlatformConstants.DeeplinkDA);
		}
		break;

		default:
		{
			throw new Exception("DeeplinksManager.OpenDeadahead() unavailable on: " + Application.platform);
		}
		}
	}
}
