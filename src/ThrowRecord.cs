using System;
using System.Collections.Generic;
using ElriNex;
using UnityEngine;
using Object = UnityEngine.Object;


/// <summary>
/// One throw's inputs and its result distance; the crowd logic keeps only the last 20 of these
/// records and reads resultDistance.
/// </summary>
[Serializable]
public class ThrowRecord {
    /// <summary>
    ///     The unique id of the player who performed this throw. Can be null if not logged in.
    /// </summary>
    public string playerId;

    public string levelId;

    public string throwerId;

    public float throwerSuperSkill;

    public float javelinAngle;

    public float aimError;

    public Vector2 throwPosition;

    public float throwRunSpeed;

    public float weighedAvgRunSpeed;

    /// <summary>
    /// Starts empty rather than null so a record can be filled in and serialized without a null
    /// check.
    /// </summary>
    public List<float> runSuccessTaps = new List<float>();

    public Vector2 throwJavelinPosition;

    public Vector2 throwJavelinVelocity;

    public List<string> equipment = new List<string>();

    public float resultDistance;

    public bool wasRageOn;
    public bool wasZenOn;
    public bool wasBunnyOn;
    public float wind;
}
