/*
 * Shows the sprite for one unit type: human units take it from the humans sprite holder, others
 * from the battle items holder, looked up by the type's name.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewUnitPanel : MonoBehaviour
{
    [SerializeField]
    private SpriteHolder spriteHolderHumans;
    [SerializeField]
    private SpriteHolder spriteHolderBattleItems;
    [SerializeField]
    private Image imageUnit;

    public void Init(CreatureTemplate.CreatureType unitId)
    {
        SpriteHolder spriteHolder = UnitsManager.IsHumanPerson(unitId) ? spriteHolderHumans : spriteHolderBattleItems;
        imageUnit.sprite = spriteHolder.GetSprite(unitId.ToString());
    }
}
