using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;

namespace ElriNex
{
	/// @brief
	///		Utility functions related to cryptography.
	public static class Crypt
	{
		/// @brief
		///		Generates a sha1 hash based on the supplied string.
		/// @param source
		///		String to hash.
		/// @return
		///		String hashed to sha1. Hex string.
		public static string sha1 (string source)
		{
			// ASCII encoding turns every non-ASCII character into '?', so two strings that differ
			// only in such characters hash the same.
			ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
			SHA1 sha = new SHA1CryptoServiceProvider();
			
			// Produces 20 bytes, which become 40 hex characters once the dashes are removed.
			byte[] hash = sha.ComputeHash (encoding.GetBytes (source));
			// Must be lower case.
			return BitConverter.ToString (hash).Replace ("-", String.Empty).ToLower();
		}
	}
}
