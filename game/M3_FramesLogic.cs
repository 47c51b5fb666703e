/*
 * Builds the visuals of a board frame: a checkerboard background sprite for each playable cell,
 * then border fragments chosen from the playable cells around each spot. BuildFrame walks a grid
 * of doubled resolution, where even/even points are cell corners, odd x with even y are horizontal
 * edges and even x with odd y are vertical edges, and queues a fragment for each point that needs
 * one. DrawFrame runs BuildFrame, turns every queued fragment into a SpriteRenderer object under
 * the parent, and clears the queue afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "M3FramesLogic", menuName = "M3 Frames Logic")]
public class M3_FramesLogic : ScriptableObject
{
    [SerializeField] private Sprite m_oddBoardSprite;
    [SerializeField] private Sprite m_evenBoardSprite;
    [SerializeField]
    private Sprite[] m_frameSprites = new Sprite[(int)FrameFragmentType.FrameFragmentTypeCount];
    List<FrameFragmentDataType> m_frameData = new List<FrameFragmentDataType>();
    [SerializeField] private Material customMaterial;

    /// <summary>
    /// board holds four bits for the corner above-left of cell (x, y): bit 0 is the cell itself,
    /// bit 1 the cell above, and bits 2 and 3, shifted in from the previous column, the left and
    /// above-left cells. Cell indices are clamped into the list's range.
    /// </summary>
    public void BuildFrame(List<bool> fields, Vector2Int boardSize)
    {
        byte board = 0;
        int x = 0;
        int y;
        for (y = 0; y < boardSize.y; y++)
        {
            board = 0;
            for (x = 0; x < boardSize.x; x++)
            {
                bool up = (y == 0) ? false : fields[Mathf.Clamp((y - 1) * boardSize.x + x, 0, fields.Count - 1)];
                bool current = fields[Mathf.Clamp(y * boardSize.x + x, 0, fields.Count - 1)];

                // Example: row [1, 0] gives 0b0001 at x = 0 (OuterCornerLeftTop, EdgeTop,
                // EdgeLeft), then 0b0100 at x = 1 (OuterCornerRightTop, no horizontal edge,
                // EdgeRight).
                board <<= 2;
                board &= 0b00001111;
                if (current) board |= 0b0001;
                if (up) board |= 0b0010;

                PushFragment(x * 2 + 0, y * 2 + 0, cornerFragmentLookup[board]);
                PushFragment(x * 2 + 1, y * 2 + 0, horizEdgeFragmentLookup[board]);
                PushFragment(x * 2 + 0, y * 2 + 1, vertEdgeFragmentLookup[board]);
            }
            // Closes the row at x = boardSize.x, where only the last column's bits remain as left
            // neighbours, so the right-hand corner and vertical edge are emitted.
            board <<= 2;
            board &= 0b00001100;
            PushFragment(x * 2 + 0, y * 2 + 0, cornerFragmentLookup[board]);
            PushFragment(x * 2 + 0, y * 2 + 1, vertEdgeFragmentLookup[board]);
        }

        // Line of corners and horizontal edges below the last row: y now equals boardSize.y, so
        // only the cell above (bit 1) and the previous column's bits can be set.
        board = 0;
        for (x = 0; x < boardSize.x; x++)
        {
            bool up = (y == 0) ? false : fields[Mathf.Clamp((y - 1) * boardSize.x + x, 0, fields.Count - 1)];

            board <<= 2;
            board &= 0b00001100;
            if (up) board |= 0b0010;

            PushFragment(x * 2 + 0, y * 2 + 0, cornerFragmentLookup[board]);
            PushFragment(x * 2 + 1, y * 2 + 0, horizEdgeFragmentLookup[board]);
        }

        // Bottom-right corner, set only by the cell above-left of it.
        board <<= 2;
        board &= 0b00001111;
        PushFragment(x * 2 + 0, y * 2 + 0, cornerFragmentLookup[board]);
    }

    private void PushFragment(int x, int y, FrameFragmentType? frameFragment)
    {
        if (frameFragment == null)
        {
            return;
        }

        m_frameData.Add(new FrameFragmentDataType
        {
            FrameFragment = frameFragment.Value,
            Position = new Vector2(x, y)
        });
    }

    enum FrameFragmentType
    {
        OuterCornerLeftTop,
        OuterCornerLeftBottom,
        OuterCornerRightTop,
        OuterCornerRightBottom,

        InnerCornerLeftTop,
        InnerCornerLeftBottom,
        InnerCornerRightTop,
        InnerCornerRightBottom,

        EdgeLeft,
        EdgeRight,
        EdgeTop,
        EdgeBottom,

        CrossLeftTopToRightBottom,
        CrossLeftBottomToRightTop,

        ContinuationLeft,
        ContinuationRight,
        ContinuationTop,
        ContinuationBottom,

        FieldFourCorners,
        BetweenFieldsVertical,
        BetweenFieldsHorizontal,

        FrameFragmentTypeCount
    }

    struct FrameFragmentDataType
    {
        public FrameFragmentType FrameFragment;
        public Vector2 Position;
    }

    /// <summary>
    /// Indexed by the four-bit code from BuildFrame; null means no fragment. For example 15, all
    /// four cells playable, gives FieldFourCorners, and 7 (cell, above and left present, above-left
    /// missing) gives InnerCornerLeftTop.
    /// </summary>
    private readonly FrameFragmentType?[] cornerFragmentLookup = new FrameFragmentType?[] {
        null,
        FrameFragmentType.OuterCornerLeftTop,
        FrameFragmentType.OuterCornerLeftBottom,
        FrameFragmentType.ContinuationLeft,
        FrameFragmentType.OuterCornerRightTop,
        FrameFragmentType.ContinuationTop,
        FrameFragmentType.CrossLeftTopToRightBottom,
        FrameFragmentType.InnerCornerLeftTop,
        FrameFragmentType.OuterCornerRightBottom,
        FrameFragmentType.CrossLeftBottomToRightTop,
        FrameFragmentType.ContinuationBottom,
        FrameFragmentType.InnerCornerLeftBottom,
        FrameFragmentType.ContinuationRight,
        FrameFragmentType.InnerCornerRightTop,
        FrameFragmentType.InnerCornerRightBottom,
        FrameFragmentType.FieldFourCorners
    };

    /// <summary>
    /// Only bits 0 and 1 matter: the cell below the edge alone gives EdgeTop, the cell above alone
    /// gives EdgeBottom, and both give BetweenFieldsHorizontal.
    /// </summary>
    private readonly FrameFragmentType?[] horizEdgeFragmentLookup = new FrameFragmentType?[] {
        null,
        FrameFragmentType.EdgeTop,
        FrameFragmentType.EdgeBottom,
        FrameFragmentType.BetweenFieldsHorizontal,
        null,
        FrameFragmentType.EdgeTop,
        FrameFragmentType.EdgeBottom,
        FrameFragmentType.BetweenFieldsHorizontal,
        null,
        FrameFragmentType.EdgeTop,
        FrameFragmentType.EdgeBottom,
        FrameFragmentType.BetweenFieldsHorizontal,
        null,
        FrameFragmentType.EdgeTop,
        FrameFragmentType.EdgeBottom,
        FrameFragmentType.BetweenFieldsHorizontal
    };

    /// <summary>
    /// Only bits 0 and 2 matter: the cell right of the edge alone gives EdgeLeft, the cell left of
    /// it alone gives EdgeRight, and both give BetweenFieldsVertical.
    /// </summary>
    private readonly FrameFragmentType?[] vertEdgeFragmentLookup = new FrameFragmentType?[] {
        null,
        FrameFragmentType.EdgeLeft,
        null,
        FrameFragmentType.EdgeLeft,
        FrameFragmentType.EdgeRight,
        FrameFragmentType.BetweenFieldsVertical,
        FrameFragmentType.EdgeRight,
        FrameFragmentType.BetweenFieldsVertical,
        null,
        FrameFragmentType.EdgeLeft,
        null,
        FrameFragmentType.EdgeLeft,
        FrameFragmentType.EdgeRight,
        FrameFragmentType.BetweenFieldsVertical,
        FrameFragmentType.EdgeRight,
        FrameFragmentType.BetweenFieldsVertical
    };
    public void DrawFrame(List<bool> fields, Vector2Int boardSize, Transform parent, float fieldSize,
        string sortingLayerName = "Default", bool withBg = true)
    {
        if (parent == null)
        {
            return;
        }

        // Centres the board on the parent: an 8 by 6 board with fieldSize 80 starts at (-320,
        // 240), with rows running downward.
        Vector2 leftTopCorner = new Vector2(-boardSize.x * 0.5f, boardSize.y * 0.5f) * fieldSize;
        int spriteIndex = 0;

        // Each call creates one child named by a running counter, scaled by fieldSize over the
        // sprite's pixel width and height and placed boardPosition cells from the top-left corner.
        var spriteDrawer = new System.Action<Sprite, Vector2, int>((sprite, boardPosition, zValue) =>
        {
            var spriteGameObject = new GameObject((++spriteIndex).ToString(), typeof(SpriteRenderer));
            spriteGameObject.transform.SetParent(parent);
            spriteGameObject.transform.localScale = new Vector2(fieldSize / sprite.rect.width,
                fieldSize / sprite.rect.height);
            spriteGameObject.transform.localPosition = (Vector3)(leftTopCorner + boardPosition * fieldSize) +
                                                       new Vector3(0, 0, zValue);
            var spriteRenderer = spriteGameObject.GetComponent<SpriteRenderer>();
            spriteRenderer.sprite = sprite;
            spriteRenderer.sortingLayerName = sortingLayerName;

            if (customMaterial != null)
            {
                spriteRenderer.material = customMaterial;
            }
        });

        if (withBg)
        {
            for (int x = 0; x < boardSize.x; x++)
            {
                for (int y = 0; y < boardSize.y; y++)
                {
                    if (fields[y * boardSize.x + x])
                    {
                        // Checkerboard: cells (0, 0) and (1, 1) get one sprite, while (1, 0) and
                        // (0, 1) get the other.
                        bool even = (x + (y % 2)) % 2 == 0;
                        var backgroundSprite = even ? m_oddBoardSprite : m_evenBoardSprite;
                        if (backgroundSprite == null)
                        {
                            Debug.LogError("Board background sprite not set, odd:" + even);
                            continue;
                        }

                        spriteDrawer(backgroundSprite, new Vector2(x, -y), 0);
                    }
                }
            }
        }

        BuildFrame(fields, boardSize);
        // Fragment positions count half cells, so they are halved and shifted half a cell left and
        // up: fragment (0, 0) lands at (-0.5, 0.5), the top-left corner of the cell whose
        // background sits at (0, 0).
        var bboardCornerOffset = new Vector2(0.5f, -0.5f);
        foreach (var data in m_frameData)
        {
            var frameFragmentData = data;
            var sprite = m_frameSprites[(int) frameFragmentData.FrameFragment];
            if (sprite == null)
            {
                Debug.LogErrorFormat("Frame fragment sprite {0} not found", frameFragmentData.FrameFragment.ToString());
                continue;
            }

            spriteDrawer(
                sprite,
                new Vector2(frameFragmentData.Position.x, -frameFragmentData.Position.y) * 0.5f - bboardCornerOffset,
                0);
        }

        // Emptied so the next call starts without this board's fragments.
        m_frameData.Clear();
    }
}
