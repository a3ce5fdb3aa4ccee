/*
 * Shows one battle-deck entry as a unit button whose Button component is disabled so it cannot be
 * clicked, plus level text made of a prefix localized once in Awake and the level number.
 */
using UnityEngine;

public class BattleDeckMenuUnit : MonoBehaviour
{
    [SerializeField]
    private UnitButton unitButton;

    [SerializeField]
    private TextV2 levelText;

    private string levelTextPrefix = string.Empty;

    private void Awake()
    {
        unitButton.GetComponent<UnityEngine.UI.Button>().enabled = false;
        levelTextPrefix = LocalizationManager.Instance.Get("weeklyevent.menu.battleDeckUnitLevelPrefix");
    }

    public void Init(CreatureTemplate.CreatureType creatureType, int level)
    {
        unitButton.Init(creatureType, UnitButton.ButtonType.Simple, UnitButton.BackgroundType.Light, null, false);
        levelText.text = string.Format("{0} {1}", levelTextPrefix, level);
    }
}
