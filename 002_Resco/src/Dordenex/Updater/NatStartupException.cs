using System;

namespace NatProcessManager
{
	/// <summary>
	/// Thrown when the updater cannot start (e.g. its resources cannot be loaded).
	/// </summary>
	public class NatStartupException : Exception
	{
		public NatStartupException(string message) : base(message)
		{
		}
	}
}
