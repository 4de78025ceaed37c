/*
 * Holds login credentials. The abstract Credential exposes an auth method, an identifier and a
 * secret key, and only subclasses can set them through the protected setters. EmailCredential
 * fills these with the email and password and adds a verification flag. ToString shows the method
 * and Id but never the Key.
 */
using UnityEngine;

namespace ElriNex
{
public abstract class Credential
{
    protected Credential()
    {
    }

    public AuthMethod Method
    {
        get;
        protected set;
    }

    public string Id
    {
        get;
        protected set;
    }

    public string Key
    {
        get;
        protected set;
    }

    public override string ToString()
    {
        return string.Format("[Credential: Method={0}, Id={1}]", Method, Id);
    }
}

public class EmailCredential : Credential
{
    public EmailCredential(string email, string password, bool requireVerification=false)
    {
        Method = AuthMethod.EmailAndPassword;
        // The email becomes the Id and the password becomes the Key.
        Id = email;
        Key = password;
        RequireVerification = requireVerification;
    }

    public bool RequireVerification
    {
        get;
        protected set;
    }
}
}
