using ElriNex;
using UnityEngine;

/// <summary>
/// Keeps the name and wanted competition from the profile menu so they can be restored after
/// leaving.
/// </summary>
public class NationalityMenuController : MenuController {
	public string NameInput { get; set; }
	public OurWebScore WantedCompetition { get; set; }

	/// <summary>
	/// Go back to the profile menu without changing the country.
	/// </summary>
	public void Cancel() {
    // Escape uses this path too, returning with the country left as it was.
    Dir.mm.ShowProfileMenu();
    var profileMenu = (PlayerProfileMenuController)Dir.mm.profileMenu;
    profileMenu.nameInputField.text = NameInput;
    profileMenu.WantedCompetition = WantedCompetition;
  }

  private void Update() {
    if (Input.GetKeyDown(KeyCode.Escape)) {
      Cancel();
    }
  }
}
