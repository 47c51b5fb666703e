using System;
using AM.ScreenSystem;

public class M3_SandUnderlay : M3_FieldComponent {

    public event Action<M3_SandUnderlay> OnUnderlaySpread;
    private M3_OrbView m_view;

    #region M3_Underlay
    public M3_Field Field { get; set; }

    public bool Hit(bool hitCenter) {
        return false;
    }

    public bool HammerHit() {
        return false;
    }

    /// <summary>
    /// Sand is a target only while an orb sits above it, so spreading keeps going until every orb
    /// is covered.
    /// </summary>
    public bool IsHammerTarget() {
        // sand should receive target only if there is an orb above -> thus spreading should not stop until it covers every orb
        return Field.Orb != null;
    }

    public int FishPriority { get; }

    public void CreateView(M3_OrbView prefab) {
        m_view = M3_OrbPool.Instance.CreateOrbView(Field.CurrentWorldPosition, prefab, M3_OrbPool.M3_PrefabParent.UnderlayParent);
        // Raised only after the view is created, so listeners see the underlay on its field.
        OnUnderlaySpread?.Invoke(this);
    }
    #endregion
}
