// Stand-in for the Unity engine's smaller namespaces that the scripts import: UnityEngine.Rendering
// (SplashScreen: no splash screen plays here, so it has always finished) and namespaces that are
// imported but from which no type is used, declared so that the using directives resolve (a
// namespace exists in a built assembly only through a type, hence one internal marker each).
namespace UnityEngine.Rendering
{
	public static class SplashScreen
	{
		public static bool isFinished
		{
			get { return true; }
		}
	}
}

namespace UnityEngine.U2D { internal static class NamespaceMarker { } }
namespace UnityEngine.Video { internal static class NamespaceMarker { } }
namespace UnityEngine.Networking { internal static class NamespaceMarker { } }
namespace UnityEngine.Assertions { internal static class NamespaceMarker { } }
namespace UnityEngine.Assertions.Must { internal static class NamespaceMarker { } }
namespace UnityEngine.Diagnostics { internal static class NamespaceMarker { } }
namespace UnityEngine.Scripting { internal static class NamespaceMarker { } }
