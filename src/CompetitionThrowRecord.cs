/*
 * Holds the values of one throw that are packed into a competition entry and replayed for the
 * other player. The copying constructor reduces a full ThrowRecord to plain numbers, and
 * TapHundredths converts tap times to and from whole hundredths for serialization.
 */
using UnityEngine;
using System;
using ElriNex;

// carries throw properties that will be sent to the other competitor player.
public class CompetitionThrowRecord {
	public float[] tapTimes;
	public float jAngle;
	public float jSpeed;
	public float result;
	public float aimError;
	public float throwPosition;
	public bool wasRageOn;
	public bool wasZenOn;
	public bool wasBunnyOn;

	public CompetitionThrowRecord() { }

	public CompetitionThrowRecord(ThrowRecord throwRecord) {
		tapTimes = ElriNex.Collections.AsArray<float>(throwRecord.runSuccessTaps);
		jAngle = throwRecord.javelinAngle;
		// Only the speed's magnitude is kept, so the direction of the velocity is not stored.
		jSpeed = throwRecord.throwJavelinVelocity.magnitude;
		result = throwRecord.resultDistance;
		aimError = throwRecord.aimError;
		// Only the horizontal x coordinate of the throw position is kept.
		throwPosition = throwRecord.throwPosition.x;
		wasRageOn = throwRecord.wasRageOn;
		wasZenOn = throwRecord.wasZenOn;
		wasBunnyOn = throwRecord.wasBunnyOn;
	}
	
	// Serialization - tap times in hundredths of a second
	public int[] TapHundredths {
		get {
			// A null or empty tap list gives null, and setting null or empty clears tapTimes.
			if (tapTimes == null || tapTimes.Length == 0)
				return null;
			int[] ints = new int[tapTimes.Length];
			for (int i = 0; i < tapTimes.Length; i ++)
				ints[i] = Mathf.RoundToInt(tapTimes[i] * 100.0f);
			return ints;
		}
		set {
			if (value == null || value.Length == 0)
				tapTimes = null;
			else {
				tapTimes = new float[value.Length];
				for (int i = 0; i < value.Length; i ++)
					tapTimes[i] = (float) value[i] / 100.0f;
			}
		}
	}
	
	public override string ToString() {
		return String.Format("[CompetitionThrowRecord TapHundredths={0} jAngle={1} jSpeed={2} aimError={3} result={4}]",
		ElriNex.Strings.Join(",", TapHundredths), jAngle, jSpeed, aimError, result);
	}
}
