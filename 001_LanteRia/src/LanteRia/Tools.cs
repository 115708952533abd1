// VibrationManager.cs imports this namespace; none of the types it uses come from it. Singleton<T>
// stays in the LanteRia namespace (LanteRia/Singleton.cs).
namespace LanteRia.Tools
{
}
