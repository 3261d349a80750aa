// Stand-in for library namespaces the plug-in imports but takes nothing from: each holds one empty marker
// type so that its using compiles.
namespace BepInEx.Configuration { internal static class Marker { } }
namespace BepInEx.Core.Logging.Interpolation { internal static class Marker { } }
namespace BepInEx.Unity.IL2CPP.Hook { internal static class Marker { } }
namespace GTFO.API.Components { internal static class Marker { } }
namespace GTFO.API.Resources { internal static class Marker { } }
namespace GTFO.API.Utilities { internal static class Marker { } }
namespace Il2CppInterop.Runtime.Runtime { internal static class Marker { } }
namespace Globals { internal static class Marker { } }

namespace FluffyUnderware.DevTools.Extensions
{
    public static class GameObjectExt
    {
        public static void Destroy(this UnityEngine.GameObject go) => UnityEngine.Object.Destroy(go);
    }
}
