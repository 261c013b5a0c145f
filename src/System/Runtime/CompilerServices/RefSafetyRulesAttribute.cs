/*
 * Declares a sealed internal attribute that can be placed once on a module and records a single
 * integer, Version, given to its constructor.
 */
namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
	internal sealed class RefSafetyRulesAttribute : Attribute
	{
		public readonly int Version;

		public RefSafetyRulesAttribute(int version)
		{
			this.Version = version;
		}
	}
}
