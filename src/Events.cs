/*
 * A global event hub: one shared instance exposes game events for unit deaths, hiring, battle
 * start and noise, tutorial UI changes, battlefield appearances and the final wave. Each event has
 * a public method that fires it. Every event starts with an empty handler, so firing never needs a
 * null check even with no subscribers.
 */
using System;

public class Events {
    private static Events instance = new Events();

    public static Events Instance {
        get { return Events.instance; }
    }

    public event Action<CommonUnitBehaviour> UnitKilled = (CommonUnitBehaviour a) => { };

    public event Action UnitKilledByBarrel = () => { };

    public event Action<int> GeneratedWater = (int a) => { };

    public event Action<CreatureTemplate.CreatureType> UnitHired = (CreatureTemplate.CreatureType a) => { };

    public event Action<CreatureTemplate.CreatureType> ActionHired = (CreatureTemplate.CreatureType a) => { };

    /// <summary>
    /// Carries the mission id that is passed to RaiseBattleStart.
    /// </summary>
    public event Action<int> BattleStart = (int a) => { };

    public event Action<int> BattleNoise = (int a) => { };

    public event Action TutorialUIActiveChanging = () => { };

    public event Action TutorialUIActiveChanged = () => { };

    public event Action<CreatureTemplate.CreatureType> UnitRegisted = (CreatureTemplate.CreatureType a) => { };

    public event Action<CommonBehaviour> AppearedOnBattlefield = (CommonBehaviour a) => { };

    public event Action FinalWaveBegin = () => { };

    /// <summary>
    /// The private constructor keeps the static field as the only instance.
    /// </summary>
    private Events() { }

    public void RaiseUnitKilledByBarrel() {
        this.UnitKilledByBarrel();
    }

    public void RaiseUnitKilled(CommonUnitBehaviour unit) {
        this.UnitKilled(unit);
    }

    public void RaiseGeneratedWater(int count) {
        this.GeneratedWater(count);
    }

    public void RaiseUnitHired(CreatureTemplate.CreatureType unitType) {
        this.UnitHired(unitType);
    }

    public void RaiseActionHired(CreatureTemplate.CreatureType actionType) {
        this.ActionHired(actionType);
    }

    public void RaiseBattleStart(int missionid) {
        this.BattleStart(missionid);
    }

    public void RaiseBattleNoise(int noiseAmount) {
        this.BattleNoise(noiseAmount);
    }

    public void RaiseTutorialUIActiveChanging() {
        this.TutorialUIActiveChanging();
    }

    public void RaiseTutorialUIActiveChanged() {
        this.TutorialUIActiveChanged();
    }

    public void RaiseUnitRegisted(CreatureTemplate.CreatureType unitId) {
        this.UnitRegisted(unitId);
    }

    /// <summary>
    /// Unlike the other methods, this one is not named after its event; calling it raises
    /// AppearedOnBattlefield.
    /// </summary>
    public void EnteredInClickableZone(CommonBehaviour behaviour) {
        this.AppearedOnBattlefield(behaviour);
    }

    public void RaiseFinalWaveBegin() {
        this.FinalWaveBegin();
    }
}
