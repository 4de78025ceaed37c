using System;

namespace ElriNex
{
	/// <summary>
	/// Thrown when a protected value is found tampered with.
	/// </summary>
	public class XiitException : Exception
	{
		public XiitException(string message) : base(message)
		{}
	}
}
