/*
 * Loads weighted tips from config and, for a given context, returns the key of one tip drawn at
 * random by weight. Each config entry reaches LoadItem, is parsed into a TipInfo and kept in
 * allTips. GetTipId filters by context and leaves the weighted draw to DropManager.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class TipsManager : CommonReader {
	#region inner classes
	public class TipInfo {
		public TipInfo() {
		}
		
		// properties
		public int		Id		{get; set;}
		public int		Level	{get; set;}
		public int		Weight	{get; set;}
		public string	Context	{get; set;}
	}
	#endregion

	private static TipsManager inst = new TipsManager();
	public static TipsManager Instance {
		get { return inst; }
	}

	// all relevant tips
	private List<TipInfo> allTips;

	private TipsManager() : base("tip_") {
		allTips = new List<TipInfo> ();
	}

	/// <summary>
	/// Returns null when tips are disabled or no tip matches the context; otherwise returns "tip."
	/// plus the id of the drawn tip, for example "tip.12".
	/// </summary>
	public string GetTipId(string context) {
		// disable tips if setting off
		if (!Settings.Instance.LocalSave.IsTipsEnabled) {
			return null;
		}
		
		// get relevant tips
		var relevant = (from tip in allTips where (tip.Context == context) select tip).ToArray();

		// no relevant tips found
		if (relevant.Length == 0) {
			return null;
		}

		// create pair list for using drop manager
		List<Pair<int, TipInfo>> tipPairs = new List<Pair<int, TipInfo>>();
		foreach (TipInfo tip in relevant) {
			tipPairs.Add(new Pair<int, TipInfo>(tip.Weight, tip));
		}

		// get tip
		return "tip." + DropManager.GenerateDrop(tipPairs.Count, 
			i => tipPairs[i].Elem2.Id,
			i => tipPairs[i].Elem1);
	}

	public override void ClearLoadedItems () {
		allTips.Clear ();
	}

	/// <summary>
	/// The id is the text after the first underscore, so "tip_12" gives 12; a non-numeric segment
	/// makes the conversion throw.
	/// </summary>
	public override bool LoadItem (string unparsedKey, object value) {
		// retrieve data object
		var data = (Dictionary<string, object>)value;
		// retrieve tip id
		string[] sep = unparsedKey.Split(new char[] { '_' });

		TipInfo info = new TipInfo ();
		info.Id = System.Convert.ToInt32 (sep [1]);
		if (ParseJson2Tip (info, data)) {
			allTips.Add(info);
			return true;
		}

		return false;
	}

	// parse json into new tip object
	private bool ParseJson2Tip(TipInfo info, Dictionary<string,object> dict) {
		try {
			info.Level		= System.Convert.ToInt32(dict ["level"]);
			info.Weight		= System.Convert.ToInt32(dict ["probability"]);
			info.Context	= dict["context"].ToString();
		} catch (KeyNotFoundException) {
			return false;
		}
		return true;
	}
}
