/*
 * Turns placeholder glyphs into pooled renderer wrappers, with one pool per object entry. When the
 * mesh is rebuilt with glyph geometry captured, the rebuild-start hook marks every pooled wrapper
 * unused. The rebuild-end hook then claims wrappers in order for each visible glyph that maps to
 * renderable media, once per repeat copy. A later commit that reports glyph geometry destroys the
 * unclaimed wrappers, sets up the claimed ones and drops empty pools. Disabling resets the pools
 * and defers that cleanup to the next layout commit, while destroying tears every wrapper down at
 * once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

namespace BelraLix {
/// <summary>
/// Base class for UniText modifiers that expand object placeholders into visual hosts.
/// </summary>
/// <typeparam name="TEntry">Object entry type.</typeparam>
/// <typeparam name="TWrapper">Renderer wrapper type.</typeparam>
/// <typeparam name="TOverride">Inline attribute override type.</typeparam>
[Serializable]
public abstract class InlineObjectModifier<TEntry, TWrapper, TOverride> :
                        InlineMediaModifier<TEntry, TOverride>
    where TEntry : InlineMedia
    where TWrapper : MediaWrapper, new()
    where TOverride : InlineMediaOverride
{
    /// <summary>
    /// Configures a wrapper before it is added to the text renderer.
    /// </summary>
    /// <param name="wrapper">Wrapper to configure.</param>
    /// <param name="entry">Resolved object entry.</param>
    /// <param name="cluster">Source cluster index.</param>
    protected abstract void ConfigureWrapper(TWrapper wrapper, TEntry entry, int cluster);

    /// <summary>
    /// Reports whether the entry expands to one wrapper per placeholder.
    /// </summary>
    /// <param name="entry">Resolved object entry.</param>
    /// <returns><c>true</c> to create one wrapper for the first placeholder glyph.</returns>
    protected virtual bool IsSingular(TEntry entry)
    {
        // By default every repeat copy of each placeholder glyph gets a wrapper; returning true
        // limits OnRebuildEnd to the copy with repeat index 0.
        return false;
    }

    /// <inheritdoc/>
    protected override void OnEnable()
    {
        base.OnEnable();

        // Each callback delegate is built once and kept, so every subscribe and its matching
        // unsubscribe are passed the same delegate object.
        if (committedCallback == null) {
            committedCallback = OnCommitted;
        }

        if (deferredCleanupCallback == null) {
            deferredCleanupCallback = CleanupOnDisable;
        }

        if (rebuildStartCallback == null) {
            rebuildStartCallback = OnRebuildStart;
        }

        if (rebuildEndCallback == null) {
            rebuildEndCallback = OnRebuildEnd;
        }

        // Cancels a cleanup still pending from an earlier disable, so re-enabling before the next
        // layout commit keeps the pooled wrappers for reuse.
        uniText.LayoutCommitted -= deferredCleanupCallback;
        uniText.Committed += committedCallback;
        uniText.MeshGenerator.onRebuildStart.Subscribe(rebuildStartCallback, 0);
        uniText.MeshGenerator.onRebuildEnd.Subscribe(rebuildEndCallback, 0);
    }

    /// <inheritdoc/>
    protected override void OnDisable()
    {
        base.OnDisable();

        uniText.Committed -= committedCallback;
        uniText.MeshGenerator.onRebuildStart.Unsubscribe(rebuildStartCallback);
        uniText.MeshGenerator.onRebuildEnd.Unsubscribe(rebuildEndCallback);

        // Only marks wrappers unretained and zeroes claim counts; the actual teardown waits for
        // the next layout commit.
        foreach (var pair in pools) {
            pair.Value.Reset();
        }

        // Removing before adding keeps a single subscription even if disable runs twice before a
        // commit.
        uniText.LayoutCommitted -= deferredCleanupCallback;
        uniText.LayoutCommitted += deferredCleanupCallback;
    }

    /// <inheritdoc/>
    protected override void OnDestroy()
    {
        if (uniText != null && deferredCleanupCallback != null) {
            uniText.LayoutCommitted -= deferredCleanupCallback;
        }

        foreach (var pair in pools) {
            pair.Value.DestroyAll();
        }
        pools.Clear();

        base.OnDestroy();
    }

    private void OnRebuildStart()
    {
        // Pools are reset only for rebuilds that capture glyph geometry, the same condition under
        // which OnRebuildEnd refills them.
        if (!uniText.MeshGenerator.captureGlyphGeometry) {
            return;
        }

        foreach (var pair in pools) {
            pair.Value.Reset();
        }
    }

    private unsafe void OnRebuildEnd()
    {
        if (!uniText.MeshGenerator.captureGlyphGeometry) {
            return;
        }

        var clusters = ClusterMedia;
        if (clusters == null || clusters.Count == 0) {
            return;
        }

        var glyphs = uniText.ResultGlyphs;
        float fontSize = uniText.MeshGenerator.FontSize;
        var hiddenClusters = buffers.hiddenClusters;
        byte* hiddenData = hiddenClusters.data;
        int hiddenCount = hiddenClusters.count;
        var repeat = uniText.cachedTransformData.repeat;

        for (int i = 0; i < glyphs.Length; ++i) {
            int cluster = glyphs[i].cluster;
            // The unsigned comparison also rejects negative clusters: -1 becomes 4294967295, which
            // is never below the count, so the hidden data is not read for it.
            if ((uint)cluster < (uint)hiddenCount && hiddenData[cluster] != 0) {
                continue;
            }

            if (!clusters.TryGetValue(cluster, out var media) || !HasRenderable(media.entry)) {
                continue;
            }

            var glyph = glyphs[i];
            bool singular = IsSingular(media.entry);

            // Media size is in font-size units, so a size of (1.2, 1) at font size 20 gives a 24
            // by 20 box, shifted horizontally by each repeat copy's offset.
            for (int j = repeat.First; j < repeat.End; ++j) {
                // A singular entry keeps only copy 0, so if the repeat range does not contain 0 it
                // gets no wrapper.
                if (singular && j != 0) {
                    continue;
                }

                CreateInstance(media, cluster,
                               glyph.x + repeat.Offset(j), -glyph.y,
                               media.size.x * fontSize,
                               media.size.y * fontSize);
            }
        }
    }

    private void CreateInstance(
        in ResolvedMedia media,
        int cluster, float x, float y, float w, float h)
    {
        if (uniText == null) {
            return;
        }

        if (!pools.TryGetValue(media.entry, out var pool)) {
            pool = new InstancePool();
            pools[media.entry] = pool;
        }
        var instances = pool.instances;

        // Wrappers are claimed in order: the nth placement reuses the nth pooled wrapper and
        // allocates only when the pool runs out, so an unchanged layout allocates nothing.
        int index = pool.activeCount++;
        TWrapper wrapper;
        if (index < instances.Count) {
            wrapper = instances[index];
        } else {
            wrapper = new TWrapper { owner = uniText };
            instances.Add(wrapper);
        }
        ConfigureWrapper(wrapper, media.entry, cluster);

        // Retained marks the wrapper as used by this rebuild; Reset clears it at the next rebuild
        // start.
        wrapper.retained = true;
        wrapper.isDirty = true;
        wrapper.pivot = media.pivot;
        wrapper.rotation = media.rotation;
        var padding = uniText.Padding;
        // Position is the box's pivot point plus padding: x 10, width 20, pivot x 0.5 and
        // padding.x 2 give 10 + 10 + 2 = 22; padding.w is subtracted from y.
        wrapper.anchoredPosition = new Vector2(
            x + w * media.pivot.x + padding.x,
            y + h * media.pivot.y - padding.w);
        wrapper.sizeDelta = new Vector2(w, h);
    }

    private void CleanupOnDisable()
    {
        if (uniText == null) {
            return;
        }

        // Unsubscribes itself first, so the deferred cleanup runs for one layout commit only.
        uniText.LayoutCommitted -= deferredCleanupCallback;
        UpdateAndPrunePools();
    }

    private void OnCommitted(UniTextCommitChanges changes)
    {
        if ((changes & UniTextCommitChanges.GlyphGeometry) != 0) {
            UpdateAndPrunePools();
        }
    }

    private void UpdateAndPrunePools()
    {
        if (pools.Count == 0) {
            return;
        }

        // Empty keys are gathered and removed after the loop because the dictionary cannot change
        // while being enumerated.
        List<TEntry> empty = null;
        foreach (var pair in pools) {
            var pool = pair.Value;
            pool.Update();
            // After Update trims the list to activeCount, this holds exactly when the pool claimed
            // nothing.
            if (pool.activeCount == 0 && pool.instances.Count == 0) {
                empty ??= new List<TEntry>();
                empty.Add(pair.Key);
            }
        }

        if (empty != null) {
            foreach (var key in empty) {
                pools.Remove(key);
            }
        }
    }

    private sealed class InstancePool
    {
        public readonly List<TWrapper> instances = new();
        public int activeCount;

        public void Reset()
        {
            activeCount = 0;
            for (int i = 0; i < instances.Count; ++i) {
                instances[i].retained = false;
            }
        }

        public void Update()
        {
            // Destroys the unclaimed tail from the end: 5 instances with activeCount 3 destroy
            // indices 4 then 3, and the survivors are set up.
            for (int i = instances.Count - 1; i >= activeCount; --i) {
                instances[i].Destroy();
                instances.RemoveAt(i);
            }

            for (int i = 0; i < instances.Count; ++i) {
                instances[i].Setup();
            }
        }

        public void DestroyAll()
        {
            for (int i = 0; i < instances.Count; ++i) {
                instances[i].Destroy();
            }
            instances.Clear();
            activeCount = 0;
        }
    }

    readonly Dictionary<TEntry, InstancePool> pools = new();
    Action<UniTextCommitChanges> committedCallback;
    Action deferredCleanupCallback;
    Action rebuildStartCallback;
    Action rebuildEndCallback;
}

} // namespace BelraLix
