using System;

namespace Raltero.Utils
{
	/// <summary>
	/// Marks a member that may be called from any thread.
	/// </summary>
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public sealed class ThreadSafeAttribute : Attribute
	{
	}
}
