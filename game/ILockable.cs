/// <summary>
/// Lock state that can be read and set, plus a write-only saved lock flag.
/// </summary>
public interface ILockable 
{ 
    bool Locked { set; get; }
    bool LockedSaved { set; }
}
