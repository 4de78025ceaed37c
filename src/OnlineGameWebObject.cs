/// <summary>
/// Typed view of a web object that stores an online game's organizer details, buy-in and network
/// endpoint. Each property reads and writes one public-data entry whose key is the property's own
/// name. Both constructors set the shared "OnlineGame" type. The copying constructor sets it after
/// taking the given object's state, so the type always ends up "OnlineGame". Port reads 0 when no
/// value is stored.
/// </summary>
public class OnlineGameWebObject : ElriNex.WebObject {
	public OnlineGameWebObject () : base() {
		base.ObjectType = ObjectType;
	}
	public OnlineGameWebObject (ElriNex.WebObject obj) : base() {
		SetState(obj);
		base.ObjectType = ObjectType;
	}

	public static readonly string ObjectType = "OnlineGame";

	public string OrganizerId {
		get { return PubDataGetString("OrganizerId"); }
		set { PubDataSet("OrganizerId", value); }
	}

	public string OrganizerName {
		get { return PubDataGetString("OrganizerName"); }
		set { PubDataSet("OrganizerName", value); }
	}

	public string OrganizerCountry {
		get { return PubDataGetString("OrganizerCountry"); }
		set { PubDataSet("OrganizerCountry", value); }
	}

	public int BuyIn {
		get { return PubDataGetInt("BuyIn").Value; }
		set { PubDataSet("BuyIn", value); }
	}

	public string NetAddress {
		get { return PubDataGetString("NetAddress"); }
		set { PubDataSet("NetAddress", value); }
	}

	public int Port {
		get { return PubDataGetInt("Port") ?? 0; }
		set { PubDataSet("Port", value); }
	}

	public override string ToString () {
		return "[OnlineGameWebObject OrganizerId=" + OrganizerId + " NetAddress=" + NetAddress + " Port=" + Port + "]";
	}
}
