using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BelraLix
{
   /// <summary>
   /// Optional fixed direction overrides for one focus projection. Empty slots keep measured
   /// navigation.
   /// </summary>
   [System.Serializable]
   public struct FocusNeighbors
   {
      /// <summary>
      /// The indexer returns each slot as stored, so an empty slot gives null, and so does
      /// MoveDirection.None.
      /// </summary>
      [Tooltip("Object focus moves to on up; empty takes the nearest one above.")]
      [SerializeField] GameObject up;
      [Tooltip("Object focus moves to on down; empty takes the nearest one below.")]
      [SerializeField] GameObject down;
      [Tooltip("Object focus moves to on left; empty takes the nearest one to the left.")]
      [SerializeField] GameObject left;
      [Tooltip("Object focus moves to on right; empty takes the nearest one to the right.")]
      [SerializeField] GameObject right;

      /// <summary>
      /// Readonly getters avoid defensive copies on readonly instances. The setters change only the
      /// copy they are called on, so a copy taken from a field must be assigned back.
      /// </summary>
      public GameObject Up { readonly get => up; set => up = value; }
      public GameObject Down { readonly get => down; set => down = value; }
      public GameObject Left { readonly get => left; set => left = value; }
      public GameObject Right { readonly get => right; set => right = value; }

      /// <summary>The object a press in the given direction focuses, or null when unset.</summary>
      public readonly GameObject this[MoveDirection direction] => direction switch {
         MoveDirection.Up => up,
         MoveDirection.Down => down,
         MoveDirection.Left => left,
         MoveDirection.Right => right,
         _ => null
      };
   }
}
