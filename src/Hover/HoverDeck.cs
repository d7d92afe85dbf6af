/*
 * Finds the front and rear placement trays among the children by name and maps them to seats 1 and
 * 2. It then decides whether a held item may be set on a tray. Items are counted by position, not
 * by parent surface: every unheld grabbable child whose local point lies in a box around that
 * seat's slot counts. CanPlace refuses a hover item, a tray whose seat is taken, and a full tray.
 */
using UnityEngine;

namespace Hover;

/// <summary>
/// The belly's two placement trays.
/// </summary>
public class HoverDeck : MonoBehaviour
{
    const float SlotHalfLength = 0.4f;
    const float SlotHalfWidth = 0.45f;

    HoverVehicle hover;
    PlaceableObjectsSurface front, rear;

    void Awake()
    {
        hover = GetComponent<HoverVehicle>();
        foreach (var s in GetComponentsInChildren<PlaceableObjectsSurface>(true))
        {
            if (s.name == "HoverFrontSlot") front = s;
            if (s.name == "HoverRearSlot") rear = s;
        }
    }

    int SeatOf(PlaceableObjectsSurface s) =>
        s == front ? 1 : s == rear ? 2 : -1;

    internal bool HasItems(int seat)
    {
        CountItems(seat, out int small, out int big);
        return small + big > 0;
    }

    void CountItems(int seat, out int small, out int big)
    {
        big = small = 0;
        float slot = seat == 1 ? HoverModel.SlotFront.z : HoverModel.SlotRear.z;
        foreach (var g in GetComponentsInChildren<GrabbableObject>())
        {
            if (g.isHeld) continue;
            var p = transform.InverseTransformPoint(g.transform.position);
            // The box is 0.8 long and 0.9 wide, centred on the slot's z and on x = 0. For example,
            // an item 0.5 ahead of the slot centre falls outside and is not counted.
            if (Mathf.Abs(p.z - slot) > SlotHalfLength || Mathf.Abs(p.x) > SlotHalfWidth) continue;
            if (g.itemProperties.twoHanded) big++; else small++;
        }
    }

    internal bool CanPlace(PlaceableObjectsSurface surface, GrabbableObject held, out string why)
    {
        why = "";
        int seat = SeatOf(surface);
        if (seat == -1 || held == null) return false;
        if (held is HoverItem) { why = "No room for a hover here"; return false; }
        if (hover.Seats.IsTaken(seat)) { why = "Someone is sitting here"; return false; }

        CountItems(seat, out int small, out int big);
        // A two-handed item needs an empty tray; otherwise the tray takes up to two one-handed
        // items and no two-handed one. For example, with one small item already there, a second
        // small item fits (small < 2), but a two-handed item does not (1 ≠ 0).
        bool fits = held.itemProperties.twoHanded ? small + big == 0 : big == 0 && small < 2;
        if (!fits) { why = "No room left here"; return false; }
        return true;
    }
}
