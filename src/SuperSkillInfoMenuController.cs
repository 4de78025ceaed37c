/*
 * Shows how the super skill builds up: one calculation row per day over the last seven days, a row
 * for the older total and the overall super skill. SetMenu rebuilds the rows from the prefab on
 * each activation. Update adds each row's shown total to the older total every frame, so the super
 * skill text follows the row counters while they animate. The static Equipment is also read by
 * each row to decide whether today's values count up.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using System;

public class SuperSkillInfoMenuController : MenuController {

    public VerticalLayoutGroup rowsContainer;
    public SuperSkillCalculationRowController calculationRowPrefab;
    public GameObject olderTotalRow;
    public TextMeshProUGUI olderTotalText;
    public GameObject superSkillRow;
    public TextMeshProUGUI superSkillText;

    public static JavelinEquipment Equipment { get; set; }
    public static Thrower Thrower { get; set; }

    List<SuperSkillCalculationRowController> calculationRows = new List<SuperSkillCalculationRowController>();
    float oldSuperskill = 0f;

    /// <summary>
    /// In training, goes back to the thrower menu when a thrower is set, else to the equipment menu
    /// when equipment is set. Otherwise, equipment continues the game flow, a throw still in play
    /// closes the menus and a landed throw shows its result. Any other phase is logged and the game
    /// flow continues.
    /// </summary>
    public void Continue() {
        if (Dir.gm.CurrentMode == GameMode.Training) {
            if (Thrower != null) {
                Dir.mm.ShowThrowerMenu(Thrower.throwerId);
            } else if (Equipment != null) {
                Dir.mm.ShowEquipmentMenu();
            }
        } else {
            if (Equipment != null) {
                // Show multiple throws scene if possible (else start game).
                Dir.gc.ContinueGameFlow(this);
            } else if (Dir.rules.Phase == ThrowPhase.Unthrown || Dir.rules.Phase == ThrowPhase.Running || Dir.rules.Phase == ThrowPhase.Thrown) {
                Dir.mm.DisableMenus();
            } else if (Dir.rules.Phase == ThrowPhase.Landed) {
                Dir.mm.ShowThrowResultMenu();
            } else {
                SLog.e($"SuperSkillInfoMenuController::Continue - not implemented for throw phase {Dir.rules.Phase} in mode {Dir.gm.CurrentMode}!");
                Dir.gc.ContinueGameFlow(this);
            }
        }
    }

    public override void ActivateWindow() {
        SetMenu();
        base.ActivateWindow();
    }

    void SetMenu() {
        // The rows of the last opening go before new ones are made.
        foreach (SuperSkillCalculationRowController row in calculationRows)
            Destroy(row.gameObject);
        calculationRows.Clear();

        calculationRowPrefab.gameObject.SetActive(false);

        DateTime day = Dir.gm.Now;
        DateTime finalAssessmentDay = Dir.gm.Now;
        // Seven passes cover today and the six days before it.
        for (int i = 0; i < 7; i++, day = day.AddDays(-1)) {
            // Make sure we only show rows with value (except today).
            if (Dir.acco.GetTotalSuperSkill(day, finalAssessmentDay) <= 0 && day.Date != Dir.gm.Now.Date)
                continue;

            SuperSkillCalculationRowController clone = Instantiate(calculationRowPrefab);
            clone.Acco = Dir.acco;
            clone.Date = day;
            clone.transform.SetParent(this.rowsContainer.transform, false);
            clone.gameObject.SetActive(true);
            this.calculationRows.Add(clone);
        }

        // After the loop day is seven days back; seven and eight days back both read the "old"
        // total, which holds every day from seven days back.
        day = day.AddDays(-1);
        oldSuperskill = Dir.acco.GetTotalSuperSkill(day, finalAssessmentDay);
        if (oldSuperskill > 0) {
            // Parenting to this transform first and then back makes the row the container's last
            // child, below the freshly added day rows; setting the same parent again would keep
            // its old place.
            this.olderTotalRow.transform.SetParent(this.transform);
            this.olderTotalRow.transform.SetParent(this.rowsContainer.transform, false);
            this.olderTotalText.text = this.oldSuperskill.ToString("F2");
        } else {
            this.olderTotalRow.SetActive(false);
        }

        this.superSkillRow.transform.SetParent(this.transform);
        this.superSkillRow.transform.SetParent(this.rowsContainer.transform, false);
        this.superSkillText.text = Dir.acco.SuperSkill.ToString("F2");
    }

    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            // Continue.
            Continue();
        }

        float newSuperSkill = oldSuperskill;
        for (int i = 0; i < calculationRows.Count; i++) {
            newSuperSkill += calculationRows[i].total.ShownValue;
        }
        superSkillText.text = newSuperSkill.ToString("F2");
    }
}
