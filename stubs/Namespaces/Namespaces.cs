// Stand-in for libraries the game only imports (Fabric, Anti-Cheat Toolkit, Boomlagoon JSON, GorillaU Tilemap, UI Extensions): their namespaces.
namespace Fabric { internal static class FabricNamespace { } }

namespace CodeStage.AntiCheat.ObscuredTypes { internal static class ObscuredTypesNamespace { } }

namespace Boomlagoon.JSON { internal static class BoomlagoonJsonNamespace { } }

namespace GorillaU.Tilemap { internal static class GorillaTilemapNamespace { } }

namespace UnityEngine.UI.Extensions { internal static class UIExtensionsNamespace { } }
