/*
 * Turns messenger events for level-ups, experience, damage and healing into colored popup numbers
 * through the PopupNumbers component on the same object. Each event carries an entity id and an
 * amount. The specific methods pick the color and the text around the number. AddPopupNumber shows
 * the popup only if that entity's body is this game object, and it also shows one over any static
 * object with that id.
 */
using UnityEngine;

[RequireComponent(typeof(PopupNumbers))]
public class PopupNumbersDamage : MonoBehaviour {
    private PopupNumbers popupNumbers;

    public Color levelColor = Color.green;
    public Color expColor = Color.yellow;

    public Color damageColor = Color.red;
    public Color healColor = Color.blue;

    void Awake() {
        popupNumbers = GetComponent<PopupNumbers>();
    }

    void Start() {
        // The amount is shown as the level, wrapped as "label (n)" and raised by 0.75.
        UKMessenger.AddListener<int, float, TalGameCommon.Data.LevelUpInfo>("ui.recentlyLevelUp", this.gameObject, (entityId, amount, info) => AddPopupNumberLevelUp(amount, entityId));
        // Experience, damage and healing skip amounts of zero or less; level-up has no such check.
        UKMessenger.AddListener<int, float>("ui.recentlyExperience", this.gameObject, (entityId, amount) => { if (amount > 0) AddPopupNumberExperience(amount, entityId); });
        UKMessenger.AddListener<int, float>("ui.recentlyDamaged", this.gameObject, (entityId, dmg) => { if (dmg > 0) AddPopupNumberDamage(dmg, entityId); });
        UKMessenger.AddListener<int, float>("ui.recentlyHealed", this.gameObject, (entityId, heal) => { if (heal > 0) AddPopupNumberHealing(heal, entityId); });
    }

    public void AddPopupNumberLevelUp(float level, int entityId) {
        AddPopupNumber(levelColor, level, entityId, string.Format("{0} (", TalGameCommon.Utils.Tr._("HUD.LEVEL_UP")), ")", 0.75f);
    }

    public void AddPopupNumberExperience(float amount, int entityId) {
        AddPopupNumber(expColor, amount, entityId, "", string.Format(" {0}", TalGameCommon.Utils.Tr._("HUD.XP")), 0);
    }

    public void AddPopupNumberDamage(float amount, int entityId) {
        AddPopupNumber(damageColor, amount, entityId, "", "", 0);
    }

    public void AddPopupNumberHealing(float amount, int entityId) {
        AddPopupNumber(healColor, amount, entityId, "", string.Format(" {0}", TalGameCommon.Utils.Tr._("HUD.HP")), 0);
    }

    public void AddPopupNumber(Color color, float amount, int entityId, string affix, string prefix, float offset) {
        var bodyGameObject = UKUnitySingletonManuallyCreated<BodyManager>.Instance.FindByEntityId(entityId);
        // Comparing against this object means each body shows only its own popups.
        if (bodyGameObject != null && bodyGameObject.GameObject == gameObject) {
            popupNumbers.AddPopupNumber(color, amount, bodyGameObject.GameObject.transform, affix, prefix, offset);
        }

        // The static-object branch has no such ownership check.
        var staticGameObject = UKUnitySingletonManuallyCreated<StaticManager>.Instance.FindByEntityId(entityId);
        if (staticGameObject != null) {
            popupNumbers.AddPopupNumber(color, amount, staticGameObject.transform, affix, prefix, offset);
        }
    }
}
