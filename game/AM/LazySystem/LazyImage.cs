/*
 * Unity UI Image that shows a placeholder while a LazySprite loads. It acquires the sprite when
 * enabled in play mode and releases it when disabled. When the handle reports back, the loaded
 * sprite becomes the base sprite, and also the override sprite unless other code set its own.
 * Swapping the lazy sprite releases the old handle before acquiring the new one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace AM.LazySystem
{
    [AddComponentMenu("UI/Image (Lazy)", 11)]
    public class LazyImage : Image, ILazyListener
    {
        #region Fields

        [SerializeField]
        private LazySprite m_lazySprite = null;

        [SerializeField]
        private Sprite m_loadingSprite = null;

        private LazySprite.Handle m_loadToken = null;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Hides Image.sprite with the lazy reference; the Unity sprite is reached through
        /// base.sprite.
        /// </summary>
        public LazySprite sprite
        {
            get
            {
                return m_lazySprite;
            }
            set
            {
                if (value != m_lazySprite)
                {
                    ChangeLazySprite(value);
                }
            }
        }

        public Sprite LoadingSprite
        {
            get
            {
                return m_loadingSprite != null ? m_loadingSprite : SpriteHelper.TransparentSprite;
            }
        }

        #endregion Properties

        #region Unity messages

        protected override void OnEnable()
        {
            // Load asset in edit mode will result in leak
            if (Application.isPlaying)
            {
                LoadLazy();
            }

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            if (Application.isPlaying)
            {
                UnloadLazy();
            }

            base.OnDisable();
        }

        #endregion Unity messages

        #region Private methods

        private bool UnloadLazy()
        {
            if (m_loadToken == null)
            {
                return false;
            }

            // The sprites are cleared only if they still show this handle's asset, so values set
            // by other code survive.
            if (overrideSprite == m_loadToken.Asset)
            {
                overrideSprite = LoadingSprite;
            }

            if (base.sprite == m_loadToken.Asset)
            {
                base.sprite = null;
            }

            m_lazySprite.Release(ref m_loadToken, this);

            return true;
        }

        private void LoadLazy()
        {
            // Uses UnityEngine.Object's bool conversion, so a missing or destroyed lazy sprite
            // counts as false.
            if (m_lazySprite == false)
            {
                return;
            }

            overrideSprite = LoadingSprite;

            // The ref field is set before the handle calls back, so an already loaded sprite
            // passes the equality check in OnLazyLoaded during this call.
            m_lazySprite.Acquire(ref m_loadToken, this);
        }

        private void ChangeLazySprite(LazySprite newValue)
        {
            UnloadLazy();

            m_lazySprite = newValue;

            if (isActiveAndEnabled)
            {
                LoadLazy();
            }
        }

        #endregion Private methods

        #region ISerializationCallbackReceiver implementation

        public override void OnBeforeSerialize()
        {
            // Keeps the loaded sprite out of the serialized image when it comes from a lazy
            // sprite.
            if (m_lazySprite)
            {
                base.sprite = null;
            }

            base.OnBeforeSerialize();
        }

        public override void OnAfterDeserialize()
        {
            base.OnAfterDeserialize();
        }

        #region ILazyListener implementation

        public void OnLazyLoaded(LazyObject.Handle handle)
        {
            // Ignores callbacks from a handle this image no longer holds.
            if (handle ==  m_loadToken)
            {
                base.sprite = m_loadToken.Asset;

                if (overrideSprite == null || overrideSprite == base.sprite || overrideSprite == LoadingSprite)
                {
                    overrideSprite = m_loadToken.Asset;
                }
            }
        }

        #endregion ILazyListener implementation

        #endregion ISerializationCallbackReceiver implementation
    }
}
