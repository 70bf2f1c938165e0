/*
 * Runs the in-game HUD: it shows the run timer as minutes and seconds, toggles the gameplay panel
 * with the game state, and draws the active weapon's magazine as a grid of bullet icons. Handlers
 * are attached in Start and detached in Dispose, so Construct must supply all three services
 * before Start. Update also polls the weapon and every layout field against the values last
 * applied. It redraws the magazine on any difference, which covers ammo changes or inspector edits
 * that raise no event.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using VContainer.Unity;

namespace Mirarix
{
    public sealed class GameHud : MonoBehaviour, IStartable, IDisposable
    {
        public BelraLix.UniText Timer;
        public GameObject GameplayPanel;
        [Header("Magazine")]
        public RectTransform MagazineRoot;
        public Sprite BulletReady, BulletWasted;
        [Min(1)] public int BulletsPerRow = 6;
        public Vector2 BulletSize = new(32f, 64f);
        public Vector2 BulletSpacing = new(4f, 4f);
        readonly List<Image> bulletIcons = new();
        RectTransform iconParent;
        RectTransform appliedRoot;
        Sprite appliedReady, appliedWasted;
        Vector2 appliedSize, appliedSpacing;
        /// <summary>
        /// Snapshot of the inputs used by the last ShowMagazine call; Update compares against these
        /// to decide whether a redraw is needed.
        /// </summary>
        int appliedColumns, appliedCapacity, appliedAmmo;
        Weapon displayedWeapon;
        RunTimer timer;
        GameManager game;
        PlayerWeapons weapons;

        [Inject] public void Construct(RunTimer timer, GameManager game, PlayerWeapons weapons)
        {
            this.timer = timer;
            this.game = game;
            this.weapons = weapons;
        }

        void IStartable.Start()
        {
            timer.Changed += Refresh;
            game.StateChanged += ShowState;
            weapons.MagazineChanged += RefreshMagazines;
            Refresh();
            ShowState(game.State);
            RefreshMagazines();
        }

        void Refresh()
        {
            var seconds = (int)timer.Elapsed;
            // Elapsed is truncated to whole seconds, so 125.7 gives 125 and is shown as 02:05.
            // Minutes are not capped at 59.
            Timer.Text = $"{seconds / 60:00}:{seconds % 60:00}";
        }

        void RefreshMagazines() => ShowMagazine(weapons.ActiveWeapon);

        void Update()
        {
            if (weapons == null) return;
            var current = weapons.ActiveWeapon;
            if (current != displayedWeapon || MagazineRoot != appliedRoot ||
                BulletReady != appliedReady || BulletWasted != appliedWasted ||
                BulletSize != appliedSize || BulletSpacing != appliedSpacing || BulletsPerRow != appliedColumns ||
                current && (current.MagazineSize != appliedCapacity || current.Ammo != appliedAmmo))
                ShowMagazine(current);
        }

        public void ShowMagazine(Weapon current)
        {
            // The snapshot is stored before the root check, so a missing root does not make Update
            // retry every frame.
            displayedWeapon = current;
            appliedRoot = MagazineRoot;
            appliedReady = BulletReady;
            appliedWasted = BulletWasted;
            appliedSize = BulletSize;
            appliedSpacing = BulletSpacing;
            appliedColumns = BulletsPerRow;
            appliedCapacity = current ? current.MagazineSize : 0;
            appliedAmmo = current ? current.Ammo : 0;
            if (!MagazineRoot) return;
            MagazineRoot.gameObject.SetActive(current);
            if (!current) return;
            // Image children are collected again only when the root changes or the list is empty,
            // so icons already under the root are reused before new ones are created.
            if (iconParent != MagazineRoot || bulletIcons.Count == 0)
            {
                iconParent = MagazineRoot;
                bulletIcons.Clear();
                foreach (Transform child in MagazineRoot)
                    if (child.TryGetComponent<Image>(out var icon)) bulletIcons.Add(icon);
            }
            // A magazine size of 0 or less still lays out one icon.
            var capacity = Mathf.Max(1, current.MagazineSize);
            while (bulletIcons.Count < capacity)
            {
                var go = new GameObject("Bullet " + (bulletIcons.Count + 1),
                    typeof(RectTransform), typeof(CanvasRenderer), typeof(Image)) { layer = MagazineRoot.gameObject.layer };
                go.transform.SetParent(MagazineRoot, false);
                var icon = go.GetComponent<Image>();
                icon.raycastTarget = false;
                icon.preserveAspect = true;
                bulletIcons.Add(icon);
            }
            // Rows use ceiling division. Example: capacity 8 with 6 per row gives 6 columns and 2
            // rows, and the default 32×64 icons with spacing 4 make the root 212 wide and 132
            // tall.
            int columns = Mathf.Min(capacity, Mathf.Max(1, BulletsPerRow)), rows = (capacity + columns - 1) / columns;
            var bulletSize = Vector2.Max(Vector2.one, BulletSize);
            var spacing = Vector2.Max(Vector2.zero, BulletSpacing);
            MagazineRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, columns * bulletSize.x + (columns - 1) * spacing.x);
            MagazineRoot.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rows * bulletSize.y + (rows - 1) * spacing.y);

            for (int index = 0; index < bulletIcons.Count; index++)
            {
                var icon = bulletIcons[index];
                // Icons beyond the capacity are hidden rather than destroyed, so switching to a
                // smaller magazine keeps them for later reuse.
                icon.gameObject.SetActive(index < capacity);
                if (index >= capacity) continue;
                var rect = icon.rectTransform;
                rect.pivot = new(0f, 1f); rect.anchorMin = rect.anchorMax = new(0f, 1f);
                rect.sizeDelta = bulletSize;
                // Icons fill left to right from the top-left corner. In the example above, index 7
                // sits in column 1 of row 1, at (36, -68).
                rect.anchoredPosition = new(index % columns * (bulletSize.x + spacing.x), -(index / columns) * (bulletSize.y + spacing.y));
                // Outside play mode, show a full sprite loadout without requiring a play cycle.
                icon.sprite = !Application.IsPlaying(gameObject) || index < current.Ammo ? BulletReady : BulletWasted;
            }
        }

        void ShowState(GameState state)
        {
            if (GameplayPanel) GameplayPanel.SetActive(state == GameState.Playing);
        }

        public void Dispose()
        {
            timer.Changed -= Refresh;
            game.StateChanged -= ShowState;
            weapons.MagazineChanged -= RefreshMagazines;
        }
    }
}
