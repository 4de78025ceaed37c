/// <summary>
/// Only the fields are declared here; nothing in this class reads or sets them.
/// </summary>
public class Goodie {

    // Name key, such as GoodieNames_armBouquet. Localized versions are accessed by apending _en/_fi etc, example: GoodieNames_armBouquet_en
    private string goodieNameKey;

    private float requiredSuperSkill;

    private bool isGoodieEnabled;

}
