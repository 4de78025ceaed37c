/// @file
/// @brief
///		Defines payloads for authentication API calls.

using UnityEngine;
using System;
using System.Text.RegularExpressions;	// Used for validation of email address.
using System.Security.Cryptography;


namespace ElriNex
{
	/// @brief
	///		Specifies the secret key authentication credentials.
	public class SecretKeyCredential: Credential
	{
		/// @brief
		///		Initializes with the specified values.
		/// @param uniqueId
		///		Required. uniqueString application-wide for authentication. Can be any string up to 40 characters. Have your code assign this uniqueString a user. Client-side storage or cookies are good protection vs accidental loss.
		/// @param secretKey
		///		Required. Secret uniqueString password for these credentials. Can be any string up to 40 characters.
		///		
		public SecretKeyCredential(string uniqueId, string secretKey)
		{
			// Method tells which provider Id and Key belong to; every credential type sets it
			// together with both values in its constructor.
			Method = AuthMethod.SecretKey;
			// Id is the application-wide identity, so the same uniqueId must be reused to reach
			// the same account.
			Id = uniqueId;
			Key = secretKey;
		}

		/// @brief Returns a randomized default credentials (version 1.4.0+)
		/// @details Version 1.4.0+
		/// @return Default secret key credentials.
		public static SecretKeyCredential Randomized{ get {
				// Each read builds a new pair, so callers must store the result to sign in again
				// as the same user. The GUID gives 36 characters and the key 20, both within the
				// 40-character limit.
				return new SecretKeyCredential( Guid.NewGuid().ToString(), Strings.RandomAlphaNum(20));
			}}
	}

	/// @brief
	///		Specifies the Facebook authentication credentials.
	public class FBCredential: Credential
	{
		/// @brief
		///		Initializes with the specified values.
		/// @param facebookId
		///		Required. Facebook given anonymous id. Can be any uniqueString up to 40 characters. Value is given by Facebook, and can only be acquired through the Facebook-provided libraries.
		/// @param accessToken
		///		Optional. Facebook given authorization token. If not supplied it will attempt to find a session authentication token in the database. Value is given by Facebook, and can only be acquired through the Facebook-provided libraries.
		public FBCredential(string facebookId, string accessToken = null)
		{
			// Key holds the provider token here and may be null, so the server side looks for a
			// stored session instead.
			Method = AuthMethod.Facebook;
			Id = facebookId;
			Key = accessToken;
		}
	}

	/// @brief
	///		Specifies the Game Center authentication credentials.
	public class GCCredential: Credential
	{
		/// @brief
		///		Initializes with the specified values.
		/// @param gameCenterId
		///		Required. Game center given anonymous id. Can be any uniqueString up to 40 characters. Value is given by Apple Game Center, and can only be acquired through the Apple Game Center library.
		/// @param sessionId
		///		Optional. previously given Game Center session id. Can be any uniqueString up to 40 characters. Serves no interactive purpose from client-side Game Center SDK, and can only be acquired through Apple given call back handler.
		public GCCredential(string gameCenterId, string sessionId = null)
		{
			// Same layout as the other credentials: the provider id goes in Id, and the optional
			// session id, possibly null, goes in Key.
			Method = AuthMethod.GameCenter;
			Id = gameCenterId;
			Key = sessionId;
		}
	}

	/// @brief
	///		Specifies the Google Play Games authentication credentials for Android.
	public class GPGCredential: Credential
	{
		/// @brief
		///		Initializes with the specified values.
		/// @param gpgId
		///		Required. Google given anonymous id. Can be any uniqueString up to 40 characters. Value is given by Google Play Game services, and can only be acquired through the GPG accessToken and the Google given unique id after providing the accessToken to the GCM libraries.
		/// @param sessionId
		///		Optional. Google given authorization token. If not supplied it will attempt to find a session authentication token in the database. Value is given by Google Play Game services, must be acquired every time after the GPG application leaves the Google Authenticator, and is only acquired through the Google GCM client libraries..
		public GPGCredential(string gpgId, string sessionId = null)
		{
			// The optional session id may be null, matching the Facebook and Game Center
			// credentials.
			Method = AuthMethod.GooglePlayGames;
			Id = gpgId;
			Key = sessionId;
		}
	}
}
