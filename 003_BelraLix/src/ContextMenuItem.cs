/*
 * Holds the serialized settings of one context menu item: the layout object it shows, the command
 * it runs, where the command's title appears and what happens when the command does not apply.
 */
using System;
using UnityEngine;

namespace BelraLix
{
    [Serializable, StateSource]
    public sealed partial class ContextMenuItem
    {
        [SerializeField, StateProperty, Tooltip("Object of the menu's layout the item shows. Its Button or Toggle runs the command; an object with neither runs it on a click anywhere inside it.")]
        GameObject target;

        /// <summary>
        /// SerializeReference stores whichever TextCommand subtype is assigned, along with that
        /// subtype's own fields, and keeps null for the unassigned case.
        /// </summary>
        [SerializeReference, TypeSelector, HideTitle, StateProperty(Owned = true), StateLink,
         Tooltip("Command the item runs: the field's command of this type — for a style toggle, of the same style. Unassigned = every other command the field offers, each on a copy of the object.")]
        TextCommand command;

        [SerializeField, StateProperty, Tooltip("Text inside the object that shows the command's title. Unassigned = the object's own text, as laid out.")]
        UniTextBase label;

        [SerializeField, StateProperty, Tooltip("While the command does not apply: hide the object, or keep it shown with its Selectables not interactable.")]
        UnavailableMenuItem whenUnavailable;
    }
}
