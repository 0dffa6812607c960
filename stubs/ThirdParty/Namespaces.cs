// Stand-in for the engine namespaces UnityEngine.UI, UnityEngine.SceneManagement and UnityEngine.EventSystems:
// ResetOrigin.cs imports them but uses none of their types, and a `using` needs the namespace to exist, so each
// holds one tiny placeholder.
namespace UnityEngine.UI
{
	internal static class NamespacePlaceholder { }
}

namespace UnityEngine.SceneManagement
{
	internal static class NamespacePlaceholder { }
}

namespace UnityEngine.EventSystems
{
	internal static class NamespacePlaceholder { }
}
