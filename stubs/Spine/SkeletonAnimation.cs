// Stand-in for spine-unity: the skeleton data asset and the SkeletonAnimation / SkeletonGraphic components that advance their AnimationState each frame.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Spine.Unity
{
	/// <summary>
	/// The exported skeleton, reduced to its animation names (each one second long). The project's own
	/// set-up code makes one with Create, as the Spine importer would have.
	/// </summary>
	public class SkeletonDataAsset : ScriptableObject
	{
		public List<string> animationNames = new List<string>();
		SkeletonData m_SkeletonData;

		public static SkeletonDataAsset Create(string name, params string[] animationNames)
		{
			var asset = CreateInstance<SkeletonDataAsset>();
			asset.name = name;
			asset.animationNames.AddRange(animationNames);
			return asset;
		}

		public SkeletonData GetSkeletonData(bool quiet)
		{
			if (m_SkeletonData == null)
			{
				m_SkeletonData = new SkeletonData();
				foreach (string n in animationNames)
					if (m_SkeletonData.FindAnimation(n) == null) m_SkeletonData.m_Animations.Add(new Animation(n, Animation.DefaultDuration));
			}
			return m_SkeletonData;
		}
	}

	/// <summary>The skeleton and state both components build from their asset, once per component (a copy builds its own).</summary>
	internal sealed class SkeletonInstance
	{
		internal int m_Owner;
		internal Skeleton m_Skeleton;
		internal AnimationState m_State;

		internal static SkeletonInstance Build(Object owner, SkeletonDataAsset asset, SkeletonInstance old, bool overwrite)
		{
			if (asset == null) return null;
			if (old != null && old.m_Owner == owner.GetInstanceID() && !overwrite) return old;
			SkeletonData data = asset.GetSkeletonData(false);
			return new SkeletonInstance { m_Owner = owner.GetInstanceID(), m_Skeleton = new Skeleton(), m_State = new AnimationState(data) };
		}

		internal void Update(float deltaTime)
		{
			m_State.Update(deltaTime);
			m_State.Apply(m_Skeleton);
		}

		internal string Describe(SkeletonDataAsset asset)
		{
			return "[spine " + asset.name + (m_Skeleton.m_Skin != null ? " skin " + m_Skeleton.m_Skin : "") + (m_Skeleton.m_Pose != "" ? " " + m_Skeleton.m_Pose : "") + "]";
		}
	}

	public class SkeletonAnimation : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		SkeletonInstance m_Instance;

		public Skeleton Skeleton { get { Initialize(false); return m_Instance?.m_Skeleton; } }
		public AnimationState AnimationState { get { Initialize(false); return m_Instance?.m_State; } }

		public static SkeletonAnimation NewSkeletonAnimationGameObject(SkeletonDataAsset skeletonDataAsset)
		{
			var go = new GameObject("New Spine GameObject");
			SkeletonAnimation sa = go.AddComponent<SkeletonAnimation>();
			sa.skeletonDataAsset = skeletonDataAsset;
			sa.Initialize(false);
			return sa;
		}

		public void Initialize(bool overwrite) { m_Instance = SkeletonInstance.Build(this, skeletonDataAsset, m_Instance, overwrite); }

		void Awake() { Initialize(false); }

		void Update() { Update(Time.deltaTime); }

		public void Update(float deltaTime)
		{
			Initialize(false);
			m_Instance?.Update(deltaTime);
		}

		internal override string Describe() { return isActiveAndEnabled && m_Instance != null ? m_Instance.Describe(skeletonDataAsset) : null; }
	}

	/// <summary>The UI skeleton. Graphic is no MonoBehaviour here, so a hidden driver object calls Update each frame.</summary>
	public class SkeletonGraphic : MaskableGraphic
	{
		public SkeletonDataAsset skeletonDataAsset;
		/// <summary>While set, the per-frame update is skipped (Update(float) still applies).</summary>
		public bool freeze;
		SkeletonInstance m_Instance;

		public RectTransform rectTransform => transform as RectTransform;
		public Skeleton Skeleton { get { Initialize(false); return m_Instance?.m_Skeleton; } }
		public AnimationState AnimationState { get { Initialize(false); return m_Instance?.m_State; } }

		public static SkeletonGraphic NewSkeletonGraphicGameObject(SkeletonDataAsset skeletonDataAsset, Transform parent, Material material)
		{
			var go = new GameObject("New Spine GameObject");
			go.transform.SetParent(parent, false);
			SkeletonGraphic sg = go.AddComponent<SkeletonGraphic>();
			sg.material = material;
			sg.skeletonDataAsset = skeletonDataAsset;
			sg.Initialize(false);
			return sg;
		}

		public void Initialize(bool overwrite)
		{
			m_Instance = SkeletonInstance.Build(this, skeletonDataAsset, m_Instance, overwrite);
			if (m_Instance != null) SkeletonGraphicDriver.Ensure();
		}

		public void Update()
		{
			if (freeze) return;
			Update(Time.deltaTime);
		}

		public void Update(float deltaTime)
		{
			Initialize(false);
			m_Instance?.Update(deltaTime);
		}

		internal override string Describe() { return isActiveAndEnabled && m_Instance != null ? m_Instance.Describe(skeletonDataAsset) : null; }
	}

	/// <summary>Lives on the hidden "[Spine]" object; its Update advances every active, enabled SkeletonGraphic.</summary>
	internal sealed class SkeletonGraphicDriver : MonoBehaviour
	{
		static SkeletonGraphicDriver s_Instance;

		internal static void Ensure()
		{
			if (s_Instance != null) return;
			var go = new GameObject("[Spine]");
			go.hideFlags = HideFlags.HideAndDontSave;
			DontDestroyOnLoad(go);
			s_Instance = go.AddComponent<SkeletonGraphicDriver>();
		}

		void Update()
		{
			foreach (GameObject g in Engine.ActiveObjects())
			{
				foreach (SkeletonGraphic sg in g.GetComponents<SkeletonGraphic>())
					if (sg.enabled && !((object)sg is MonoBehaviour)) sg.Update();
			}
		}
	}
}

namespace Spine.Unity.AttachmentTools
{
	/// <summary>Atlas repacking is not needed without the art; the namespace is what the code names.</summary>
	public static class AtlasUtilities { }
}
