namespace AM.ActionSystem
{
    /// <summary>
    /// Chooses which single EventsManager dialog event a conversation trigger or wait step listens
    /// to.
    /// </summary>
    public enum ActionTriggerConversationMode { OnStart, OnStepStart, OnEnd }
}
