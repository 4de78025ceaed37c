using UnityEngine;
using ElriNex;
using TMPro;

using System;

/// <summary>
/// Lays out one flag entry per country in a grid of five columns, building the entries once on
/// first enable.
/// </summary>
public class MenuNationalitySelection : MonoBehaviour {
  public MenuNationalitySelectionEntry entryPrefab;

  private bool setEntriesDone = false;

  private int entriesPerRow = 5;

  /// <summary>
  /// The flag guard keeps re-enabling the menu from adding a second set of entries.
  /// </summary>
  private void OnEnable() {
    if (!setEntriesDone) {
      SetEntries();
      setEntriesDone = true;
    }
  }

  private void SetEntries() {
    // Get references.
    RectTransform parentRect = gameObject.GetComponent<RectTransform>();

    // Create shallow copy of the static country code array, sort it.
    string[] countryCodes = (string[])ElriNex.CountryArrays.Abbreviations.Clone();
    Array.Sort(countryCodes);

    // Calculate some constants.
    int entryCount = countryCodes.Length;
    // Rows are sized for every country, so skipped entries leave empty space; for example 12 codes
    // give 3 rows of a third of the height each.
    int rowCount = Mathf.CeilToInt((float)entryCount/(float)entriesPerRow); 
    float parentRectHeight = parentRect.anchorMax.y - parentRect.anchorMin.y;

    // Counters.
    int row = 0;
    // Index counts only placed entries, so dropped flags leave no gaps inside a row.
    int index = 0;

    // Iterate over all countries, arranging them appropriately in the container.
    for (int i = 0; i < entryCount; i++) {
      // Check the row / index counters, act accordingly.
      if (index >= entriesPerRow) {
        index = 0;
        row++;
      }

      // Create the entry for the next country.
      MenuNationalitySelectionEntry entry = Instantiate(entryPrefab);
      entry.gameObject.SetActive(true);
      
      string cc = countryCodes[i];
      entry.SetCountry(cc);

    	// Only display an entry, if the flag sprite was applied successfully.
      if (entry.IsFlagAvailable()) {
        entry.gameObject.SetActive(true);

        RectTransform entryRect = entry.gameObject.GetComponent<RectTransform>();
        entryRect.SetParent(parentRect); 
        
        // Position the entry.
        entryRect.anchorMax = new Vector2((index+1)/(float)entriesPerRow, 1.0f - row*(1.0f/(float)rowCount));
        entryRect.anchorMin = new Vector2((float)index/(float)entriesPerRow, 1.0f - (row+1)*(1.0f/(float)rowCount));
        // Zero offsets make the entry fill its anchor box exactly.
        entryRect.offsetMax = Vector2.zero;
        entryRect.offsetMin = Vector2.zero;

        // Mmh. Somehow this happened once.
        var pos = entryRect.localPosition;
        // Entries are reparented without keeping world settings, so z and scale are reset to stay
        // flat and at unit size.
        pos.z = 0;
        entryRect.localPosition = pos;
        entryRect.localScale = Vector3.one;

        // Increment "free" entry space for next iteration.
        index++;
      } else {
        // Destroy the useless entry.
        Destroy(entry.gameObject);
      }
    }

    // Resize container vertical to fit entries nice and snug.
    var v = new Vector3(parentRect.anchorMin.x, parentRect.anchorMax.y - parentRectHeight * row);
    parentRect.anchorMin = v;
    parentRect.offsetMin = Vector3.zero;
  }
}
