// Stand-in for the namespaces Spine.Unity.AnimationTools and Spine.Unity.Examples of Spine's Unity runtime: the game
// names them in using-directives but calls nothing from them, so each holds only an internal marker that makes it exist.
namespace Spine.Unity.AnimationTools
{
	internal static class NamespaceMarker { }
}

namespace Spine.Unity.Examples
{
	internal static class NamespaceMarker { }
}
