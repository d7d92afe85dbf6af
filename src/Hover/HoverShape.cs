/*
 * Builds a networked hover craft under a holder from parts of an existing cruiser: its rigidbody
 * settings, seat and horn triggers, shelf surfaces, headlights and impact settings from its
 * VehicleController. Build makes the root, its NetworkObject and Rigidbody first, then the body
 * boxes and marker children, then the copied parts, then the look, and adds the behaviour
 * components last. Every copied part goes through CopyPart, which places it in the root's space as
 * it sat in the cruiser's, hides its renderers and cuts trigger links that point outside the copy.
 * Fixed positions come from HoverModel and the tables at the end.
 */
namespace Hover;

using System.Linq;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Clones the cruiser’s own seats, interaction points and item slots onto a
/// fresh root.
///
/// Whole components are copied and filtered afterwards instead of being
/// rebuilt piece by piece: the events of the copied interaction points are
/// only kept where their targets lie inside the cloned hierarchy.
/// </summary>
internal static class HoverShape
{
    internal const int VehicleLayer = 30;
    /// <summary>
    /// Unity's built-in Ignore Raycast layer, given to the item drop area so default raycasts pass
    /// through it.
    /// </summary>
    private const int IgnoreRaycastLayer = 2;

    internal const string DriverSeatName = "HoverDriverSeat";
    internal const string FrontSeatName = "HoverFrontSeat";
    internal const string RearSeatName = "HoverRearSeat";
    internal const string FrontSlotName = "HoverFrontSlot";
    internal const string RearSlotName = "HoverRearSlot";
    internal const string ChargerName = "HoverCharger";

    internal static GameObject Build(GameObject cruiser, Transform holder)
    {
        Transform t = cruiser.transform;
        var vc = cruiser.GetComponent<VehicleController>();

        // The layer is set before the body boxes are added, and they go on this same object, so
        // they share it.
        var hover = new GameObject("HoverVehicle") { layer = VehicleLayer };
        Transform root = hover.transform;
        root.SetParent(holder, false);
        // Copying the cruiser's scale keeps parts placed in cruiser-relative measure at the same
        // proportions under the root.
        root.localScale = t.localScale;

        // Added before the parts because AddSlot and AddItemDrop hand this NetworkObject to the
        // slots and the drop region.
        var net = hover.AddComponent<NetworkObject>();

        // Only mass, drags, interpolation and collision mode carry over; HoverSync, added next,
        // takes this Rigidbody in its Awake.
        CopyBody(cruiser.GetComponent<Rigidbody>(), hover.AddComponent<Rigidbody>());
        hover.AddComponent<HoverSync>();

        // One collider per body box.
        foreach (var (center, size) in Boxes)
        {
            var box = hover.AddComponent<BoxCollider>();
            box.center = center;
            box.size = size;
        }
        // Four empty markers at body-centre height, one per corner: x ±0.5 and z ±1.6, for example
        // (-0.5, -0.95, 1.6).
        foreach (float x in new[] { -0.5f, 0.5f })
        foreach (float z in new[] { -1.6f, 1.6f })
        {
            var sparks = NewChild(root, "HoverPoint");
            sparks.localPosition = new Vector3(x, BodyCenter.y, z);
        }

        // Both passenger seats copy the same passenger trigger; the driver sits 0.1 below SeatTop,
        // passengers 0.06 above the slot points.
        AddSeat(t, root, vc.driverSeatTrigger, DriverSeatName, HoverModel.SeatTop + new Vector3(0f, -0.1f, 0f));
        AddSeat(t, root, vc.passengerSeatTrigger, FrontSeatName, HoverModel.SlotFront + new Vector3(0f, 0.06f, 0f));
        AddSeat(t, root, vc.passengerSeatTrigger, RearSeatName, HoverModel.SlotRear + new Vector3(0f, 0.06f, 0f));
        // A shelf not found by name is skipped, so the craft then has no slot there.
        AddSlot(t, root, net, "LeftShelfPlacementCollider", FrontSlotName, HoverModel.SlotFront);
        AddSlot(t, root, net, "RightShelfPlacementCollider", RearSlotName, HoverModel.SlotRear);
        AddCharger(t, root);
        AddItemDrop(root, net);
        AddHeadlights(t, root);

        // The first non-null shared material among all mesh renderers, inactive ones included; it
        // is null if none has one.
        Material body = cruiser.GetComponentsInChildren<MeshRenderer>(true)
            .Select(r => r.sharedMaterial).FirstOrDefault(m => m != null);
        Transform look = NewChild(root, "HoverLook");
        HoverModel.Build(look, body);

        hover.AddComponent<HoverVehicle>();
        hover.AddComponent<HoverSeats>().sitDown = vc.sitDown;
        hover.AddComponent<HoverFlight>();
        hover.AddComponent<HoverPower>();
        hover.AddComponent<HoverDeck>();
        AddImpacts(t, root, vc, hover.AddComponent<HoverImpacts>());
        return hover;
    }

    private static void AddImpacts(Transform cruiser, Transform root, VehicleController vc, HoverImpacts impacts)
    {
        // Impact audio is copied only when the cruiser has one; the hit counts and force
        // thresholds below are copied either way.
        if (vc.collisionAudio1 != null)
        {
            impacts.impactAudio = CopyPart(cruiser, root, vc.collisionAudio1.transform, "HoverImpactAudio")
                .GetComponent<AudioSource>();
            // The copy must not sound as soon as it becomes active.
            impacts.impactAudio.playOnAwake = false;
        }
        impacts.lightHits = vc.minCollisions;
        impacts.mediumHits = vc.medCollisions;
        impacts.heavyHits = vc.maxCollisions;
        impacts.minForce = vc.minimalBumpForce;
        impacts.mediumForce = vc.mediumBumpForce;
        impacts.maxForce = vc.maximumBumpForce;
        impacts.treeJolt = vc.torqueForce;
    }

    private static void CopyBody(Rigidbody from, Rigidbody to)
    {
        to.mass = from.mass;
        to.drag = from.drag;
        to.angularDrag = from.angularDrag;
        to.interpolation = from.interpolation;
        to.collisionDetectionMode = from.collisionDetectionMode;
    }

    private static void AddSeat(Transform cruiser, Transform root, InteractTrigger template, string name, Vector3 at)
    {
        // CopyPart has already cleared a playerPositionNode lying outside the copy; a new node is
        // set below.
        var seat = CopyPart(cruiser, root, template.transform, name).GetComponent<InteractTrigger>();
        seat.transform.localPosition = at;

        // Drop the sit prompt’s off-centre boxes.
        foreach (var box in seat.GetComponents<BoxCollider>())
            if (box.center != Vector3.zero) Object.DestroyImmediate(box);

        // Sitting down puts the player where the node says and holds them
        // there.
        var node = NewChild(root, name + "Node");
        Transform seatNode = template.playerPositionNode;
        // The node keeps the cruiser's offset between prompt and sitting spot: if the seat node
        // lay 0.3 behind the trigger in cruiser space, the node ends 0.3 behind at. Without a seat
        // node it sits on at, unrotated.
        node.localPosition = seatNode == null
            ? at
            : at + cruiser.InverseTransformPoint(seatNode.position) - cruiser.InverseTransformPoint(template.transform.position);
        node.localRotation = seatNode == null
            ? Quaternion.identity
            : Quaternion.Inverse(cruiser.rotation) * seatNode.rotation;

        seat.playerPositionNode = node;
        // Seated players are parented to the root, so they ride with the craft.
        seat.overridePlayerParent = root;
        seat.lockPlayerPosition = true;
        seat.stopAnimationManually = true;
    }

    private static void AddSlot(Transform cruiser, Transform root, NetworkObject net, string shelf, string name, Vector3 at)
    {
        PlaceableObjectsSurface source = cruiser.GetComponentsInChildren<PlaceableObjectsSurface>(true)
            .FirstOrDefault(s => s.name == shelf);
        if (source == null) return;

        var slot = CopyPart(cruiser, root, source.transform, name).GetComponent<PlaceableObjectsSurface>();
        // Items placed on the slot are parented to the craft's NetworkObject.
        slot.parentTo = net;

        Transform t = slot.transform;
        t.localPosition = at;
        t.localRotation = Quaternion.identity;

        // Only the first collider stays enabled.
        var colliders = slot.GetComponents<BoxCollider>();
        // Every collider becomes the same 0.55 × 0.06 × 0.55 pad whose top lies 0.06 above the
        // slot; with three colliders only index 0 stays on.
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = i == 0;
            colliders[i].center = new Vector3(0f, 0.03f, 0f);
            colliders[i].size = new Vector3(0.55f, 0.06f, 0.55f);
        }
        if (slot.placeableBounds != null)
        {
            Transform bounds = slot.placeableBounds.transform;
            bounds.SetParent(t, false);
            bounds.localPosition = new Vector3(0f, 0.15f, 0f);
            bounds.localRotation = Quaternion.identity;
            bounds.localScale = new Vector3(0.5f, 0.3f, 0.5f);
            // A unit box under a 0.5 × 0.3 × 0.5 transform spans 0.5 × 0.3 × 0.5, from 0 to 0.3
            // above the slot.
            if (slot.placeableBounds is BoxCollider c) { c.center = Vector3.zero; c.size = Vector3.one; }
        }

        slot.triggerScript.hoverTip = "Place item : [LMB]";
        slot.triggerScript.twoHandedItemAllowed = true;
    }

    private static void AddCharger(Transform cruiser, Transform root)
    {
        // The horn trigger is the template for the charger; without it there is no charger.
        InteractTrigger honk = cruiser.GetComponentsInChildren<InteractTrigger>(true)
            .FirstOrDefault(t => t.name == "HonkHorn");
        if (honk == null) return;

        var charger = CopyPart(cruiser, root, honk.transform, ChargerName).GetComponent<InteractTrigger>();
        charger.transform.localPosition = HoverModel.ChargerSlopeMid;
        // Scaled per axis, so a scale of (1, 1, 1) becomes (2.2, 2.6, 2).
        charger.transform.localScale = Vector3.Scale(charger.transform.localScale, new Vector3(2.2f, 2.6f, 2f));

        // Click to plug a battery item in.
        charger.holdInteraction = false;
        charger.holdTip = "";
        charger.disabledHoverTip = "Hold a battery item";
    }

    private static void AddItemDrop(Transform root, NetworkObject net)
    {
        Component area = NewChild(root, "HoverItemDropArea");
        area.gameObject.layer = IgnoreRaycastLayer;
        var box = area.gameObject.AddComponent<BoxCollider>();
        box.isTrigger = true;
        (box.center, box.size) = ItemDropBox;

        var ride = NewChild(root, "HoverItemRide").gameObject.AddComponent<PlayerPhysicsRegion>();
        ride.physicsTransform = root;
        ride.parentNetworkObject = net;
        ride.allowDroppingItems = true;
        // One box serves as both the physics and the item drop collider; the region moves with the
        // root.
        ride.physicsCollider = ride.itemDropCollider = box;
    }

    private static void AddHeadlights(Transform cruiser, Transform root)
    {
        Transform source = cruiser.GetComponentsInChildren<Transform>(true)
            .FirstOrDefault(t => t.name == "Headlights");
        if (source == null) return;

        var lights = CopyPart(cruiser, root, source, "Headlights").GetComponentsInChildren<Light>(true);
        int i = 0;
        // Lights alternate between the two lamp points by i++ % 2, so the first, third and fifth
        // go to Lamps[0] and the rest to Lamps[1], each 0.03 forward along the root's z.
        foreach (var light in lights)
            light.transform.position = root.TransformPoint(HoverModel.Lamps[i++ % 2]
                + new Vector3(0f, 0f, 0.03f));
    }

    /// <summary>
    /// Copies a part of the cruiser under a new name, in the copy’s own local
    /// measure. The copy’s renderers are switched off.
    /// </summary>
    private static GameObject CopyPart(Transform cruiser, Transform root, Transform part, string name)
    {
        // Instantiate parents the copy to the root; its local pose is overwritten right after.
        var go = Object.Instantiate(part.gameObject, root);
        go.name = name;
        Transform t = go.transform;
        // Position and rotation are taken relative to the cruiser, so the copy sits in the root as
        // the part sat in the cruiser.
        t.localPosition = cruiser.InverseTransformPoint(part.position);
        t.localRotation = Quaternion.Inverse(cruiser.rotation) * part.rotation;
        // Scale is the part's world scale over the cruiser's: a part at (1, 2, 1) on a cruiser at
        // (0.5, 0.5, 0.5) gets (2, 4, 2).
        t.localScale = new Vector3(
            part.lossyScale.x / cruiser.lossyScale.x,
            part.lossyScale.y / cruiser.lossyScale.y,
            part.lossyScale.z / cruiser.lossyScale.z);

        // Renderers of the copy and its children are turned off; HoverModel supplies the visuals.
        foreach (var r in go.GetComponentsInChildren<Renderer>(true)) r.enabled = false;

        // Every interaction point of the part is stripped down to the copy’s
        // own targets.
        foreach (var trigger in go.GetComponentsInChildren<InteractTrigger>(true))
        {
            // Links to objects outside the copy are cleared; links inside it stay.
            if (!Inside(trigger.overridePlayerParent, t)) trigger.overridePlayerParent = null;
            if (!Inside(trigger.playerPositionNode, t)) trigger.playerPositionNode = null;
            foreach (var events in new UnityEngine.Events.UnityEventBase[]
            {
                trigger.onInteract, trigger.onInteractEarly, trigger.onStopInteract,
                trigger.onCancelAnimation, trigger.holdingInteractEvent, trigger.onInteractEarlyOtherClients,
            })
            {
                if (events == null) continue;
                // Persistent listeners aimed outside the copy are switched off, not removed, so
                // they stay in the list but no longer fire; listeners aimed inside it keep
                // working.
                for (int i = 0; i < events.GetPersistentEventCount(); i++)
                    if (!Inside(events.GetPersistentTarget(i), t))
                        events.SetPersistentListenerState(i, UnityEngine.Events.UnityEventCallState.Off);
            }
        }
        return go;
    }

    private static bool Inside(Object o, Transform part)
    {
        // An empty reference counts as inside, so nothing is cleared for it; an object that is
        // neither Component nor GameObject counts as outside. IsChildOf is also true for the part
        // itself.
        if (o == null) return true;
        if (o is Component c) return c.transform.IsChildOf(part);
        return o is GameObject g && g.transform.IsChildOf(part);
    }

    private static Transform NewChild(Transform parent, string name)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        return t;
    }

    /// <summary>
    /// Its height places the four corner markers at y -0.95.
    /// </summary>
    internal static readonly Vector3 BodyCenter = new(0f, -0.95f, 0f);

    // Centre and size of the body’s own boxes in the root’s measure.
    private static readonly (Vector3 center, Vector3 size)[] Boxes =
    {
        (new Vector3(0f, -1.02f, 1.35f), new Vector3(0.86f, 0.45f, 2.2f)),
        (new Vector3(0f, -1.02f, -0.7f), new Vector3(1.7f, 0.55f, 1.9f)),
        (new Vector3(0f, -0.5f, -1.05f), new Vector3(0.68f, 0.6f, 1.05f)),
    };

    private static readonly (Vector3 center, Vector3 size) ItemDropBox =
        (new Vector3(0f, -0.45f, 0.4f), new Vector3(1.7f, 0.9f, 4.2f));
}
