/*
 * Declares four rebindable keys, the handlers for fold and park, and a Harmony prefix on the
 * player's grab. The fold key first tries to take the local player off any hover. Failing that, it
 * walks camera ray hits from nearest to farthest, unfolding a lying hover item or folding an empty
 * vehicle. The park key toggles parking on any vehicle the local player drives. The grab prefix
 * holds back the normal grab on a lying hover until Interact is released or held for 0.6 seconds.
 */
using LethalCompanyInputUtils.Api;
using UnityEngine;
using UnityEngine.InputSystem;
using GameNetcodeStuff;

namespace Hover;

/// <summary>
/// The rebindable keys: fold / get off, park, higher and lower.
/// </summary>
public class HoverInput : LcInputActions
{
    [InputAction("<Keyboard>/f", Name = "Hover: fold / get off")]
    public InputAction FoldKey { get; set; }

    [InputAction("<Keyboard>/x", Name = "Hover: park")]
    public InputAction ParkKey { get; set; }

    [InputAction("<Keyboard>/space", Name = "Hover: higher")]
    public InputAction HoverUp { get; set; }

    [InputAction("<Keyboard>/leftCtrl", Name = "Hover: lower")]
    public InputAction HoverDown { get; set; }

    internal static void OnFoldKey()
    {
        var p = GameNetworkManager.Instance?.localPlayerController;
        // Nothing happens while the local player is missing, dead, at the terminal, typing or in
        // the quick menu. If TryGetOff succeeds on any hover, the handler stops there, so getting
        // off takes priority over folding.
        if (p == null || p.isPlayerDead || p.inTerminalMenu || p.isTypingChat
            || p.quickMenuManager.isMenuOpen) return;

        // Off any hover first.
        foreach (var v in Object.FindObjectsOfType<HoverVehicle>())
            if (v.Seats.TryGetOff(p)) return;

        // Otherwise, fold or unfold the hover the camera points at.
        var cam = p.gameplayCamera.transform;
        var ray = cam.position;

        var hits = Physics.RaycastAll(ray, cam.forward, 4f, Physics.AllLayers,
            QueryTriggerInteraction.Collide);
        // RaycastAll returns its hits in no set order, so they are sorted nearest first before the
        // walk.
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        foreach (var hit in hits)
        {
            if (hit.transform.IsChildOf(p.transform)) continue;   // your own capsule is in the way

            var item = hit.collider.GetComponentInParent<HoverItem>();
            if (item != null && !item.isHeld) { TryUnfold(p, item); return; }

            var v = hit.collider.GetComponentInParent<HoverVehicle>();
            if (v != null)
            {
                // Folding needs both empty seats and empty trays; the tips say which one is
                // blocking.
                if (!v.Seats.IsEmpty)
                    HUDManager.Instance.DisplayTip("Hover", "Everyone has to get off first.");
                else if (v.HasItems)
                    HUDManager.Instance.DisplayTip("Hover", "Take the items off first.");
                else v.FoldServerRpc();
                return;
            }

            // A trigger hit is not solid: keep going, or the hover behind it can never fold.
            if (hit.collider.isTrigger) continue;
            // The first solid collider that is not a hover ends the search, so nothing behind it
            // can be folded.
            return;
        }
    }

    static string Key(InputAction a) =>
        a.GetBindingDisplayString();

    /// <summary>Read at the moment they are written, so a rebind shows up the next time a seat is settled.</summary>
    internal static string[] RiderTips() => new[]
    {
        "Ride : [W][A][S][D]",
        $"Higher / lower : [{Key(Plugin.Input.HoverUp)}] / [{Key(Plugin.Input.HoverDown)}]",
        $"Park : [{Key(Plugin.Input.ParkKey)}]",
        $"Get off : [{Key(Plugin.Input.FoldKey)}]",
    };

    internal static string[] PassengerTips() => new[]
    {
        $"Get off : [{Key(Plugin.Input.FoldKey)}]",
    };

    internal static void OnParkKey()
    {
        foreach (var v in Object.FindObjectsOfType<HoverVehicle>())
        {
            if (!v.Seats.IsLocalDriver) continue;
            // The tip shows the requested state, which is flipped from the networked value before
            // the server applies it.
            bool parking = !v.Parked.Value;
            v.ParkServerRpc(parking);
            HUDManager.Instance.DisplayTip("Hover", parking ? "Parked" : "Hovering");
        }
    }

    /// <summary>Unfolds a lying hover, outdoors only.</summary>
    internal static void TryUnfold(PlayerControllerB p, HoverItem item)
    {
        if (p.isInsideFactory || p.isInHangarShipRoom)
        {
            HUDManager.Instance.DisplayTip("Hover", "Too cramped here. Unfold it outdoors.");
            return;
        }
        // The player's camera yaw, in degrees, is sent with the unfold request.
        item.UnfoldServerRpc(p.gameplayCamera.transform.eulerAngles.y);
    }
}

/// <summary>
/// Holding Interact on a lying hover unfolds it; a short press picks it up as usual.
/// </summary>

[HarmonyLib.HarmonyPatch(typeof(GameNetcodeStuff.PlayerControllerB), "BeginGrabObject")]
internal static class HoldToUnfold
{
    /// <summary>
    /// Reads the player's private interactableObjectsMask field, so the ray uses the same layers as
    /// the normal grab.
    /// </summary>
    static readonly HarmonyLib.AccessTools.FieldRef<GameNetcodeStuff.PlayerControllerB, int>
        Mask = HarmonyLib.AccessTools.FieldRefAccess<GameNetcodeStuff.PlayerControllerB, int>("interactableObjectsMask");

    static readonly System.Reflection.MethodInfo BeginGrabObject = HarmonyLib.AccessTools.Method(
        typeof(GameNetcodeStuff.PlayerControllerB), "BeginGrabObject");

    const float HoldTime = 0.6f;

    /// <summary>
    /// Set only while WaitForRelease re-invokes the grab, so the prefix lets that call through.
    /// </summary>
    static bool bypass;

    static bool Prefix(GameNetcodeStuff.PlayerControllerB __instance)
    {
        if (bypass) return true;

        var cam = __instance.gameplayCamera.transform;
        if (!Physics.Raycast(cam.position, cam.forward, out var hit, __instance.grabDistance, Mask(__instance)))
            return true;

        var item = hit.collider.GetComponent<HoverItem>();
        // A player already holding a two-handed item, an item that is not a hover, or one that is
        // already held falls through to the normal grab.
        if (item == null || item.isHeld || __instance.twoHanded) return true;

        __instance.StartCoroutine(WaitForRelease(__instance, item));
        // Returning false skips the original grab for this press; the coroutine decides what
        // happens instead.
        return false;
    }

    static System.Collections.IEnumerator WaitForRelease(
        GameNetcodeStuff.PlayerControllerB p, HoverItem item)
    {
        var interact = UnityEngine.InputSystem.InputSystem.actions.FindAction("Interact", false);

        float t = 0;
        // Time is added after each yielded frame while Interact is held. Reaching 0.6 seconds
        // unfolds the item with no grab. Releasing sooner falls through to the ordinary grab.
        while (interact.IsPressed())
        {
            if (t >= HoldTime)
            {
                // The item may have been despawned or picked up while the key was held.
                if (item != null && item.IsSpawned && !item.isHeld)
                    HoverInput.TryUnfold(p, item);
                yield break;
            }
            yield return null;
            t += UnityEngine.Time.deltaTime;
        }

        bypass = true;
        // The finally clears the flag even if the invoked grab throws.
        try { BeginGrabObject.Invoke(p, null); }
        finally { bypass = false; }
    }
}
