/*
 * Runs the rabbit and grass mechanic on the match-3 board. While the level loads, LoadField turns
 * each field's grass stage into a grass orb, marks that field in a bit array sized in Init (so
 * Init must come first) and adds a rabbit underlay only on a field holding a grass orb.
 * BoardCreated turns the mode on when the board has a catch-rabbit task, copies the marks into a
 * list and draws frames around the grass fields. When grass is hit or destroyed, the rabbit on
 * that field tries to run away or be collected. Destroying grass also clears its mark and redraws
 * the frames once at the end of the next frame.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AM;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace M3_Utils.Modes
{
    public class M3_RabbitMode : M3_Mode
    {
        private readonly List<M3_RabbitUnderlay> m_rabbits = new List<M3_RabbitUnderlay>();

        private bool m_active;

        [SerializeField]
        private M3_StageRabbitGrassView m_grassOrbPrefab;
        private readonly List<M3_RabbitGrassOrb> m_orbs = new List<M3_RabbitGrassOrb>();
        private Vector3? m_rabbitTaskIconPosition;
        [SerializeField]
        private M3_OrbView m_rabbitUnderlayPrefab;

        private System.IDisposable m_refreshSub;

        /// <summary>
        /// The mode counts as busy while any rabbit is still moving.
        /// </summary>
        public override bool Busy => m_rabbits.Any(f => f.IsMoving);

        private BitArray m_underlayFields;
        private bool m_underlayFieldsInitialized;
        private List<bool> m_underlayFieldsList;

        [BoxGroup("Frames")]
        [SerializeField]
        private Transform m_underlayFrameParent;

        [BoxGroup("Frames")]
        [SerializeField]
        private M3_FramesLogic m_underlayFramesLogic;

        public override bool Active => m_active;

        public IReadOnlyList<M3_RabbitUnderlay> Rabbits => m_rabbits.AsReadOnly();

        public M3_OrbView RabbitGrassOrbPrefab => m_grassOrbPrefab;

        /// <summary>
        /// Stays zero until UpdateHUDData finds the task icon, and it is only looked up when the
        /// mode is active.
        /// </summary>
        public Vector3 TaskHUDWorldPosition => m_rabbitTaskIconPosition == null ? Vector3.zero : m_rabbitTaskIconPosition.Value;

        public override void LoadField(M3_Field field, M3_FieldDescriptor fieldDescriptor, M3_LevelLoader loader)
        {
            if (fieldDescriptor.RabbitGrassStage > 0)
            {
                field.Orb = CreateRabbitGrassOrb(fieldDescriptor.RabbitGrassStage);
                // Marks the field by its board index. The bit array is created in Init, so this
                // needs Init to have run.
                m_underlayFields[field.Index] = true;
            }

            if (!fieldDescriptor.Rabbit)
                return;

            // A rabbit is placed only when the field's orb is a grass orb, normally the one
            // created just above.
            TryToAddRabbitUnderlay(field);
        }

        private void TryToAddRabbitUnderlay(M3_Field field)
        {
            // A field that already has an underlay is left unchanged, so a second rabbit is never
            // stacked on it.
            if (field == null || field.Underlay != null || !(field.Orb is M3_RabbitGrassOrb))
                return;

            var rabbit = new M3_RabbitUnderlay(this);
            field.Underlay = rabbit;
            rabbit.CreateView(m_rabbitUnderlayPrefab);
            m_rabbits.Add(rabbit);
        }



        public override bool CreateOrb(M3_Field field)
        {
            return false;
        }

        public override int GetFishPriority(M3_Orb orb)
        {
            return 0;
        }

        private M3_RabbitGrassOrb CreateRabbitGrassOrb(int stage)
        {
            var orb = new M3_RabbitGrassOrb(this, stage);
            m_orbs.Add(orb);
            return orb;
        }

        public override void Init(M3_LevelLoader loader)
        {
            base.Init(loader);
            m_underlayFields = new BitArray(M3_Board.Instance.GetFieldList().Count);
        }

        public override void BoardCreated()
        {
            base.BoardCreated();
            m_active = M3_Board.Instance.HasTask(MetaMatch3TaskType.CatchRabbit);
            if (m_active)
                StartCoroutine(UpdateHUDData());

            // This snapshot of the bit array is the only copy that RefreshFrames changes later on.
            InitGrassBoolList();
            if (m_underlayFramesLogic != null)
                m_underlayFramesLogic.DrawFrame(m_underlayFieldsList, M3_Board.Instance.BoardSize, m_underlayFrameParent, M3_Board.Instance.OrbDistance);
        }

        private void InitGrassBoolList()
        {
            var tmpBoolArray = new bool[m_underlayFields.Length];
            m_underlayFields.CopyTo(tmpBoolArray, 0);
            m_underlayFieldsList = tmpBoolArray.ToList();
            m_underlayFieldsInitialized = true;
        }

        private IEnumerator UpdateHUDData()
        {
            // Waits frame by frame until the scene has run its initial sequence, and gives up if
            // the scene goes away.
            while (Match3Scene.Instantiated && !Match3Scene.EarlyInstance.PerformedInitialSequence)
                yield return null;

            if (!Match3Scene.Instantiated)
                yield break;

            // The task's HUD icon position becomes the target that rabbits fly to when caught.
            var taskView = Object.FindObjectsOfType<MetaMatch3BoardTaskView>().FirstOrDefault(t => t.GetObject().TaskType == MetaMatch3TaskType.CatchRabbit);
            if (taskView == null)
                yield break;

            m_rabbitTaskIconPosition = taskView.m_iconImage.transform.position;
        }

        public void OnRabbitGrassOrbDestroy(M3_RabbitGrassOrb orb)
        {
            if (orb == null)
                return;

            var rabbit = m_rabbits.FirstOrDefault(f => f.Field == orb.Field);

            // Frames are refreshed even when no rabbit stands on the destroyed grass.
            RefreshFrames(orb);

            if (rabbit == null)
                return;

            rabbit.AttemptToRunAwayOrCollect();
        }

        public void OnRabbitGrassOrbHit(M3_RabbitGrassOrb orb)
        {
            if (orb == null)
                return;

            var rabbit = m_rabbits.FirstOrDefault(f => f.Field == orb.Field);
            rabbit?.AttemptToRunAwayOrCollect();
        }

        public void OnRabbitReachedHUD(M3_RabbitUnderlay rabbit)
        {
            M3_Board.Instance.PerformTask(MetaMatch3TaskType.CatchRabbit, null);
            // The task is counted before the rabbit leaves the list, so Busy and the lookups stop
            // seeing it.
            m_rabbits.Remove(rabbit);
        }

        private void RefreshFrames(M3_RabbitGrassOrb grassOrb)
        {

            // Calls made before BoardCreated has built the list do nothing.
            if (m_underlayFramesLogic != null && m_underlayFieldsInitialized)
            {
                if (grassOrb != null)
                    m_underlayFieldsList[grassOrb.Field.Index] = false;

                // A redraw is already scheduled, so several grass orbs destroyed in the same frame
                // share one redraw.
                if (m_refreshSub != null)
                    return;

                m_refreshSub = Observable.NextFrame(FrameCountType.EndOfFrame).Subscribe(_ =>
                {
                    // The handle is cleared first so that a later destruction can schedule a new
                    // redraw.
                    m_refreshSub = null;
                    // Every existing frame object is destroyed, then all frames are redrawn from
                    // the updated list.
                    foreach (Transform child in m_underlayFrameParent.transform)
                    {
                        Destroy(child.gameObject);
                    }
                    m_underlayFramesLogic.DrawFrame(m_underlayFieldsList, M3_Board.Instance.BoardSize, m_underlayFrameParent, M3_Board.Instance.OrbDistance);
                });
            }
        }
    }
}
