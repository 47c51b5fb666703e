// Stand-in for the Spine runtime's Animation, Skin, Event and EventData (namespace Spine): plain holders of a name and a duration.
using System;

namespace Spine
{
	public class Animation
	{
		public Animation(string name, float duration)
		{
			if (name == null) throw new ArgumentNullException(nameof(name), "name cannot be null.");
			Name = name;
			Duration = duration;
		}

		public string Name { get; }
		/// <summary>Length in seconds of one play of the animation.</summary>
		public float Duration { get; set; }
		public override string ToString() { return Name; }
	}

	public class Skin
	{
		public Skin(string name)
		{
			if (name == null) throw new ArgumentNullException(nameof(name), "name cannot be null.");
			Name = name;
		}

		public string Name { get; }
		public override string ToString() { return Name; }
	}

	public class EventData
	{
		public EventData(string name)
		{
			if (name == null) throw new ArgumentNullException(nameof(name), "name cannot be null.");
			Name = name;
		}

		public string Name { get; }
		public override string ToString() { return Name; }
	}

	/// <summary>A keyed event of an animation. The stand-in's animations have no keys, so none is ever raised.</summary>
	public class Event
	{
		public Event(float time, EventData data)
		{
			if (data == null) throw new ArgumentNullException(nameof(data), "data cannot be null.");
			Time = time;
			Data = data;
		}

		public EventData Data { get; }
		public float Time { get; }
		public override string ToString() { return Data.Name; }
	}
}
