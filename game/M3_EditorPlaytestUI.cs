/*
 * An editor playtest display that, on each frame while a level is loaded, shows moves left and the
 * name and count of the three task slots. Enabling it resets every cheat tool to its initial
 * count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using MetaModel;

public class M3_EditorPlaytestUI : MonoBehaviour
{
	[SerializeField]
	Text movesLeftValue;

	[SerializeField]
	Text task1Name;
	[SerializeField]
	Text task2Name;
	[SerializeField]
	Text task3Name;

	[SerializeField]
	Text task1Value;
	[SerializeField]
	Text task2Value;
	[SerializeField]
	Text task3Value;

	[SerializeField]
	List<MetaTool> cheatTools;

	void OnEnable()
	{
		foreach (MetaTool tool in cheatTools)
		{
			tool.Count = tool.InitialCount;
		}
	}

	void Update ()
	{
		if (MetaMatch3Level.CurrentLevel == null)
		{
			return;
		}

		movesLeftValue.text = MetaMatch3Level.CurrentLevel.MovesLeft.ToString();
		
		SetTaskUITexts(MetaMatch3Level.CurrentLevel.m_levelData.m_task1, task1Name, task1Value);
		SetTaskUITexts(MetaMatch3Level.CurrentLevel.m_levelData.m_task2, task2Name, task2Value);
		SetTaskUITexts(MetaMatch3Level.CurrentLevel.m_levelData.m_task3, task3Name, task3Value);
	}

	void SetTaskUITexts(MetaMatch3Task task, Text name, Text value)
	{
		// An empty task slot blanks both texts, so values from an earlier level don't stay on
		// screen.
		if (task == null)
		{
			name.text = "";
			value.text = "";
			return;
		}

		name.text = task.name;
		// The value shown is the level's repetition count for the task's type.
		value.text = MetaMatch3Level.CurrentLevel.GetTaskRepetitionCount(task.TaskType).ToString();
	}
}
