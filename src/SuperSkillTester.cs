/*
 * Records the account's SuperSkill into prevSuperSkill on physics steps near midnight by either
 * the local clock or Dir.gm.Now, and returns early otherwise. At start the object is marked to
 * survive scene loads and then destroyed.
 */
using UnityEngine;
using System;

//  unused
public class SuperSkillTester : MonoBehaviour
{
    float prevSuperSkill;

	void Start()
	{
        DontDestroyOnLoad(gameObject);
        Destroy(gameObject);
	}

    void FixedUpdate()
    {
        DateTime clientTime = DateTime.Now;
        DateTime gmServerTime = Dir.gm.Now;

        bool clientPreSec = false;
        bool serverPreSec = false;

        // The window runs from 23:59:59.901 to 00:00:00.099; the same test is applied to the
        // server time below.
        if (clientTime.Hour == 23 && clientTime.Minute == 59 && clientTime.Second == 59 && clientTime.Millisecond > 900)
        {
            clientPreSec = true;
        }
        else if (clientTime.Hour == 0 && clientTime.Minute == 0 && clientTime.Second == 0 && clientTime.Millisecond < 100)
        {
            clientPreSec = true;            
        }

        if (gmServerTime.Hour == 23 && gmServerTime.Minute == 59 && gmServerTime.Second == 59 && gmServerTime.Millisecond > 900)
        {
            serverPreSec = true;
        }
        else if (gmServerTime.Hour == 0 && gmServerTime.Minute == 0 && gmServerTime.Second == 0 && gmServerTime.Millisecond < 100)
        {
            serverPreSec = true;
        }

        if (clientPreSec == false && serverPreSec == false)
        {
            return;
        }

        float newSS = Dir.acco.SuperSkill;
        if (newSS != prevSuperSkill)
        {
        }

        prevSuperSkill = newSS;
    }
}
