/*
 * Plain data about a networked player, with a ToString that lists every field.
 */
using System;
using UnityEngine;
using ElriNex;

public struct NetworkPlayerInfo
{
    public string publicName;
    public string publicId;
    public string countryCode;
    public float lateBestResult;
    public string activeThrowerId;
    public string enabledEquipment;
    public float superSkill;
    public override string ToString ()
    {
        // String.Concat formats the floats with the current culture and writes null strings as
        // empty.
        return String.Concat(
            "[NetworkPlayerInfo publicName=", publicName,
            " publicId=", publicId,
            " countryCode=", countryCode,
            " lateBestResult=", lateBestResult,
            " activeThrowerId=", activeThrowerId,
            " enabledEquipment=", enabledEquipment,
            " superSkill=", superSkill,
        "]");
    }
}
