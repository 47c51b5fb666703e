using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using AM;
using UnityEngine;

namespace GameHost
{
	/// <summary>
	/// Tells, beside the game's own log, where the start stands: when each bootstrap element ends (elements run one at a
	/// time, so an element ends when the bootstrap logs the next one's start, the last when it logs "Finished Bootstrap")
	/// and when each singleton has finished initializing (its Initialized turns true).
	/// </summary>
	public sealed class BootWatch : IDisposable
	{
		static readonly Regex s_elementStart = new Regex(@"\bBootstrap_(\w+)$");
		readonly List<KeyValuePair<string, PropertyInfo>> m_singletons;
		readonly HashSet<string> m_initialized = new HashSet<string>();
		string m_element;

		/// <summary>The bootstrap has run all its elements.</summary>
		public bool ChainFinished { get; private set; }

		public BootWatch()
		{
			// Each Singleton<T> of the game, by T (Meta is the MetaManager singleton).
			m_singletons = typeof(Bootstrap).Assembly.GetTypes()
				.SelectMany(BaseTypes)
				.Where(b => b.IsGenericType && !b.ContainsGenericParameters && b.GetGenericTypeDefinition() == typeof(Singleton<>))
				.Distinct()
				.Select(b => new KeyValuePair<string, PropertyInfo>(b.GetGenericArguments()[0].Name, b.GetProperty("Initialized", BindingFlags.Public | BindingFlags.Static)))
				.ToList();
			Application.logMessageReceived += OnLog;
		}

		static IEnumerable<Type> BaseTypes(Type type)
		{
			for (var b = type.BaseType; b != null; b = b.BaseType) yield return b;
		}

		void OnLog(string message, string stackTrace, LogType type)
		{
			if (message.StartsWith("[Host]")) return;
			var start = s_elementStart.Match(message);
			if (start.Success && !message.Contains("Initialize: "))
			{
				Ended();
				m_element = start.Groups[1].Value;
			}
			else if (message.EndsWith("Finished Bootstrap"))
			{
				Ended();
				ChainFinished = true;
			}
		}

		void Ended()
		{
			if (m_element != null) Debug.Log($"[Host] Bootstrap element {m_element} ended (frame {Time.frameCount})");
			m_element = null;
		}

		/// <summary>Called before each frame: reports the singletons initialized since.</summary>
		public void Check()
		{
			foreach (var singleton in m_singletons)
				if (!m_initialized.Contains(singleton.Key) && (bool)singleton.Value.GetValue(null))
				{
					m_initialized.Add(singleton.Key);
					Debug.Log($"[Host] {singleton.Key} initialized (frame {Time.frameCount})");
				}
		}

		public void Dispose() { Application.logMessageReceived -= OnLog; }
	}
}
