/*
 * Shows weapon hotkey labels (locked, available or equipped) and a text list of active perks.
 * Injection subscribes a full Refresh to progression changes and a label-only refresh to weapon
 * magazine changes; OnEnable refreshes once dependencies exist and OnDestroy unsubscribes. Slots
 * are 1-based, so slot n uses WeaponNames[n-1] and WeaponLabels[n-1].
 */
using System.Text;
using BelraLix;
using UnityEngine;
using VContainer;

namespace Mirarix
{
    public sealed class ProgressionHud : MonoBehaviour
    {
        public UniText PerkList;

        [Tooltip("Weapon hotkey labels in slot order: revolver, shotgun, minigun.")]
        public UniText[] WeaponLabels;
        public Color EquippedColor = Color.white;
        public Color AvailableColor = new Color(0.75f, 0.75f, 0.75f, 1f);
        public Color LockedColor = new Color(0.35f, 0.35f, 0.35f, 1f);

        /// <summary>
        /// Order must match slots 1 to 3 and the WeaponLabels array.
        /// </summary>
        static readonly string[] WeaponNames = { "РЕВОЛЬВЕР", "ШОТГАН", "ПУЛЕМЕТ" };
        readonly StringBuilder lines = new();
        PlayerProgression progression;
        PlayerWeapons weapons;

        [Inject]
        public void Construct(PlayerProgression progression, PlayerWeapons weapons)
        {
            // Unsubscribing first keeps a repeated Construct from leaving handlers on earlier
            // instances or subscribing twice.
            Unsubscribe();
            this.progression = progression;
            this.weapons = weapons;
            progression.Changed += Refresh;
            weapons.MagazineChanged += RefreshWeapons;
            Refresh();
        }

        void OnEnable()
        {
            if (progression != null)
                Refresh();
        }

        /// <summary>
        /// Weapon labels refresh even when no perk list is assigned. Perks are listed per slot in a
        /// fixed order, the bullet count only when the multiplier exceeds 1 (2 gives "ПУЛИ ×2"),
        /// and the player-wide explosion last.
        /// </summary>
        void Refresh()
        {
            RefreshWeapons();
            if (!PerkList)
                return;
            lines.Clear();
            for (int slot = 1; slot <= WeaponNames.Length; slot++)
            {
                var perks = progression.ForWeapon(slot);
                var owner = WeaponNames[slot - 1];
                if (perks.Has(ProjectilePerks.Piercing)) Line(owner, "ПРОБИТИЕ");
                if (perks.Has(ProjectilePerks.Bouncing)) Line(owner, "РИКОШЕТ");
                if (perks.Has(ProjectilePerks.Splitshot)) Line(owner, "СПЛИТШОТ");
                if (perks.Has(ProjectilePerks.Homing)) Line(owner, "НАВЕДЕНИЕ");
                if (perks.EmissionMultiplier > 1) Line(owner, "ПУЛИ ×" + perks.EmissionMultiplier);
            }
            if (progression.HasSpawnerKillExplosion)
                Line("ИГРОК", "ВЗРЫВ");
            PerkList.Text = lines.ToString();
        }

        /// <summary>
        /// A newline goes only between entries, so the text has no trailing blank line.
        /// </summary>
        void Line(string owner, string perk)
        {
            if (lines.Length > 0) lines.Append('\n');
            lines.Append(owner).Append(" - ").Append(perk);
        }

        /// <summary>
        /// The loop is bounded by both arrays, and text and color are assigned only when they
        /// differ. Locked labels get the strikethrough, and locked wins over equipped in the color
        /// choice; an unlocked slot 2 holding the active weapon gets EquippedColor.
        /// </summary>
        void RefreshWeapons()
        {
            if (progression == null || weapons == null || WeaponLabels == null)
                return;
            for (int index = 0; index < WeaponLabels.Length && index < WeaponNames.Length; index++)
            {
                var label = WeaponLabels[index];
                if (!label)
                    continue;
                var text = $"{index + 1} - {WeaponNames[index]}";
                if (label.Text != text)
                    label.Text = text;
                var unlocked = progression.IsUnlocked(index + 1);
                if (unlocked)
                    label.ClearWholeText<StrikethroughModifier>();
                else
                    label.SetWholeText<StrikethroughModifier>("dashed,1px,0,false,inherit,true");
                var equipped = weapons.ActiveWeapon && weapons.ActiveWeapon.Slot == index + 1;
                var color = !unlocked ? LockedColor : equipped ? EquippedColor : AvailableColor;
                if (label.color != color)
                    label.color = color;
            }
        }

        void Unsubscribe()
        {
            if (progression != null)
                progression.Changed -= Refresh;
            if (weapons)
                weapons.MagazineChanged -= RefreshWeapons;
        }

        void OnDestroy()
        {
            Unsubscribe();
        }
    }
}
