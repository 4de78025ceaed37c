using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Leaderboard of the high score list that the mode names, one row per entry.
/// </summary>
public class TopsMenuController : MenuController
{
	public enum Mode
	{
		Competition,
		LeagueLevel,
		WeeklyWorldEarners,
	}

	public TextMeshProUGUI headingText;
	public MenuTopsRowController topsRowPrefab;
	public VerticalLayoutGroup rowsContainer;

	List<GameObject> rows = new List<GameObject>();

	/// <summary>
	/// Static so the profile menu can come back to the same list.
	/// </summary>
	public static Mode CurrentMode { get; set; }

	public override void ActivateWindow()
	{
		base.ActivateWindow();

		SetMenu();
	}

	public void Continue()
	{
		Dir.gc.ContinueGameFlow(this);
	}

	void SetMenu()
	{
		OurHighScoreList list = CurrentMode == Mode.Competition ? Dir.hsm.CurrentCompetitionTop
			: CurrentMode == Mode.LeagueLevel ? Dir.hsm.LeagueLevelTop : Dir.hsm.WorldWeeklyEarnersTop;
		headingText.text = Dir.hsm.GetTopName(list);

		topsRowPrefab.gameObject.SetActive(false);
		for (int i = 0; i < rows.Count; i++)
		{
			Destroy(rows[i]);
		}
		rows.Clear();

		// A player without a league has no league level list yet.
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < list.Entries.Count; i++)
		{
			MenuTopsRowController row = Instantiate(topsRowPrefab);
			row.transform.SetParent(rowsContainer.transform, false);
			row.Rank = i;
			row.Entry = (OurWebScore)list.Entries[i];
			row.gameObject.SetActive(true);
			rows.Add(row.gameObject);
		}
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Space))
		{
			Continue();
		}
	}
}
