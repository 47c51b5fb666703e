/*
 * Shows the out-of-moves window, which offers either giving up or buying a product for extra
 * moves. Opening plays a loss sound. The purchase button stays disabled until the window has fully
 * opened, and the give-up listeners are attached at that point too. A successful purchase of the
 * shown product adds moves and closes with GIVE_UP_MONEY. Giving up loses the level and closes
 * with GIVE_UP, unless a last-chance warning is still pending.
 */
using System;
using System.Collections;
using AM;
using AM.AudioSystem;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Utils;

namespace LandaBex
{
    [StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Level/MetaWindow_LevelOutOfMoves.prefab")]
    [StaticPrefabScene("Assets/_Scenes/MetaWindows/Level/MetaWindow_LevelOutOfMoves.unity")]
    public class MetaWindow_LevelOutOfMoves : MetaWindow_LevelBase
    {
        [Header("Level out of moves properties")]
        [SerializeField] private AudioSample m_lostSound;
        [SerializeField] private UnityEngine.UI.Button[] m_giveUpButtons;
        [SerializeField] private MetaProductPurchaseView m_productView;
        [SerializeField] private GameObject[] m_extraColorBombOnBoardIcons;
        [SerializeField] private MetaDailyChallengeLastChanceWarning m_lastChanceWarning;

        /// <summary>
        /// While true, the extra color bomb icons stay hidden and a purchase adds no chameleon
        /// power-up.
        /// </summary>
        private bool m_firstTime = true;
        
        /// <summary>
        /// Value returned through CloseWindow so the caller can tell a plain give-up from a paid
        /// continue.
        /// </summary>
        public enum Result
        {
            GIVE_UP, 
            GIVE_UP_MONEY,
        }

        protected override void Start()
        {
            base.Start();
            // Disabled here and enabled only in OnWindowOpened, so nothing can be bought during
            // the opening transition.
            if (m_productView)
            {
                m_productView.SetPurchaseButtonInteractable(false);
            }
        }

        public override IEnumerator WindowBeforeOpen()
        {
            Helpers.SetActive(m_extraColorBombOnBoardIcons, !m_firstTime);
            return base.WindowBeforeOpen();
        }

        public override void OnWindowOpening()
        {
            AudioManager.PlayOnce(m_lostSound);
            base.OnWindowOpening();
        }

        public override void OnWindowOpened()
        {
            foreach (var b in m_giveUpButtons)
            {
                b?.onClick.AddListener(GiveUp);
            }
            
            if (m_productView)
            {
                m_productView.SetPurchaseButtonInteractable(true);

                var obj = m_productView.GetObject();
                // Listens only for successful purchases of the product in m_productView.
                // AddTo(this) disposes the subscription with this component.
                Singleton<ProductsController>.Instance.OnPurchaseAsObservable()
                    .Where(msg => msg.Product == obj && msg.State == PurchaseMessage.PurchaseState.Succeeded)
                    .Subscribe(_ => HandlePurchase()).AddTo(this);
            }
        }

        public void GiveUp()
        {
            // With a last-chance warning present but not ready, the first press only animates the
            // warning, and the level is lost only on a later press after Ready turns true.
            if (m_lastChanceWarning == null || m_lastChanceWarning.Ready)
            {
                Match3LevelContext context = this.context as Match3LevelContext;
                Level.Lose(context);
                DisableButtons();
                CloseWindow(Result.GIVE_UP);
            }
            else
            {
                m_lastChanceWarning.AnimateWarning();
            }
        }

        /// <summary>
        /// Disables the purchase button first, so a second success message cannot be acted on
        /// twice. It then adds 5 moves, for example 0 left becomes 5, and closes the window.
        /// </summary>
        private void HandlePurchase()
        {
            m_productView.SetPurchaseButtonInteractable(false);

            Level.MovesLeft += 5;
            if (!m_firstTime)
            {
                M3_Board.Instance.SpecialMode.CreateCameleonPowerUp();
            }  
            
            DisableButtons();
            CloseWindow(Result.GIVE_UP_MONEY);
        }

        private void DisableButtons()
        {
            foreach (var b in m_giveUpButtons)
            {
                b.interactable = false;
            }
        }
    }
}
