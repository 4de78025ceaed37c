/*
 * Keeps a string unchanged in a and pairs it with a random long b and three salts, all of them
 * hashed with the creation time and an optional client key into a SHA-1 checksum. ReadValue throws
 * XiitException when the recomputed checksum differs. Both casts are explicit and use a null key.
 */
using System;
using UnityEngine;

namespace ElriNex
{
[Serializable]
public class AntiXiitString
{
    [SerializeField]    string a;
    [SerializeField]    long b;
    [SerializeField]    string[]    s;
    [SerializeField]    DateTime    updateTime;
    [SerializeField]    string  cs;

    // ///////////////////////////////////////// //
    //              CONSTRUCTORS                 //
    // ///////////////////////////////////////// //

    // constructor
    public AntiXiitString(string value, string cliKey=null)
    {
        a = value;
        // b is never part of the returned value; it only varies the checksum input.
        b = UnityEngine.Random.Range(-10000,10000);

        s = new string[3] {
            Strings.RandomAlphaNum(UnityEngine.Random.Range(3,10)),
            Strings.RandomAlphaNum(UnityEngine.Random.Range(3,10)),
            Strings.RandomAlphaNum(UnityEngine.Random.Range(3,10))
        };

        updateTime = System.DateTime.Now;
        // Set after a, b, the salts and the time, because CalcCS reads all of them.
        cs = CalcCS(cliKey);
    }

    // read raw value
    public string ReadValue(string cliKey=null)
    {
        if(Hacked(cliKey))
        {
            throw new XiitException("AntiXiitString Tampered.");
        }
        return a;
    }

    // read raw value without proper checks
    public string ReadUnsafe()
    {
        return a;
    }

    // hack check
    public bool Hacked(string cliKey=null)
    {
        if(CalcCS(cliKey) != cs)
        {
            return true;
        }
        return false;
    }

    // calc chekcsum
    string CalcCS(string key)
    {
        // Because a is a string, "updateTime.Second + a" is string concatenation: second 7 with a
        // = "abc" gives "7abc".
        return Crypt.sha1( ((updateTime.Hour%2 == 0)?(a+""+s[0]+""+b).ToUpper():(""+s[0]+""+b+""+a).ToLower())
            + (updateTime.Second + a).ToString()
            + ((updateTime.Minute%2 == 0)?(a+""+s[1]).ToUpper():(""+b+""+s[1]).ToLower()) +  ""
            + (b-updateTime.Hour).ToString()
            + ((updateTime.Second%2 == 0)?(s[2]+""+b):(s[1]+""+a+""+b)) + ""
            + (b+2*updateTime.Millisecond).ToString()
            + ((updateTime.Millisecond%2 == 0)?(a+""+s[2]+""+b):(s[2]+""+a)) + ""
            + updateTime.ToString() + (key == null ? string.Empty : key));
    }



    ///////////////////////////////////////////////////////////////////////
    // DEBUG
    ///////////////////////////////////////////////////////////////////////

    // to string
    public override string ToString()
    {
        return string.Format("[AXS "+this.ReadUnsafe()+"]");
    }

    // ///////////////////////////////////////// //
    //              OVERRIDES                    //
    // ///////////////////////////////////////// //

    // explicit cast from string to AntiXiitString
    static public explicit operator AntiXiitString(string value)
    {
        return new AntiXiitString(value);
    }

    /// <summary>
    /// Calls ReadValue with no key, so it throws XiitException when the instance was made with a
    /// client key.
    /// </summary>
    static public explicit operator string(AntiXiitString value)
    {
        return value.ReadValue();
    }
}
}
