// Namespaces the gates (005) import and take nothing from; a namespace of a referenced assembly needs a type to exist.
namespace beltatra.Common.Tools.Formatters
{
	static class NamespaceAnchor
	{
	}
}

namespace beltatra.Common.Tools.ValidationErrors
{
	static class NamespaceAnchor
	{
	}
}
