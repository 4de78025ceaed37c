/*
 * Shows one piece of equipment in the HUD, with its sprite and, for stackable items, how many are
 * enabled. Assigning Equipment fills the display and subscribes to run start. When the run starts,
 * the icon and the count fade out.
 */
using ElriNex;
using UnityEngine;
using UnityEngine.UI;

public class HUDConsumableItemController: MonoBehaviour {

    // Updates the "amount" of the equipment
    public JavelinEquipment Equipment { get { return _equipment; } set {
        if ( value == null
        )
        {
            SLog.e( "HUDConsumableItemController::Equipment_set - trying to set equipment to null. No-op." );
            return;
        }

        _equipment = value;

        // Update ui now based on current amount of consumables
        amountText.gameObject.SetActive( false );
        equipmentVisu.sprite = value.menuSprite;

        var enabledEquipment = Dir.acco.EnabledEquipment;
        // Only items that allow more than one active copy show a number; all others keep the text
        // hidden.
        if ( value.maxConcurrentActive > 1 )
        {
            amountText.text = enabledEquipment.CountOf( value.equipmentId ).ToString();
            amountText.gameObject.SetActive( true );
        }

        // Each assignment keeps a single subscription, which OnDestroy removes.
        Dir.rules.RunStartCallbacks -= OnRunStarted;
        Dir.rules.RunStartCallbacks += OnRunStarted;
    } }

    void OnDestroy()
    {
        Dir.rules.RunStartCallbacks -= OnRunStarted;
    }

    void OnRunStarted()
    {

        // Animate out
        equipmentVisu.CrossFadeAlpha( 0f, 0.3f, true );
        amountText.CrossFadeAlpha( 0f, 0.3f, true );
        
    }

    private JavelinEquipment _equipment;
    public TMPro.TextMeshProUGUI amountText;
    public Image equipmentVisu;
}
