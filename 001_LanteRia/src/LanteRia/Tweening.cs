// UiPowerUp.cs imports this namespace; none of the types it uses come from it.
namespace LanteRia.Tweening
{
}
