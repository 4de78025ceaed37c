using UnityEngine;
using UnityEngine.UI;
using ElriNex;
using System;
using OurTools = Valrotec.OurTools;

/**
 * Controller for the menu that shows all the #Thrower(s).
 */
public class ThrowersMenuController : MenuController {
    public MenuThrowerRowController throwerRowPrefab;
    public VerticalLayoutGroup rowsContainer;

    /**
     * @summary Back to the #ShopMenu.
     */
    public void Continue() {
        Dir.mm.ShowShopRootMenu();
    }

    #region Script Execution Order ( 601 - 690 )

    // 601
    /**
     * @summary Update is called once per frame.
     */
    void Update () {
        // Keyboard and Joystick input checking
        if (currentOperation == WindowController.WindowOperation.deactivating) {
            return;
        }
        // "Continue"
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape)) {
            Continue ();
        }
    }
    #endregion Script Execution Order ( 601 - 690 )

    #region Specific to ThrowersMenu
    // 801
    public override void ActivateWindow() {
        SetMenu();
        base.ActivateWindow();
    }

    void SetMenu() {
        // Sorts the shared list in place by ascending cost, for example 50, 200, 1000, which
        // changes the order for everything else that reads availableThrowers. The subtraction
        // keeps the comparer correct only while the costs stay far from the int limits.
        Dir.gm.availableThrowers.Sort((x, y) => x.costCoins - y.costCoins);
        // The rows of the last opening go before new ones are made.
        foreach (var oldRow in rowsContainer.GetComponentsInChildren<MenuThrowerRowController>(true))
            if (oldRow != throwerRowPrefab)
                Destroy(oldRow.gameObject);
        // Gather the thrower rows
        for (int ii = 0; ii < Dir.gm.availableThrowers.Count; ii++) {
            MenuThrowerRowController row = Instantiate(throwerRowPrefab);
            row.gameObject.SetActive(true);
            row.Thr = Dir.gm.availableThrowers[ii];
            row.transform.SetParent(rowsContainer.transform);
        }
        // The template is hidden after the copies are made; each copy is switched on itself,
        // because instantiating an inactive prefab gives an inactive copy.
        throwerRowPrefab.gameObject.SetActive(false);
        rowsContainer.gameObject.SetActive(true);
    }
    #endregion Specific to ThrowersMenu
}
