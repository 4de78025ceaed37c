/*
 * Base component with 2D shortcuts: x/y position and z rotation are read and written through the
 * transform. It also gives cached lookups of the Rigidbody2D, AudioSource and SpriteRenderer on
 * the same GameObject.
 */
using UnityEngine;

public class MonoBehaviour2D : MonoBehaviour
{
    Rigidbody2D _rigid;
    AudioSource _audio;
    SpriteRenderer _srenderer;
    
    public Vector2 Position
    {
        get
        {
            return transform.position;
        }
        // Keeps the existing z component and replaces only x and y.
        set
        {
            transform.position = new Vector3(value.x, value.y, transform.position.z);
        }
    }
    
    public Vector2 LocalPosition
    {
        get
        {
            return transform.localPosition;
        }
        set
        {
            transform.localPosition = new Vector3(value.x, value.y, transform.localPosition.z);
        }
    }

    public float Angle
    {
        get
        {
            return transform.eulerAngles.z;
        }
        // Replaces the whole rotation, so any x or y rotation is reset to 0.
        set
        {
            transform.eulerAngles = new Vector3(0, 0, value);
        }
    }
    
    public float LocalAngle
    {
        get
        {
            return transform.localEulerAngles.z;
        }
        set
        {
            transform.localEulerAngles = new Vector3(0, 0, value);
        }
    }

    public Rigidbody2D Rigid
    {
        get
        {
            // Fetched on first use and then cached; if no such component exists, the field stays
            // null and GetComponent runs again on each access.
            if (_rigid == null) _rigid = GetComponent<Rigidbody2D>();
            return _rigid;
        }
    }

    public AudioSource Audio
    {
        get
        {
            if (_audio == null) _audio = GetComponent<AudioSource>();
            return _audio;
        }
    }

    public SpriteRenderer SRenderer
    {
        get
        {
            if (_srenderer == null) _srenderer = GetComponent<SpriteRenderer>();
            return _srenderer;
        }
    }
}
