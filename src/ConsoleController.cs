/*
 * Shows the newest console messages of a network competition as rows cloned from a template row.
 * OnEnable registers once for the static creation event and redraws from Dir.ncs. Each newly
 * created competition state then gets OnConsoleMessagesChanged, which redraws through Refresh.
 * OnDestroy detaches from the static event and from the last subscribed state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections.Generic;
using ElriNex;
using Timers = System.Timers;

using TMPro;

public class ConsoleController : MonoBehaviour {
	public ConsoleMessageRowController rowPrefab;
	public VerticalLayoutGroup rowsContainer;
	
	private List<ConsoleMessageRowController> rows = new List<ConsoleMessageRowController>();
	private bool callbacksRegistered = false;
	private NetworkCompetitionState subscribedNcs;

	public void RegisterCallbacks() {
		NetworkCompetitionState.NetworkCompetitionCreatedCallbacks += OnNetworkCompetitionCreated;
		callbacksRegistered = true;
	}

	void OnEnable () {
		if (!callbacksRegistered)
			RegisterCallbacks();
		if (Dir.ncs != null)
			Refresh(Dir.ncs);
	}

	void OnNetworkCompetitionCreated (NetworkCompetitionState ncs) {
		ncs.ConsoleMessagesChangedCallbacks += OnConsoleMessagesChanged;
		// Only the most recent state is remembered, so OnDestroy can detach from that one alone.
		subscribedNcs = ncs;
	}

	void OnDestroy () {
		NetworkCompetitionState.NetworkCompetitionCreatedCallbacks -= OnNetworkCompetitionCreated;
		if (subscribedNcs != null)
			subscribedNcs.ConsoleMessagesChangedCallbacks -= OnConsoleMessagesChanged;
	}
	
	void OnConsoleMessagesChanged(NetworkCompetitionState ncs) {
		Refresh(ncs);
	}
	
	public void Refresh(NetworkCompetitionState ncs) {
		// destroy all our old rows
		rowPrefab.gameObject.SetActive(false);
		for (int i = 0; i < rows.Count; i++)
			Destroy(rows[i].gameObject);
		rows.Clear();

		if (ncs != null) {
			// create new rows for the current messages, max 5 rows.
			int maxrows = Mathf.Max(ncs.consoleMessages.Count - 5, 0);
			for (int i = maxrows; i < ncs.consoleMessages.Count; i ++) {
				ConsoleMessageRowController newRow = Instantiate(rowPrefab);
				newRow.gameObject.SetActive(true);
				newRow.SetRow(ncs.consoleMessages[i]);
				// We need to do this so the hierarchy is correct as per the layout
				newRow.transform.SetParent(rowsContainer.transform, false);
				rows.Add(newRow);
			}
		}
	}
}
