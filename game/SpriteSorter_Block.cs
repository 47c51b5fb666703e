/*
 * Marks a GameObject as either a branch block or an object block and exposes that serialized
 * choice read-only.
 */
using UnityEngine;

public class SpriteSorter_Block : MonoBehaviour
{
    public enum BlockTypeType
    {
        BlockBranch,
        BlockObject
    }

    [SerializeField]
    private BlockTypeType m_blockType;

    public BlockTypeType BlockType => m_blockType;
}
