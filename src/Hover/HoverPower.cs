/*
 * Lets players recharge battery items from the hover's own charge, shows that charge on a coloured
 * bar, and warns the driver when it runs low. Awake finds the charging trigger and the bar, and
 * Start copies the ship's charging station and its player animation onto the hover. Update then
 * refreshes the bar, the trigger's state and tips, and the driver's warnings every frame. A
 * trigger interaction runs ChargeHeldItem, which fills the held item and asks the server to take
 * the matching amount from the hover.
 */
using System;
using UnityEngine;

namespace Hover;

public class HoverPower : MonoBehaviour
{
    /// <summary>
    /// LowBattery is the charge for the low warning and the red band; warnings re-arm only above
    /// WarningsRearm, so charge hovering around 0.25 does not repeat the tip.
    /// </summary>
    const float LowBattery = 0.25f, WarningsRearm = 0.3f;

    HoverVehicle hover;
    HoverFlight flight;
    InteractTrigger charger;
    Animator stationAnim;
    AudioClip zap;
    /// <summary>
    /// One-shot flags, cleared together once charge climbs back above WarningsRearm.
    /// </summary>
    bool warnedLow;
    bool warnedEmpty;

    Transform barFill;
    Material barMat;

    void Awake()
    {
        hover = GetComponent<HoverVehicle>();
        flight = GetComponent<HoverFlight>();

        var triggers = GetComponentsInChildren<InteractTrigger>(true);
        charger = Array.Find(triggers, t => t.name == "HoverCharger");
        // The listener falls back to the local player when the interaction passes no player.
        if (charger != null)
            charger.onInteract.AddListener(p => ChargeHeldItem(p ?? GameNetworkManager.Instance.localPlayerController));

        var parts = GetComponentsInChildren<Transform>(true);
        barFill = Array.Find(parts, t => t.name == "HoverBatteryFill");
        // Reading .material gives this renderer its own material instance, so recolouring the bar
        // leaves other objects alone.
        if (barFill != null)
            barMat = barFill.GetComponent<MeshRenderer>().material;
    }

    void Start()
    {
        var source = FindObjectOfType<ItemCharger>();
        // Without a ship charger or the hover's own trigger, the trigger keeps its authored
        // position and gets no special animation.
        if (source == null || charger == null) return;

        zap = source.zapAudio != null ? source.zapAudio.clip : null;

        // Copy the ship's charging station onto the hover and put the trigger just off its slope.
        (stationAnim, Vector3 seat) = HoverModel.CopyShipCharger(source, transform);
        charger.transform.position = transform.TransformPoint(seat + HoverModel.ChargerSlopeNormal * 0.08f);

        // Take over the ship charger's charging animation, with a node that puts the player in front of the copy.
        InteractTrigger src = source.triggerScript;
        if (src == null || !src.specialCharacterAnimation) return;

        GameNetcodeStuff.PlayerControllerB viewer = GameNetworkManager.Instance.localPlayerController;
        // Eye height above the feet, or 1.6 when there is no local player.
        float eyeToFeet = viewer != null ? viewer.gameplayCamera.transform.position.y - viewer.transform.position.y : 1.6f;

        const float armsHeight = -1.3f;
        float localHeight = transform.lossyScale.y;
        float raise = (seat.y - armsHeight) * localHeight;
        // Example at scale 1 with seat.y 0.2 and eye height 1.6: raise = (0.2 + 1.3) = 1.5, show =
        // max(0.3, 0.1) = 0.3, so the node sits 0.3 behind the seat along local z.
        float show = Mathf.Max(WarningsRearm, eyeToFeet - raise) / localHeight;
        Transform node = new GameObject("HoverChargerNode").transform;
        node.SetParent(transform, false);
        node.localPosition = new Vector3(0f, armsHeight, seat.z - show);

        charger.specialCharacterAnimation = true;
        charger.playerPositionNode = node;
        charger.animationString = src.animationString;
        charger.animationWaitTime = src.animationWaitTime;
        charger.stopAnimationManually = src.stopAnimationManually;
        charger.stopAnimationString = src.stopAnimationString;
        charger.hidePlayerItem = src.hidePlayerItem;
        // The player is held on the node and can only look within the clamps while the animation
        // runs.
        charger.lockPlayerPosition = true;
        charger.clampLooking = true;
        charger.maxVerticalClamp = 40f;
        charger.minVerticalClamp = 50f;
        charger.horizontalClamp = 15f;
    }

    void Update()
    {
        UpdateBar();

        var local = GameNetworkManager.Instance?.localPlayerController;
        if (charger != null && local != null)
        {
            var held = local.currentlyHeldObjectServer;
            // Hover items are excluded even when they require a battery.
            bool batteryItem = held != null && held.itemProperties.requiresBattery && held is not HoverItem;
            charger.interactable = batteryItem && hover.Charge.Value > 0 && flight.IsResting;
            // The first failing condition picks the tip: no battery item, then not parked, then
            // empty hover.
            charger.disabledHoverTip = !batteryItem ? "Hold a battery item" : !flight.IsResting ? "Park the hover to charge" : "Hover battery empty";
            charger.hoverTip = $"Charge item : [LMB]  (hover battery {Mathf.RoundToInt(hover.Charge.Value * 100)}%)";
        }

        // Warnings are shown only to the driver.
        if (!hover.Seats.IsLocalDriver) return;

        float charge = hover.Charge.Value;
        if (charge > WarningsRearm) warnedLow = warnedEmpty = false;

        if (charge <= LowBattery && !warnedLow)
        {
            warnedLow = true;
            HUDManager.Instance.DisplayTip("Hover", "Battery at 25%", false, false, "LC_Tip1");
        }

        if (charge <= 0 && !warnedEmpty)
        {
            warnedEmpty = true;
            HUDManager.Instance.DisplayTip("Hover", "Battery empty, the hover is sinking. Recharge it at the ship's charging station.", true, false, "LC_Tip1");
        }
    }

    /// <summary>
    /// -1 matches no band, so the first UpdateBar always sets the colour.
    /// </summary>
    int barBand = -1;

    void UpdateBar()
    {
        if (barFill == null) return;

        float charge = Mathf.Clamp01(hover.Charge.Value);
        const float full = 0.22f;
        barFill.localScale = new Vector3(Mathf.Max(0.001f, full * charge), barFill.localScale.y, barFill.localScale.z);
        // The fill is full * charge wide and shifted so its left edge stays at -full/2; at charge
        // 0.5 it is 0.11 wide, centred at -0.055. The 0.001 floor keeps the scale from reaching
        // zero.
        barFill.localPosition = new Vector3(-full / 2 + full * charge / 2, barFill.localPosition.y, barFill.localPosition.z);

        int band = charge > 0.5f ? 2 : charge > LowBattery ? 1 : 0;
        // The material is only recoloured when the band changes.
        if (band == barBand) return;
        barBand = band;
        Color color = band == 2 ? Color.green : band == 1 ? Color.yellow : Color.red;
        barMat.SetColor("_BaseColor", color);
        barMat.SetColor("_EmissiveColor", color * 2);
    }

    void ChargeHeldItem(GameNetcodeStuff.PlayerControllerB p)
    {
        var held = p?.currentlyHeldObjectServer;
        if (held == null || !held.itemProperties.requiresBattery || held is HoverItem) return;

        // Each unit of item charge costs 0.2 hover charge. Example: item at 0.7 and hover at 0.1
        // gives amount = min(0.3, 0.5) = 0.3, and 0.06 is consumed.
        float current = held.insertedBattery?.charge ?? 0, amount = Mathf.Min(1 - current, hover.Charge.Value / 0.2f);
        if (amount <= 0.001f) { HUDManager.Instance.DisplayTip("Hover", hover.Charge.Value <= 0 ? "Hover battery empty" : "Item is already full"); return; }
        if (zap != null) AudioSource.PlayClipAtPoint(zap, charger.transform.position);
        if (stationAnim != null) stationAnim.SetTrigger("zap");

        float newCharge = current + amount;
        held.insertedBattery = new Battery(false, newCharge);
        // The new charge is set locally, sent to others as a whole percent, and paid for through
        // the server RPC.
        held.SyncBatteryServerRpc(Mathf.RoundToInt(newCharge * 100));
        hover.ConsumeServerRpc(amount * 0.2f);
    }
}
