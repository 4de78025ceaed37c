/*
 * Collects what is known about one simulated throw: who simulates it, timing values, the thrower
 * states received so far and the throw state.
 */
using System.Collections.Generic;

public class ThrowSimuInfo
{
	public float creationTime;

	public string simulatingPlayer;

	public float runStartTime;

	public float aimStartTime;

	public float simuSyncDelay;

	public float toSenderTime;

	public List<NetThrowerState> throwerStates = new List<NetThrowerState>();

	public NetThrowState throwState = default(NetThrowState);

	public ThrowType throwType;

	/// <summary>
	/// Prefers a nonzero throw-state time, else the last thrower state's time, else 0.
	/// </summary>
	public float LatestReceivedEventTime
	{
		get
		{
			if (this.throwState.elapsedTime != 0f)
			{
				return this.throwState.elapsedTime;
			}
			if (this.throwerStates.Count > 0)
			{
				return (float)this.throwerStates[this.throwerStates.Count - 1].elapsedTime;
			}
			return 0f;
		}
	}
}
