/*
 * An empty, sealed, internal attribute that carries no data; warnings are switched off for this
 * file.
 */
#pragma warning disable

namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
