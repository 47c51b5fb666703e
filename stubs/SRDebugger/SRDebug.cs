// Stand-in for SRDebugger's SRDebug entry point, its debug service (SRDebug.Instance), the docked console and
// SRDebugger.DefaultTabs. The in-game debug panel is not rebuilt: the service keeps what the game asks of it (panel shown
// and on which tab, option containers added, options pinned by name, console docked) and shows nothing.
using System.Collections.Generic;

public static class SRDebug
{
	static SRDebugger.DebugService s_instance;

	/// <summary>The debug service: null until Init.</summary>
	public static SRDebugger.DebugService Instance { get { return s_instance; } }

	/// <summary>Sets up the debug service; a second call keeps the first one.</summary>
	public static void Init()
	{
		if (s_instance == null) s_instance = new SRDebugger.DebugService();
	}
}

namespace SRDebugger
{
	public enum DefaultTabs
	{
		Console
	}

	public class DockConsoleService
	{
		public bool IsVisible { get; set; }
	}

	public class DebugService
	{
		readonly List<object> m_containers = new List<object>();
		readonly List<string> m_pinned = new List<string>();
		bool m_panelVisible;
		DefaultTabs m_tab;

		internal DebugService() { }

		public DockConsoleService DockConsole { get; } = new DockConsoleService();

		public void ShowDebugPanel(DefaultTabs tab, bool inputFocus)
		{
			m_panelVisible = true;
			m_tab = tab;
		}

		public void HideDebugPanel() { m_panelVisible = false; }

		/// <summary>Adds an object whose public methods and properties become options (once per object).</summary>
		public void AddOptionContainer(object container)
		{
			if (container != null && !m_containers.Contains(container)) m_containers.Add(container);
		}

		/// <summary>Pins the option with this name (a method or property name of a container) to the screen.</summary>
		public void PinOption(string name)
		{
			if (!string.IsNullOrEmpty(name) && !m_pinned.Contains(name)) m_pinned.Add(name);
		}

		public void ClearPinnedOptions() { m_pinned.Clear(); }
	}
}
