/*
 * Assigning Target glides the object there over one second via iTween.
 */
using UnityEngine;

public class HelpPointer : MonoBehaviour2D {

    public Vector3 Target
    {
        get { return _target; }
        set {
            _target = value;
            iTween.MoveTo( gameObject, _target, 1f );
        }
    }

    private Vector3 _target;
}
