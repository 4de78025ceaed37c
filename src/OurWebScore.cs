using ElriNex;

/// <summary>
/// The game's score entry: a WebScore whose pubData carries the player's country code ("cc").
/// </summary>
public class OurWebScore : WebScore
{
	public OurWebScore()
	{
	}

	public OurWebScore(WebScore o) : base(o)
	{
	}

	public string CountryCode
	{
		get { return PubDataGetString("cc"); }
		set { PubDataSet("cc", value); }
	}
}
