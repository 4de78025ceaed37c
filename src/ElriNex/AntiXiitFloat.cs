/*
 * Stores a float as three random doubles whose sum is the value, and protects them with a SHA-1
 * checksum. The checksum covers the parts, three random salt strings, the creation time and an
 * optional client key. The constructor fills the parts and salts, stamps the time and computes the
 * checksum. ReadValue recomputes the checksum through Hacked and throws XiitException on a
 * mismatch before it sums the parts; ReadUnsafe and ToString sum without checking. Whatever key is
 * given at construction must be given again to ReadValue or Hacked, or the checksums differ.
 */
using System;
using UnityEngine;

namespace ElriNex
{
[Serializable]
public class AntiXiitFloat
{
    [SerializeField]        double a;
    [SerializeField]        double b;
    [SerializeField]        double c;
    /// <summary>
    /// Random alphanumeric salts of 3 to 9 characters each, mixed into the checksum input only.
    /// </summary>
    [SerializeField]        string[]    s;
    /// <summary>
    /// Set once in the constructor; CalcCS reads its hour, minute, second and millisecond and its
    /// full text form.
    /// </summary>
    DateTime    updateTime;
    [SerializeField]        string  cs;

    // ///////////////////////////////////////// //
    //              CONSTRUCTORS                 //
    // ///////////////////////////////////////// //

    // constructor
    public AntiXiitFloat(float value, string cliKey=null)
    {
        s = new string[3] {
            Strings.RandomAlphaNum(UnityEngine.Random.Range(3,10)),
            Strings.RandomAlphaNum(UnityEngine.Random.Range(3,10)),
            Strings.RandomAlphaNum(UnityEngine.Random.Range(3,10))
        };

        // Each part is a random offset in about ±10000 plus a random share of the value, so no
        // single field holds the number itself.
        a = UnityEngine.Random.Range(-10000f,10000f) + UnityEngine.Random.Range(-value,value);
        b = UnityEngine.Random.Range(-10000f,10000f) + UnityEngine.Random.Range(-value,value);
        // c takes the remainder so a+b+c equals value; for value 5 with a = 1200.5 and b = -300, c
        // is -895.5.
        c = value-a-b;

        updateTime = DateTime.Now;
        // Computed last because CalcCS reads the parts, the salts and updateTime, all of which
        // must already be set.
        cs = CalcCS(cliKey);
    }

    // read raw value
    public float ReadValue(string cliKey=null)
    {
        if(Hacked(cliKey))
        {
            throw new XiitException("AntiXiitNumber Tampered.");
        }
        // The parts are summed in double and only then cast back to float.
        return (float)(a+b+c);
    }

    // read raw value without proper checks
    public float ReadUnsafe()
    {
        return (float)(a+b+c);
    }

    // hack check
    public bool Hacked(string cliKey=null)
    {
        // Any change to a part, a salt or the stored checksum, or a key different from the one
        // used at construction, makes the recomputed hash differ.
        if(CalcCS(cliKey) != cs)
        {
            return true;
        }
        return false;
    }

    // calc chekcsum
    string CalcCS(string key)
    {
        // The parity of the hour, minute, second and millisecond picks which ordering and letter
        // case of parts and salts goes into each segment; a null key appends nothing.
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
        return string.Format("[AXF "+this.ReadUnsafe()+"]");
    }

    // test a value
    static void Test(float invalue)
    {
        try
        {
            // Round-trips through the implicit and explicit casts, both of which use a null client
            // key.
            AntiXiitFloat o1 = (AntiXiitFloat)invalue;
            float outvalue = (float)o1;

            if(outvalue != invalue)
            {
                SLog.e("AntiXiitFloat::Test - Mismatch: out value for "+invalue+" is "+outvalue+"!");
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
        Test(0.0f);
        Test(1.0f);
        Test(-1.0f);
        Test(Mathf.PI);
        Test(-Mathf.PI);
        Test(1005550.9f);
        Test(-1005550.9f);
        Test(143093419243.4f);
        Test(-143093419243.4f);
    }

    // ///////////////////////////////////////// //
    //              OVERRIDES                    //
    // ///////////////////////////////////////// //

    // implicit cast from float to AntiXiitFloat
    static public implicit operator AntiXiitFloat(float value)
    {
        return new AntiXiitFloat(value);
    }

    /// <summary>
    /// Reads with a null key, so an instance built with a non-null key throws XiitException here.
    /// </summary>
    static public explicit operator float(AntiXiitFloat value)
    {
        return value.ReadValue();
    }
}
} // NS ElriNex
