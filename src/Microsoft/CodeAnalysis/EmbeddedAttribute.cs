/*
 * Declares an empty, sealed, internal attribute type called EmbeddedAttribute that carries no
 * data.
 */
namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : System.Attribute
	{
	}
}
