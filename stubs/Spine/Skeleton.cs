// Stand-in for the Spine runtime: skeleton data as a list of named animations, and a skeleton that keeps its skin and current pose.
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		internal readonly List<Animation> m_Animations = new List<Animation>();

		public Animation FindAnimation(string animationName)
		{
			foreach (Animation a in m_Animations) if (a.Name == animationName) return a;
			return null;
		}
	}

	public class Skeleton
	{
		internal string m_Skin;
		/// <summary>What AnimationState.Apply last posed: "name@time" per track.</summary>
		internal string m_Pose = "";

		/// <summary>Without the art there are no attachments to swap: the skin is kept by name.</summary>
		public void SetSkin(string skinName) { m_Skin = skinName; }

		public void SetSlotsToSetupPose() { m_Pose = ""; }
	}
}
