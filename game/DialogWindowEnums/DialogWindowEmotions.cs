/*
 * Character emotions for dialog windows, with Neutral as the default value, plus four slot
 * positions starting with Slot1.
 */
namespace DialogWindowEnums
{
    public enum Emotions
    {
        Neutral,
        Happy,
        Sad,
        Angry,
        Friendly,
        Thinking,
        Nostalgic,
        Scared,
        Surprised
    }
    public enum Slot
    {
        Slot1,
        Slot2,
        Slot3,
        Slot4
    }
}
