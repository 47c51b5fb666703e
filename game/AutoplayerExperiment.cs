/*
 * Holds the settings for an autoplayer experiment: where the level data and the seeds come from,
 * and how many times each seed is repeated. Level data and seeds each choose a source through
 * DataInput. GetLevelDataList and GetSeedList read the fields for that source when they are
 * called. They return the stored list itself, so callers and this object share one list.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class AutoplayerExperiment
{
    /// <summary>
    /// Chooses where a list comes from. Level data and seeds each keep their own choice, and only
    /// the inspector fields headed for that choice are read.
    /// </summary>
    public enum DataInput
    {
        RandomAutogenerate,
        LoadFromCSV,
        Manual
    }


    [Header("Level data settings")]
    [SerializeField] private DataInput levelDataInput;
    [SerializeField, Header("--- used for csv input")] private TextAsset levelCSVList;
    [SerializeField, Header("--- used for manual input")] private List<M3_LevelData> levelDataList;

    [Header("Seed settings")]
    public int repeatCountForEachSeed;
    
    [SerializeField] private DataInput seedInput;
    [SerializeField, Header("--- used for random generated input")] private int seedListCount;
    [SerializeField, Header("--- used for csv input")] private TextAsset seedCSVList;
    [SerializeField, Header("--- used for manual input")] private List<int> seedList;

    public List<M3_LevelData> GetLevelDataList()
    {
        switch (levelDataInput)
        {
            case DataInput.RandomAutogenerate:
                // Random level data only logs an error. The method still returns the serialized
                // level list unchanged.
                Debug.LogError("Random LevelDataList is not supported in autoplayer experiments");
                break;
            case DataInput.LoadFromCSV:
                ReadLevelsFromCSV();
                break;
            case DataInput.Manual:
                break;
            default:
                break;
        }

        return levelDataList;
    }

    public List<int> GetSeedList()
    {
        switch (seedInput)
        {
            case DataInput.RandomAutogenerate:
                // Clearing first means each call yields exactly seedListCount new seeds. A count
                // of zero or less leaves the list empty.
                seedList.Clear();
                for (int i = 0; i < seedListCount; i++)
                {
                    seedList.Add(AM.Rand.UniformRangeInt(1, int.MaxValue));
                }
                break;
            case DataInput.LoadFromCSV:
                // The asset is one comma-separated line of integers, so "5,17,42" appends 5, 17
                // and 42 after whatever the list already holds. An empty or non-numeric entry
                // makes Convert.ToInt32 throw FormatException.
                string[] values = seedCSVList.text.Split(',');
                seedList.AddRange(values.Select(s => System.Convert.ToInt32(s)));
                break;
            case DataInput.Manual:
                break;
            default:
                break;
        }

        return seedList;
    }

    public void ReadLevelsFromCSV()
    {
        string[] lines = levelCSVList.text.Split(',');
    }
}
