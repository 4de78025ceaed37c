/// <summary>
/// Holds one turn's number, elapsed time, phase, simulating player and throw type as a value; the
/// copy constructor copies each field and ToString labels them N, T, P, SP and throwType.
/// </summary>
public struct TurnState
{
	public int turnNum;

	public float elapsedTime;

	public ThrowPhase throwPhase;

	public string simulatingPlayer;

	public ThrowType throwType;

	public TurnState(TurnState o)
	{
		this.turnNum = o.turnNum;
		this.elapsedTime = o.elapsedTime;
		this.throwPhase = o.throwPhase;
		this.simulatingPlayer = o.simulatingPlayer;
		this.throwType = o.throwType;
	}

	public override string ToString()
	{
		return string.Concat(new object[]
		{
			"[ThrowState N=",
			this.turnNum,
			", T=",
			this.elapsedTime,
			", P=",
			this.throwPhase,
			", SP=",
			this.simulatingPlayer,
			", throwType=",
			this.throwType,
			"]"
		});
	}
}
