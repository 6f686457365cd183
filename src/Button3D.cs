using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Selectable whose automatic navigation searches by world-space position from its collider instead
/// of by RectTransform layout.
/// </summary>
public class Button3D : Selectable, IPointerClickHandler, ISubmitHandler {
    private Collider _collider;
    /// <summary>
    /// Caches the first collider found in the children, searching again while none is cached.
    /// </summary>
    public Collider ButtonCollider => _collider = (_collider == null) ? GetComponentInChildren<Collider>() : _collider;

    [Serializable]
    public struct HoverEvents {
        public UnityEvent OnHoverEnter;
        public UnityEvent OnHoverExit;
    }

    public UnityEvent OnClick;
    public HoverEvents HoverEvent;

    public override Selectable FindSelectableOnUp() {
        if (navigation.mode == Navigation.Mode.Explicit) {
            return navigation.selectOnUp;
        }
        // Automatic mode includes both the Horizontal and Vertical bits, so it passes this test as
        // well.
        if ((navigation.mode & Navigation.Mode.Vertical) != 0) {
            return FindSelectable3D(Vector3.up);
        }
        return null;
    }

    public override Selectable FindSelectableOnDown() {
        if (navigation.mode == Navigation.Mode.Explicit) {
            return navigation.selectOnDown;
        }
        if ((navigation.mode & Navigation.Mode.Vertical) != 0) {
            return FindSelectable3D(Vector3.down);
        }
        return null;
    }

    public override Selectable FindSelectableOnLeft() {
        if (navigation.mode == Navigation.Mode.Explicit) {
            return navigation.selectOnLeft;
        }
        if ((navigation.mode & Navigation.Mode.Horizontal) != 0) {
            return FindSelectable3D(Vector3.left);
        }
        return null;
    }

    public override Selectable FindSelectableOnRight() {
        if (navigation.mode == Navigation.Mode.Explicit) {
            return navigation.selectOnRight;
        }
        if ((navigation.mode & Navigation.Mode.Horizontal) != 0) {
            return FindSelectable3D(Vector3.right);
        }
        return null;
    }

    // Called by Unity when the user clicks on a Selectable that is active and enabled.
    public void OnPointerClick(PointerEventData data) {
        // Clicks and submits both raise the same OnClick event.
        OnClick.Invoke();
    }

    // Called by Unity when a Submit event occurs.
    public void OnSubmit(BaseEventData eventData) {
        OnClick.Invoke();
    }

    // Do things on mouse hover start in the UI
    public override void OnPointerEnter(PointerEventData data) {
        base.OnPointerEnter(data);
        HoverEvent.OnHoverEnter.Invoke();
    }

    // Do things on mouse hover end in the UI
    public override void OnPointerExit(PointerEventData data) {
        base.OnPointerExit(data);
        HoverEvent.OnHoverExit.Invoke();
    }

    private Selectable FindSelectable3D(Vector3 dir) {
        // Rotate direction according to object rotation, so that navigation is relative
        dir = transform.rotation * dir;

        // Find point on the box edges in the direction
        Vector3 from = GetPointOnColliderEdge(dir);

        float maxScore = Mathf.NegativeInfinity;
        float maxFurtherScore = Mathf.NegativeInfinity;
        float score = 0;
        // Wrap-around applies only in pure Vertical or Horizontal mode, never in Automatic mode.
        bool wantsWrapAround = navigation.wrapAround && (navigation.mode == Navigation.Mode.Vertical || navigation.mode == Navigation.Mode.Horizontal);
        Selectable bestPick = null;
        Selectable bestFurtherPick = null;

        // Unity's shared list of enabled selectables. Only the first s_SelectableCount entries are
        // valid.
        for (int i = 0; i < s_SelectableCount; ++i) {
            Selectable sel = s_Selectables[i];

            if (sel == this) {
                continue;
            }

            if (!sel.IsInteractable()) {
                continue;
            }

            Navigation.Mode selNav = sel.navigation.mode;
            if (selNav == Navigation.Mode.None)
                continue;

            RectTransform selRect = sel.transform as RectTransform;
            // Selectables without a RectTransform are measured from their pivot.
            Vector3 selCenter = selRect != null ? (Vector3)selRect.rect.center : Vector3.zero;
            Vector3 myVector = sel.transform.TransformPoint(selCenter) - from;

            // Value that is the distance out along the direction.
            float dot = Vector3.Dot(dir, myVector);

            // If element is in wrong direction and we have wrapAround enabled check it as a wrap around candidate
            if (wantsWrapAround && dot < 0) {
                // The score here is similar as when finding normally but we negate the dot result as we look in the wrong direction.
                // Additionally we move it along 'dir' with the maximum range of the ui to be guaranteed to not have it associated as closer that a regular occurrence.
                score = -dot * myVector.sqrMagnitude;

                if (score > maxFurtherScore) {
                    maxFurtherScore = score;
                    bestFurtherPick = sel;
                }
                // Skip out of this iteration as this is not the direction we are looking.
                continue;
            }

            // Skip elements that are in the wrong direction or which have zero distance.
            // This also ensures that the scoring formula below will not have a division by zero error.
            if (dot <= 0)
                continue;

            // This scoring function has two priorities:
            // - Score higher for positions that are closer.
            // - Score higher for positions that are located in the right direction.
            // This scoring function combines both of these criteria.
            // It can be seen as this:
            //   Dot (dir, myVector.normalized) / myVector.magnitude
            // The first part equals 1 if the direction of myVector is the same as dir, and 0 if it's orthogonal.
            // The second part scores lower the greater the distance is by dividing by the distance.
            // The formula below is equivalent but more optimized.
            //
            // If a given score is chosen, the positions that evaluate to that score will form a circle
            // that touches pos and whose center is located along dir. A way to visualize the resulting functionality is this:
            // From the position pos, blow up a circular balloon so it grows in the direction of dir.
            // The first Selectable whose center the circular balloon touches is the one that's chosen.
            score = dot / myVector.sqrMagnitude;

            if (score > maxScore) {
                maxScore = score;
                bestPick = sel;
            }
        }

        // The wrapped pick is used only when nothing lies ahead.
        if (wantsWrapAround && null == bestPick) {
            return bestFurtherPick;
        }

        return bestPick;
    }

    // Finds a point that lies at the edge of the target selectable in the given direction.
    private Vector3 GetPointOnColliderEdge(Vector3 dir) {
        return ButtonCollider.ClosestPoint(transform.position + dir);
    }
}
