/*
 * Game mode that places spawner orbs on fields whose descriptor has a positive spawner stage, and
 * becomes active once any spawner is placed. Init must run before LoadField, because each spawner
 * is given the level's spawn count read in Init.
 */
using System.Collections.Generic;
using AM.AudioSystem;
using Random = UnityEngine.Random;

public class M3_SpawnerMode : M3_Mode {
    [UnityEngine.SerializeField]
    private List<M3_StageSpawnerView> m_spawnerPrefabs;

     private bool m_active;
     public override bool Active => m_active;

     private int spawnerCount;

     public override void Init(M3_LevelLoader loader) {
          spawnerCount = loader.Match3Level.SpawnerSpawnCount;
     }

     public override void LoadField(M3_Field field, M3_FieldDescriptor fieldDescriptor, M3_LevelLoader loader) {
          if (fieldDescriptor.SpawnerStage <= 0) return;

          field.Orb = CreateSpawner(fieldDescriptor.SpawnerStage, fieldDescriptor.SpawnerColor);
          m_active = true;
     }

     /// <summary>
     /// Never creates ordinary orbs; returns false for every field.
     /// </summary>
     public override bool CreateOrb(M3_Field field) {
          return false;
     }

     private M3_SpawnerOrb CreateSpawner(int stage, int color) {
          return new M3_SpawnerOrb(this, stage, color, spawnerCount);
     }
     
     /// <summary>
     /// The color value indexes the prefab list directly, so it must be within the list's range.
     /// </summary>
     public M3_OrbView GetSpawnerPrefab(int color) {
          return m_spawnerPrefabs[color];
     }
     
     public override int GetFishPriority(M3_Orb orb) {
          return 0;
     }
}
