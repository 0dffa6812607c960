// Stand-in for the Vectrosity line-drawing library: three game files import the namespace but use none of its types,
// so a placeholder type is all the `using Vectrosity;` needs.
namespace Vectrosity
{
	internal static class NamespacePlaceholder { }
}
