using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Rebuilds the HUD list of active consumables from scratch on every call.
/// </summary>
public class ConsumablesContainerController : MonoBehaviour
{

  public HUDConsumableItemController consumablePrefab;
	
  private List<HUDConsumableItemController> shownConsumables = new List<HUDConsumableItemController>();


  public void UpdateConsumables()
  {
    for (int i = 0; i < shownConsumables.Count; i++) {
      Destroy(shownConsumables[i].gameObject);
    }
    shownConsumables.Clear();
    // The prefab is a hidden template inside the container; clones are enabled one by one.
    consumablePrefab.gameObject.SetActive(false);
    // During the competitor's turn the list stays empty, so the player's boosts are not shown.
    if (Dir.cgc.IsCompetitorsTurn) {
      return;
    }
    var enabledEquipmentIds = Dir.acco.EnabledEquipment;
    for (int i = 0; i < enabledEquipmentIds.Count; i++) {
      //Check if the current equipment ID is a duplicate. If so, skip this iteration.
      if (enabledEquipmentIds.IndexOf(enabledEquipmentIds[i]) < i) {
        continue;
      }
      //Check if the current equipment is an actual consumable, else skip.
      var equipment = Dir.gm.GetEquipment(enabledEquipmentIds[i]);
      if (equipment.equipmentType != EquipmentType.Consumable) {
        continue;
      }
      //Make sure the equipment has any effect, else skip.
      if (!equipment.forceRage && !equipment.forceZen && equipment.runForceAdd == 0 && equipment.throwForceAdd == 0 && equipment.earningAddFactor == 0) {
        continue;
      }
      //All right, seems like the equipment is an actual consumable equipment that affects the player. Show it in HUD.
      var newItem = Instantiate(consumablePrefab);
      shownConsumables.Add(newItem);
      newItem.gameObject.SetActive(true);
      newItem.Equipment = equipment;
      // Parenting after activation; the order of shownConsumables follows EnabledEquipment.
      newItem.transform.SetParent(transform, false);
    }
  }
}
