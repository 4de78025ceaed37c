/*
 * Fills one equipment row from a JavelinEquipment: its sprite, its name, whether the account has
 * it enabled, how many copies are active, and either its coin price or its owned state. For
 * enabled timed consumables, a coroutine counts down to validTo against the server time. When the
 * time runs out, it re-assigns Equipment so the setter redraws the row. Clicking the row opens the
 * info menu for the assigned item.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Collections;

using ElriNex;
using UnityEngine.UI;
using TMPro;

public class MenuEquipmentRowController : MonoBehaviour {
    public GameObject activeVisu;
    public GameObject disabledVisu;
    public TextMeshProUGUI amountText;
    public Image equipmentVisu;
    public TextMeshProUGUI heading;
    public GameObject priceSection;
    public TextMeshProUGUI priceText;
    public GameObject ownedSection;
    public TextMeshProUGUI ownedText;

    public DateTime? validTo; //Day at which this equipment is no longer valid

    JavelinEquipment _equipment;
    Coroutine _updateRoutine;
    public JavelinEquipment Equipment {
        get { return _equipment; }
        set {
            if(value == null) {
                SLog.e ("MenuEquipmentRowController::Equipment_set - trying to set equiptment to null. No-op.");
                return;
            }
            // A row can be reassigned, and stopping the old countdown keeps it from writing into
            // the labels of the new item.
            if(_updateRoutine != null) {
                StopCoroutine(_updateRoutine);
                _updateRoutine = null;
            }
            _equipment = value;
            amountText.gameObject.SetActive(false);
            equipmentVisu.sprite = value.menuSprite;
            heading.text = value.EquipmentName;

            List<string> enabled = Dir.acco.EnabledEquipment;

            if(enabled.Contains(value.equipmentId)) {
                activeVisu.SetActive(true);
                disabledVisu.SetActive(false);

                if(value.equipmentType == EquipmentType.Consumable) {
                    if(value.maxConcurrentActive > 1) {
                        // EnabledEquipment can list the same id several times, and the number of
                        // occurrences is the number of active copies, e.g. three entries show "3".
                        amountText.text = enabled.CountOf (value.equipmentId).ToString();
                        amountText.gameObject.SetActive(true);
                    }

                    if(value.lastsDays > 0) {
                        validTo = Dir.acco.EquipmentValidTo(value);
                        if(validTo == null) {
                            SLog.e("MenuEquipmentRowController::Equipment_set - "+Dir.acco+" returns null as validTo for "+value+".");
                        } else {
                            _updateRoutine = StartCoroutine(UpdateRoutine());
                        }
                    }
                }
            } else {
                activeVisu.SetActive(false);
                disabledVisu.SetActive(true); 
            }


            if(Dir.acco.OwnedEquipment.ContainsKey(value.equipmentId)) {
                //We own this item, show the owned state instead of the price.
                ownedSection.SetActive(true);
                priceSection.SetActive(false);
                int owned = Dir.acco.OwnedEquipment[value.equipmentId].Count;
                // Items with a single slot just read Owned. Otherwise the owned count is compared
                // with the limit, e.g. a limit of 3 with 2 owned reads More, and with 3 owned
                // reads Full.
                if(value.maxConcurrentActive <= 1) {
                    ownedText.text = OurTools.Translate("Owned");
                } else if(owned >= value.maxConcurrentActive) {
                    ownedText.text = OurTools.Translate("Full");
                } else {
                    ownedText.text = OurTools.Translate("Buttons_More");
                }
            } else {
                ownedSection.SetActive(false);
                priceSection.SetActive(true);
                priceText.text = value.costCoins.ToString();
            }
        }
    }


    

    IEnumerator UpdateRoutine()
    {
        while(true) {
            // Polls every 0.1 s until the server time is known, because the remaining time is
            // measured against it.
            while(Dir.gm.ServerTime == null){
                yield return new WaitForSeconds(0.1f);
            }
            
			TimeSpan ts = (DateTime)validTo - (DateTime)Dir.gm.ServerTime;
			if(ts.TotalSeconds <= 0.0) {
				yield return new WaitForSeconds(0.1f);
				// Clearing validTo before the setter runs again lets the setter fetch a fresh
				// value, or leave it null when the item is no longer enabled or not timed.
				validTo = null;
				Equipment = Equipment;//make us update and disable us.
				break;
			} else {
                string newText = OurTools.FormatTimespanShort(ts);
                // The countdown text replaces the Owned/Full/More label and is written only when
                // the formatted value changes.
                if(ownedText.text != newText) {
                    ownedText.text = newText;
                }
            }
            
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void OnClicked()
    {
        Dir.mm.ShowEquipmentInfoMenu(Equipment);
    }
}
