/*
 * Stores an int as three random longs whose sum is the value, and protects them with a SHA-1
 * checksum. The checksum covers the parts, three random salt strings, the creation time and an
 * optional client key. The constructor sets the parts, salts and time, then stores the checksum.
 * ReadValue recomputes it through Hacked and throws XiitException on a mismatch before it sums;
 * ReadUnsafe and ToString sum without checking. The same client key has to be supplied when
 * building and when reading.
 */
using System;
using UnityEngine;

namespace ElriNex
{
[Serializable]
public class AntiXiitInt
{
    [SerializeField]        long    a;
    [SerializeField]        long    b;
    [SerializeField]        long    c;
    [SerializeField]        string[] s;
    /// <summary>
    /// Marked for serialization here, so the time that the checksum depends on is kept together
    /// with the other fields.
    /// </summary>
    [SerializeField]        DateTime    updateTime;
    [SerializeField]        string  cs;

    // ///////////////////////////////////////// //
    //              CONSTRUCTORS                 //
    // ///////////////////////////////////////// //

    // constructor
    public AntiXiitInt(int value, string cliKey=null)
    {
        // The integer Random.Range excludes its upper bound, so each offset lies in -10000..9999
        // plus a share drawn from -value..value-1.
        a = UnityEngine.Random.Range(-10000,10000) + UnityEngine.Random.Range(-value,value);
        b = UnityEngine.Random.Range(-10000,10000) + UnityEngine.Random.Range(-value,value);
        // c is the remainder, so the sum is exact; for value 7 with a = 3000 and b = -200, c is
        // -2793.
        c = value - a - b;

        s = new string[3] {
            Strings.RandomAlphaNum(UnityEngine.Random.Range(3,10)),
            Strings.RandomAlphaNum(UnityEngine.Random.Range(3,10)),
            Strings.RandomAlphaNum(UnityEngine.Random.Range(3,10))
        };

        updateTime = System.DateTime.Now;
        // Must follow every assignment above, since CalcCS hashes the parts, salts and updateTime.
        cs = CalcCS(cliKey);
    }

    // read raw value
    public int ReadValue(string cliKey=null)
    {
        if(Hacked(cliKey))
        {
            throw new XiitException("AntiXiitInt Tampered.");
        }
        // The parts are summed as long and cast back to int, which matches the original int
        // because the sum equals it exactly.
        return (int)(a+b+c);
    }

    // read raw value without proper checks
    public int ReadUnsafe()
    {
        return (int)(a+b+c);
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
        // The time parities choose the ordering and case of each hashed segment; the client key is
        // appended at the end, and nothing is appended when it is null.
        return Crypt.sha1( ((updateTime.Hour%2 == 0)?(a+""+s[0]+""+b+""+c).ToUpper():(""+s[0]+""+b+""+a+""+c).ToLower())
            + (updateTime.Second + a).ToString()
            + ((updateTime.Minute%2 == 0)?(a+""+s[1]).ToUpper():(""+b+""+s[1]+""+c).ToLower()) +  ""
            + (b-updateTime.Hour).ToString()
            + ((updateTime.Second%2 == 0)?(s[2]+""+b+""+c):(s[1]+""+a+""+b)) + ""
            + (c+2*updateTime.Millisecond).ToString()
            + ((updateTime.Millisecond%2 == 0)?(a+""+s[2]+""+b):(c+""+s[2]+""+a)) + ""
            + updateTime.ToString() + (key == null ? string.Empty : key));
    }

    ///////////////////////////////////////////////////////////////////////
    // DEBUG
    ///////////////////////////////////////////////////////////////////////

    // to string
    public override string ToString()
    {
        return string.Format("[AXI "+this.ReadUnsafe()+"]");
    }

    // test a value
    static void Test(int invalue)
    {
        try
        {
            AntiXiitInt o1 = (AntiXiitInt)invalue;
            int outvalue = (int)o1;

            if(outvalue != invalue)
            {
                SLog.e("AntiXiitInt::Test - Mismatch: out value for "+invalue+" is "+outvalue+"!");
            }
        }
        catch(XiitException e)
        {
            SLog.e("AntiXiitFloat::Test - test with "+invalue+" gave us XiitException "+e+"!");
        }
    }

    // test variables
    public static void Test()
    {
        Test(0);
        Test(1);
        Test(-1);
        Test(1005550);
        Test(-1005550);
        Test(1430349409);
        Test(-1430349409);

        // Adds ten random values drawn between int.MinValue and int.MaxValue, with the upper bound
        // excluded.
        for(int i = 0; i < 10; i++)
            Test(UnityEngine.Random.Range(int.MinValue,int.MaxValue));
    }

    // ///////////////////////////////////////// //
    //              OVERRIDES                    //
    // ///////////////////////////////////////// //

    // implicit cast from int to AntiXiitInt
    static public implicit operator AntiXiitInt(int value)
    {
        return new AntiXiitInt(value);
    }

    /// <summary>
    /// Uses a null key, so it throws XiitException for instances built with a non-null client key.
    /// </summary>
    static public explicit operator int(AntiXiitInt value)
    {
        return value.ReadValue();
    }
}


} // NS ElriNex
