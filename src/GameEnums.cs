// The game's enums. Where callers use two names for one thing, the second is an alias.

// Normal, Training, CareerMenu and League are read by menus for the start-menu case; the default is Start.
public enum GameMode
{
	Start, None, Practice, Competition, Online,
	Normal = Start, Training = Start, CareerMenu = Start, League = Start
}

// Starting is the default of a fresh turn: the other names of the pre-run phase are aliases.
public enum ThrowPhase
{
	Starting, Running, Aiming, Thrown, Landed, Overstepped,
	Ready = Starting, Reset = Starting, Waiting = Starting, Unthrown = Starting, Start = Starting
}

public enum ThrowType { Normal, Rage, Zen, Bunny }

public enum CompetitionState { None, Ongoing, Finished, Closed, Aborted }

public enum OnlineGameState { None, Menu, WaitingMatchedGame, CreatingFriendGame, JoiningFriendGame, Playing, Finished }

public enum EquipmentType { Javelin, Shoes, Consumable }

// Sent over the network as an Int32.
public enum ConsoleMessageType { StartGame, Reconnected, Dropped, LeaveCompetition, Chat }

public enum PlayerInitResult { Success, GameContinues, InvalidPlayerInfo, IncompatibleVersion, RejectDuplicateLogin }
