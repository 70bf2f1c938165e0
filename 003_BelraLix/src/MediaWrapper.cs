using UnityEngine;

namespace BelraLix
{
    /// <summary>
    /// One placed occurrence of inline media: the instance shown for it and where the text puts it.
    /// The modifier fills the placement on each mesh pass; <see cref="Setup"/> on the commit makes the
    /// instance when there is none and moves it when the placement changed.
    /// </summary>
    public abstract class MediaWrapper
    {
        /// <summary>The text that places the media.</summary>
        public UniText owner;
        /// <summary>The shown instance, or null before the first setup and after Destroy.</summary>
        public RectTransform instance;
        /// <summary>Top-left-relative position of the pivot in the text's render root.</summary>
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;
        public Vector2 pivot;
        public float rotation;
        /// <summary>Whether the last mesh pass placed this wrapper.</summary>
        public bool retained;
        /// <summary>Whether the placement changed since the last setup.</summary>
        public bool isDirty;
        /// <summary>Whether the instance is stale and is to be replaced on the next setup.</summary>
        public bool needDestroy;

        /// <summary>Makes the instance; false when there is nothing to show.</summary>
        protected abstract bool TryCreate();

        /// <summary>Puts the content of the media into the instance.</summary>
        protected abstract void ApplyContent();

        /// <summary>A fresh instance is a child of the render root anchored at its top-left corner.</summary>
        protected virtual void InitializeInstance()
        {
            instance.anchorMin = instance.anchorMax = new Vector2(0f, 1f);
            instance.gameObject.SetActive(true);
        }

        protected virtual void PositionInstance()
        {
            instance.pivot = pivot;
            instance.sizeDelta = sizeDelta;
            instance.anchoredPosition = anchoredPosition;
            instance.localRotation = Quaternion.Euler(0f, 0f, rotation);
        }

        protected virtual void ReleaseInstance()
        {
            if (instance != null) Object.Destroy(instance.gameObject);
        }

        public void Setup()
        {
            if (needDestroy) Destroy();
            if (ReferenceEquals(instance, null))
            {
                if (!TryCreate()) return;
                InitializeInstance();
                isDirty = true;
            }
            if (!isDirty) return;
            PositionInstance();
            ApplyContent();
            isDirty = false;
        }

        public void Destroy()
        {
            if (!ReferenceEquals(instance, null)) ReleaseInstance();
            instance = null;
            needDestroy = false;
            retained = false;
        }
    }
}
