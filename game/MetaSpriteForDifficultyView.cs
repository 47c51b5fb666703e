/*
 * On each object change, picks the sprite for the level path's current difficulty and sets it on
 * an image.
 */
using AM.MetaSystem;
using AM.SceneSystem;
using UnityEngine;
using UnityEngine.UI;

public class MetaSpriteForDifficultyView : MetaView<MetaLevelPath>
{
    [SerializeField] private Image m_targetImage;
    [Header("Sprites for difficulty")]
    [SerializeField] private Sprite normal;
    [SerializeField] private Sprite hard;
    [SerializeField] private Sprite veryHard;
    
    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();
        // The object is used without a null check, so a level path must be assigned whenever the
        // object changes.
        var data = GetObject();
        SetSpriteForDifficulty(data.CurrLevelDifficulty);
    }
    
    private void SetSpriteForDifficulty(MetaMatch3LevelDifficulty difficulty)
    {
        // Any difficulty other than Hard or VeryHard falls back to the normal sprite.
        Sprite sprite = normal;
        
        if (difficulty == MetaMatch3LevelDifficulty.Hard)
        {
            sprite = hard;
        }
        else if (difficulty == MetaMatch3LevelDifficulty.VeryHard)
        {
            sprite = veryHard;
        }
        
        Utils.Helpers.SetImage(m_targetImage, sprite);   
    }
}
