/*
 * Runs a timed discount cycle in which a single current discount stays active until its expected
 * end, after which a cooldown must pass before another is chosen. Configuration arrives through
 * the CommonReader LoadItems hook as two sequences: a start sequence tried first and a random
 * sequence used after it. Progress (current discount, cooldown date, shown IDs) is persisted
 * through OnLoad and OnSave on the server saver. Init must run before LoadItems, which uses the
 * loader Init creates, and ProcessDiscounts needs the save to be loaded first. DiscountChanged
 * fires whenever a discount is created or removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Src.CSharpUtils.Fsm;
using Newtonsoft.Json.Linq;
using SaveGame;
using UnityEngine;

public class DiscountsManager : CommonReader, Discount.IManager, ISaveable {
    private static DiscountsManager instance = new DiscountsManager();

    public static DiscountsManager Instance {
        get { return DiscountsManager.instance; }
    }

    /// <summary>
    /// Non-production builds can pin the clock to a debug time taken from local settings. Otherwise
    /// the NTP-based date is used, so every timing check below goes through this property.
    /// </summary>
    public DateTime Now {
        get {
            if (!Game.IsProduction && Settings.Instance.LocalSave.IsDebugDiscounts) {
                return Settings.Instance.LocalSave.DebugDiscountsTime;
            }

            return ConfigAndDateLoader.Instance.NTPBasedDate;
        }
    }

    public string DiscountPercentText {
        get {
            if (CurrentDiscount == null) {
                throw new Exception("DiscountsManager.DiscountPercent requested then current discount is null");
            }

            return "-" + CurrentDiscount.Element.DiscountValue + "%";
        }
    }

    /// <summary>
    /// Clamped to zero when there is no discount or its end has passed, so the result is never
    /// negative; e.g. an end of 12:00 with now at 11:30 gives 30 minutes.
    /// </summary>
    public System.TimeSpan DiscountTimeleft {
        get {
            if (CurrentDiscount == null) {
                return TimeSpan.Zero;
            }

            DateTime end = CurrentDiscount.ExpectedEnd;
            if (this.Now > end) {
                return TimeSpan.Zero;
            }

            return end - this.Now;
        }
    }

    private Discount.IConfigLoader ConfigLoader { get; set; }

    public Discount.ISequence SequenceStart { get; private set; }

    public Discount.ISequence SequenceRandom { get; private set; }

    public Discount.ISavingDiscount CurrentDiscount { get; private set; }

    public List<int> ShowedDiscountsIds_All { get; private set; }

    public List<int> ShowedDiscountsIds_CurrentIteration { get; private set; }

    public DateTime? CooldownCompleteDate { get; private set; }

    /// <summary>
    /// Starts with an empty handler, so invoking it needs no null check even with no subscribers.
    /// </summary>
    public event Action DiscountChanged = () => { };

    /// <summary>
    /// The private constructor and the static field make this the single shared instance; the
    /// prefix is handed to the CommonReader base.
    /// </summary>
    private DiscountsManager() : base("discount_") {
    }

    public void Init() {
        this.ConfigLoader = new DiscountsConfigLoader();
    }

    public override void ClearLoadedItems() {
        this.SequenceStart = null;
        this.SequenceRandom = null;
    }

    public override bool LoadItems(Dictionary<string, object> dict) {
        this.SequenceStart = this.ConfigLoader.Load(dict, Discount.Sequence.Start);
        this.SequenceRandom = this.ConfigLoader.Load(dict, Discount.Sequence.Random);

        Discount.Log("Config loaded");
        return true;
    }

    /// <summary>
    /// Resets every persisted field to null, so a following OnLoad does not mix in values from a
    /// previous save.
    /// </summary>
    public void CleanupBeforeOnLoad() {
        this.CurrentDiscount = null;
        this.ShowedDiscountsIds_All = null;
        this.ShowedDiscountsIds_CurrentIteration = null;
        this.CooldownCompleteDate = null;
    }

    public void OnLoad(ILoader loaderLocal, ILoader loaderServer) {
        DateTime cooldownCompleteDate;
        // The property is assigned only when LoadItem reports success; otherwise it stays null
        // from CleanupBeforeOnLoad.
        if (loaderServer.LoadItem("DiscountManager.CooldownCompleteDate", out cooldownCompleteDate, DateTime.MinValue)) {
            Discount.Log("Loaded cooldown complete date");
            this.CooldownCompleteDate = cooldownCompleteDate;
        }

        JObject json;
        if (loaderServer.LoadItem("DiscountManager.CurrentDiscount", out json)) {
            Discount.Log("Loaded CurrentDiscount");
            this.CurrentDiscount = new DiscountSaving();
            this.CurrentDiscount.Load(json);
        }

        // A missing list defaults to an empty array, so both ID lists are non-null after loading,
        // which ProcessDiscounts, CreateDiscount and OnSave rely on.
        JArray showedDiscountsIds_All =
            loaderServer.LoadItem("DiscountManager.ShowedDiscountsIds_All", new JArray());
        this.ShowedDiscountsIds_All = showedDiscountsIds_All.ToObject<List<int>>();

        JArray showedDiscountsIds_CurrentIteration =
            loaderServer.LoadItem("DiscountManager.ShowedDiscountsIds_CurrentIteration", new JArray());
        this.ShowedDiscountsIds_CurrentIteration = showedDiscountsIds_CurrentIteration.ToObject<List<int>>();

        // With neither a cooldown nor a discount, as on a first run, MinValue makes the cooldown
        // already complete, so the next ProcessDiscounts can create a discount at once.
        if (this.CooldownCompleteDate == null && this.CurrentDiscount == null) {
            Discount.Log("Cooldown and current discount is null. Set cooldown complete as DateTime.MinValue");
            this.CooldownCompleteDate = DateTime.MinValue;
        }

        Discount.Log("Save loaded");
    }

    /// <summary>
    /// Cooldown and current discount are written only when set, which matches OnLoad treating a
    /// missing key as null. The ID lists are always written and must have been filled by OnLoad.
    /// </summary>
    public void OnSave(ISaver saverLocal, ISaver saverServer) {
        if (this.CooldownCompleteDate.HasValue) {
            saverServer.SaveItem("DiscountManager.CooldownCompleteDate", this.CooldownCompleteDate.Value);
        }

        if (this.CurrentDiscount != null) {
            saverServer.SaveItem("DiscountManager.CurrentDiscount", this.CurrentDiscount.CreateJObject());
        }

        saverServer.SaveItem("DiscountManager.ShowedDiscountsIds_All", JArray.FromObject(this.ShowedDiscountsIds_All));
        saverServer.SaveItem("DiscountManager.ShowedDiscountsIds_CurrentIteration",
            JArray.FromObject(this.ShowedDiscountsIds_CurrentIteration));
    }

    public void ProcessDiscounts() {
        if (!SaveGameService.Instance.IsLoaded) {
            throw new Exception("ProcessDiscounts(): save is not loaded");
        }

        Discount.Log("Processing discounts...");

        if (this.CurrentDiscount != null) {
            // An active discount ends processing. Once it has expired, it is removed with the
            // cooldown counted from its expected end rather than from now; e.g. an end at 10:00
            // with a 2h cooldown and now at 13:00 gives completion at 12:00, already past, so a
            // new discount can be chosen in this same call.
            bool isDiscountInProcess = this.Now < this.CurrentDiscount.ExpectedEnd;
            if (isDiscountInProcess) {
                Discount.Log("Discount in proress. Processing discounts complete.");
                return;
            }

            Discount.Log("Cooldown complete. Removing discount...");
            this.RemoveDiscountInternal(this.CurrentDiscount.ExpectedEnd, this.CurrentDiscount.OnCompleteCooldown);
        }

        // A null cooldown blocks selection. The strict comparison means a now equal to the
        // completion date still waits.
        bool isCooldownCompleted = this.CooldownCompleteDate != null && this.Now > this.CooldownCompleteDate.Value;
        if (!isCooldownCompleted) {
            Discount.Log("Cooldown in proress. Processing discounts complete.");
            return;
        }

        // Items from the start sequence are recorded only in the all-time list, never in the
        // current iteration.
        var items = this.SequenceStart.FindAvailable(this);
        var count = items.Count();
        if (count > 0) {
            var item = this.SequenceStart.SelectNext(items);
            this.CreateDiscount(item, false);
            Discount.Log("Selected discount from start sequence. Processing discounts complete.");
            return;
        }

        items = this.SequenceRandom.FindAvailable(this);
        count = items.Count();
        if (count > 0) {
            var item = this.SequenceRandom.SelectNext(items);
            this.CreateDiscount(item, true);
            Discount.Log("Selected discount from random sequence. Processing discounts complete.");
            return;
        }

        // An empty iteration list means there is nothing to reset, so the method stops instead of
        // clearing and retrying.
        if (this.ShowedDiscountsIds_CurrentIteration.Count < 1) {
            Discount.Log(
                "Nothing to show. ShowedDiscountsIds_CurrentIteration is empty. Processing discounts complete.");
            return;
        }

        Discount.Log("Nothing to show. Trying to begin new iteration...");

        // Clears the current-iteration list and retries the random sequence once, starting a new
        // round. FindAvailable receives this manager, so it sees the cleared list.
        this.ShowedDiscountsIds_CurrentIteration.Clear();

        items = this.SequenceRandom.FindAvailable(this);
        count = items.Count();
        if (count > 0) {
            var item = this.SequenceRandom.SelectNext(items);
            this.CreateDiscount(item, true);
            Discount.Log("Selected discount from random sequence. Processing discounts complete.");
            return;
        }

        Discount.Log("Nothing to show. Processing discounts complete.");
    }

    private void CreateDiscount(Discount.ISequenceItem discount, bool insertToCurrentIteration) {
        Discount.Log("Creating discount by: " + discount.ToString());

        this.CurrentDiscount = discount.CreateSavingDiscount(this.Now);
        Discount.Log("Current discount expect end at: " + this.CurrentDiscount.ExpectedEnd.ToShortDateString() + " " +
            this.CurrentDiscount.ExpectedEnd.ToShortTimeString());

        // The cooldown stays null while a discount is active and is set again by
        // RemoveDiscountInternal.
        this.CooldownCompleteDate = null;

        // IDs are added without duplicates; only random-sequence discounts also enter the
        // current-iteration list.
        if (!this.ShowedDiscountsIds_All.Contains(discount.ID)) {
            this.ShowedDiscountsIds_All.Add(discount.ID);
        }

        if (insertToCurrentIteration && !this.ShowedDiscountsIds_CurrentIteration.Contains(discount.ID)) {
            this.ShowedDiscountsIds_CurrentIteration.Add(discount.ID);
        }

        this.DiscountChanged();
    }

    private void RemoveDiscountInternal(DateTime cancelTime, TimeSpan cooldown) {
        if (this.CurrentDiscount == null) {
            throw new Exception("Failed to remove discount, because current discount is null");
        }

        // The next allowed date is the cancel time plus the cooldown; e.g. a cancel at 18:00 with
        // a 6h cooldown completes at 00:00 the next day.
        this.CooldownCompleteDate = cancelTime + cooldown;
        Discount.Log("Removing discount: " + this.CurrentDiscount.Element.ToString() + "; Cooldown complete at: " +
            this.CooldownCompleteDate.Value.ToShortDateString() + " " +
            this.CooldownCompleteDate.Value.ToShortTimeString());

        this.CurrentDiscount = null;

        this.DiscountChanged();
    }
    
    public void RemoveCurrentDiscount() {
        Discount.Log("Requested discount remove");
        // Ends the discount early with the cooldown counted from now, then reruns ProcessDiscounts
        // so the state is re-evaluated straight away.
        this.RemoveDiscountInternal(this.Now, this.CurrentDiscount.OnCompleteCooldown);

        this.ProcessDiscounts();
    }
}
