// Stand-in for UnityEngine: cameras and render textures with nothing drawn, particle systems that end at once, audio sources that play silently for the clip's length.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
	}

	public class Camera : Behaviour
	{
		public RenderTexture targetTexture { get; set; }
	}

	public class ParticleSystem : Component
	{
		public bool IsAlive() { return false; }
	}

	public class AudioSource : Behaviour
	{
		float m_EndTime = -1f;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool isPlaying => clip != null && (loop ? m_EndTime >= 0f : Time.time < m_EndTime);
		public void Play() { m_EndTime = clip != null ? Time.time + clip.length : -1f; }
		public void Stop() { m_EndTime = -1f; }
	}
}

// src only imports these namespaces; a namespace needs one public type to be found.
namespace UnityEngine.Networking { public class UnityWebRequest { } }
namespace UnityEngine.Assertions { public static class Assert { } }
namespace UnityEngine.Diagnostics { public static class Utils { } }
