// Stand-in for Unity's ParticleSystem and its renderer: plain holders (nothing is simulated or drawn).
namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
	}

	public sealed class ParticleSystemRenderer : Renderer
	{
	}
}
