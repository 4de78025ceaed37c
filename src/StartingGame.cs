/*
 * Data for a game being set up: initiator, proposed, accepted and rejected players, and
 * competition.
 */
using UnityEngine;
using System.Collections.Generic;

public class StartingGame
{
    public string initiatingPlayer;
    public List<string> proposedPlayers;
    public List<string> acceptedPlayers;
    public List<string> rejectedPlayers;
    public CompetitionState competition;
}
