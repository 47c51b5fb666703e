// Stand-in for the Spine runtime's SkeletonData and Skeleton (namespace Spine): the animations and skins a skeleton
// knows, the current skin and the horizontal flip. No skeleton file is read: a name that is asked for and not yet known
// is taken as a new animation (lasting DefaultAnimationDuration) or skin, so any name the game plays works.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class SkeletonData
	{
		/// <summary>Stand-in setting: the length given to an animation that is first asked for by name.</summary>
		public static float DefaultAnimationDuration = 1f;

		readonly List<Animation> m_animations = new List<Animation>();
		readonly List<Skin> m_skins = new List<Skin>();

		public SkeletonData()
		{
			DefaultSkin = new Skin("default");
			m_skins.Add(DefaultSkin);
		}

		public string Name { get; set; }
		public Skin DefaultSkin { get; }
		public List<Animation> Animations { get { return m_animations; } }
		public List<Skin> Skins { get { return m_skins; } }

		public Animation FindAnimation(string animationName)
		{
			if (animationName == null) throw new ArgumentNullException(nameof(animationName), "animationName cannot be null.");
			foreach (var a in m_animations) if (a.Name == animationName) return a;
			return null;
		}

		public Skin FindSkin(string skinName)
		{
			if (skinName == null) throw new ArgumentNullException(nameof(skinName), "skinName cannot be null.");
			foreach (var s in m_skins) if (s.Name == skinName) return s;
			return null;
		}

		/// <summary>The named animation, added with DefaultAnimationDuration when it isn't known yet (an empty name never is).</summary>
		internal Animation GetOrAddAnimation(string animationName)
		{
			var a = FindAnimation(animationName);
			if (a != null) return a;
			if (animationName.Length == 0) throw new ArgumentException("Animation not found: " + animationName, nameof(animationName));
			a = new Animation(animationName, DefaultAnimationDuration);
			m_animations.Add(a);
			return a;
		}

		internal Skin GetOrAddSkin(string skinName)
		{
			var s = FindSkin(skinName);
			if (s != null) return s;
			if (skinName.Length == 0) throw new ArgumentException("Skin not found: " + skinName, nameof(skinName));
			s = new Skin(skinName);
			m_skins.Add(s);
			return s;
		}
	}

	public class Skeleton
	{
		public Skeleton(SkeletonData data)
		{
			if (data == null) throw new ArgumentNullException(nameof(data), "data cannot be null.");
			Data = data;
			Skin = data.DefaultSkin;
		}

		public SkeletonData Data { get; }
		public Skin Skin { get; set; }
		/// <summary>Mirrors the skeleton horizontally.</summary>
		public bool FlipX { get; set; }

		public void SetSkin(string skinName)
		{
			if (skinName == null) throw new ArgumentNullException(nameof(skinName), "skinName cannot be null.");
			SetSkin(Data.GetOrAddSkin(skinName));
		}

		public void SetSkin(Skin newSkin) { Skin = newSkin; }
	}
}
