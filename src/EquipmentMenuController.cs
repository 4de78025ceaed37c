/*
 * Lists the shop equipment as rows, cheapest first, cloning a row prefab each time the window
 * activates and destroying the previous rows. OnEnable reruns each existing row's Equipment setter
 * with its current item. Continue or Escape return to the shop root.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using ElriNex;

public class EquipmentMenuController : MenuController
{
  public MenuEquipmentRowController equipmentRowPrefab;

  public VerticalLayoutGroup rowsContainer;


  public void Continue()
  {
    Dir.mm.ShowShopRootMenu();
  }
  
  void Update()
  {
    if (currentOperation == WindowController.WindowOperation.deactivating) {
      return;
    }
    if (Input.GetKeyDown(KeyCode.Escape)) {
      Continue();
    }
  }


  public override void ActivateWindow()
	{
	  SetMenu();
		base.ActivateWindow();
	}


  void OnEnable()
  {
    // Assigns each row's equipment to itself, which reruns the row's Equipment setter with the
    // same item.
    for (int i = 0, icount = rowsContainer.transform.childCount; i < icount; i++) {
      var child = rowsContainer.transform.GetChild(i).gameObject;
      var mer = child.GetComponent<MenuEquipmentRowController>();
      if (mer != null && mer.Equipment != null) {
        #pragma warning disable 0642
        mer.Equipment = mer.Equipment;
        #pragma warning restore 0642
      }
    }
  }


  private void SetMenu()
  {
    // Sorts the shared shop list in place by ascending coin cost, so costs of 300, 50 and 120
    // become 50, 120, 300 for every later reader of the list.
    Dir.gm.shopEquipment.Sort((x, y) => x.costCoins - y.costCoins);
    
    // The rows of the last opening go before new ones are made.
    foreach (var oldRow in rowsContainer.GetComponentsInChildren<MenuEquipmentRowController>(true))
      if (oldRow != equipmentRowPrefab)
        Destroy(oldRow.gameObject);
    for (int i = 0; i < Dir.gm.shopEquipment.Count; i++) {
      var newRow = Instantiate(equipmentRowPrefab);
      // Clones are activated explicitly, because the prefab is set inactive after this loop and
      // later clones copy that state.
      newRow.gameObject.SetActive(true);
      newRow.Equipment = Dir.gm.shopEquipment [i];
      newRow.transform.SetParent(rowsContainer.transform);
    }

    equipmentRowPrefab.gameObject.SetActive(false);
    rowsContainer.gameObject.SetActive(true);
  }
}
