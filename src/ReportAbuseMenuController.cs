/*
 * Shows a reported chat message with its most recent surroundings and files an abuse report for
 * it. Assigning ReportedMessage rebuilds the rows from Dir.ncs. Report passes the message, the
 * collected context and the typed comment to AddAbuseReport and announces the account update.
 * Report and Cancel both then disable the menus while the online game is Playing, and otherwise
 * hand control back to ContinueGameFlow.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using GameAnalyticsSDK;

public class ReportAbuseMenuController : MenuController 
{
	private ConsoleMessage _reportedMessage;
	/// <summary>
	/// Assigning this immediately rebuilds the displayed rows, so the message must be set for the
	/// list to match it.
	/// </summary>
	public ConsoleMessage ReportedMessage 
	{
		get
		{
			return _reportedMessage;
		}
		set
		{
			_reportedMessage = value;
			Refresh(Dir.ncs);
		}
	}
	public ConsoleMessageRowController rowPrefab;
	public VerticalLayoutGroup rowsContainer;
	public InputField commentInputField;
	public Text textInput;

	/// <summary>
	/// Rows own the instantiated row objects, which each refresh destroys. Context is the list sent
	/// with the report, and it stays empty when the message is not found in Dir.ncs.
	/// </summary>
	private List<ConsoleMessageRowController> rows = new List<ConsoleMessageRowController>();
	private List<ConsoleMessage> context = new List<ConsoleMessage>();

	/// <summary>
	/// Tells the Menu Window Controller to activate the window.
	/// </summary>
	public override void ActivateWindow()
	{
		base.ActivateWindow();

		textInput.text = OurTools.Translate("Input_Tap to enter comment");
	}

	/// <summary>
	/// Closes the menu without reporting and continues the game flow.
	/// </summary>
	public void Cancel()
	{
		if(Dir.ogc.CurrentState == OnlineGameState.Playing)
		{
			Dir.mm.DisableMenus();
		}
		else
		{
			Dir.ogc.ContinueGameFlow(this);
		}
	}

	/// <summary>
	/// Stores an abuse report for the reported message and continues the game flow.
	/// </summary>
	public void Report()
	{
		GameAnalytics.NewDesignEvent("ReportAbuseMenu:Report");
		Dir.acco.AddAbuseReport(ReportedMessage, context, commentInputField.text);
		Dir.am.OnAccountUpdated(Dir.acco);

		if(Dir.ogc.CurrentState == OnlineGameState.Playing)
		{
			Dir.mm.DisableMenus();
		}
		else
		{
			Dir.ogc.ContinueGameFlow(this);
		}
	}

	private void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Cancel();
		}
	}

	private void Refresh(NetworkCompetitionState ncs)
	{
		// The prefab is kept inactive as a template, and each copy is activated after Instantiate.
		rowPrefab.gameObject.SetActive(false);

		for (int i = 0; i < rows.Count; i++)
		{
			Destroy(rows[i].gameObject);
		}
		rows.Clear();
		context.Clear();

		if (ncs != null && ncs.consoleMessages.Contains(ReportedMessage))
		{
			// Shows at most the last five console messages: with 12 messages it shows indices 7 to
			// 11, and with 3 messages indices 0 to 2.
			for(int i = Mathf.Max(ncs.consoleMessages.Count-5, 0); i < ncs.consoleMessages.Count; i++)
			{
				var newRow = Instantiate(rowPrefab);
				newRow.gameObject.SetActive(true);
				newRow.SetRow(ncs.consoleMessages[i]);
				newRow.transform.SetParent(rowsContainer.transform, false);
				rows.Add(newRow);
				// The reported message is marked with the red gradient on both sender and text.
				if (ReportedMessage.Equals(ncs.consoleMessages[i]))
				{
					newRow.chatSender.colorGradient = Dir.mm.redGradient;
					newRow.chatMessage.colorGradient = Dir.mm.redGradient;
				}
				context.Add(ncs.consoleMessages[i]);
			}
		}
		else
		{
			// When there is no competition state or the message is not in it, only the reported
			// message is shown and no context is collected.
			var newRow = Instantiate(rowPrefab);
			newRow.gameObject.SetActive(true);
			newRow.SetRow(ReportedMessage);
			newRow.transform.SetParent(rowsContainer.transform, false);
			rows.Add(newRow);
			newRow.chatSender.colorGradient = Dir.mm.redGradient;
			newRow.chatMessage.colorGradient = Dir.mm.redGradient;
		}
	}
}
