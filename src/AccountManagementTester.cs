/*
 * Instantiates the account manager prefab held by Dir.gm inside a coroutine started from Start,
 * then destroys that instance's game object straight away.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using ElriNex;

public class AccountManagementTester : MonoBehaviour
{
    void Start ()
    {
        this.StartCoroutine( this.RunTestsRoutine() );
    }
    
    private IEnumerator RunTestsRoutine()
    {
        OurAccountManager tam = Instantiate( Dir.gm.accountManagerPrefab ) as OurAccountManager;
        Destroy( tam.gameObject );
        yield break;
    }
}
