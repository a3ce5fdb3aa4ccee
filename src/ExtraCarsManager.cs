/*
 * Spawns the mission's optional extra car at startup and tracks whether an extra car reward is
 * pending. Start picks a prefab by the car name with its digits stripped, places it at the
 * configured position, and initializes its Van with whether the car is already opened for this
 * mission.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class ExtraCarsManager : MonoBehaviour {
    private static ExtraCarsManager instance;

    [SerializeField] private PrefabsHolder extraCarsPrefab;

    private bool needExtraCarReward;

    public static ExtraCarsManager Instance {
        get { return ExtraCarsManager.instance; }
    }
    
    public bool NeedExtraCarReward {
        get { return this.needExtraCarReward; }
    }

    void Awake() {
        ExtraCarsManager.instance = this;
    }

    void Start() {
        var missionInfo = GameController.Settings.Mission;
        MissionInfo.ExtraCar extraCarInfo = missionInfo.ExtraCarInfo;

        // A zero position means the mission has no extra car, so nothing is spawned.
        if (extraCarInfo.Position == Vector3.zero) {
            return;
        }

        // The regex takes the first run of non-digit characters; e.g. the name "Van2" selects the
        // prefab "Van".
        var extraCars = Instantiate(this.extraCarsPrefab.GetPrefab(Regex.Match(extraCarInfo.Name, "[^0-9]+").Value));
        extraCars.name = extraCarInfo.Name;
        extraCars.transform.position = extraCarInfo.Position;
        var van = extraCars.GetComponent<Van>();

        van.Init(MissionsStorage.Instance.GetMissionData(missionInfo.Id, true).OpenedCars.Contains(extraCarInfo.Name), missionInfo);
    }

    public void SetNeedExtraReward() {
        this.needExtraCarReward = true;
    }

    private void OnDestroy() {
        ExtraCarsManager.instance = null;
    }
}
