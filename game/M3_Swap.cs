/*
 * Pair of fields for a swap. Orb values read each field's current orb on every access, so they
 * reflect later changes; this class never sets Evaluation.
 */
using System.Collections.Generic;
using System.Linq;

public class M3_Swap
{
    public List<M3_Field> Fields { get; private set; }
    public List<M3_Orb> Orbs => Fields.Select(f => f.Orb).ToList();
    public int Evaluation;

    public M3_Field Field1 => Fields[0];
    public M3_Field Field2 => Fields[1];
    public M3_Orb Orb1 => Field1.Orb;
    public M3_Orb Orb2 => Field2.Orb;

    public M3_Swap(M3_Field field1, M3_Field field2)
    {
        Fields = new List<M3_Field> {field1, field2};
    }
}
