/*
 * Manages the hover's driver, front and rear seats across the network. Each seat's trigger sends
 * its sit or leave request to the server, which writes rider ids into NetworkVariables, gives the
 * driver ownership and frees seats whose riders drop out of their seat animation. Every client
 * compares those variables each frame to play the sit sound, update seat availability and the
 * local control tips. It also snaps remote riders to their seat nodes after their own movement,
 * and switches collision between players and the hull. TryGetOff is the way out that teleports a
 * seated player to a clear exit spot.
 */
using System.Linq;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Hover;

// Three seats: driver, front and rear. Seat choice goes to the server, which allows one rider per seat.
[DefaultExecutionOrder(10000)] // runs after the players' own updates
public class HoverSeats : NetworkBehaviour
{
    /// <summary>
    /// Seat numbers are also indexes into seats, seatBoxes, seen, lost and Exits; None marks an
    /// empty seat.
    /// </summary>
    internal const int Driver = 0, Front = 1, Rear = 2, None = -1;
    const int Count = 3;
    static readonly string[] Names = { "HoverDriverSeat", "HoverFrontSeat", "HoverRearSeat" };
    const float DriverAnimationSpeed = 0.5f;
    /// <summary>
    /// How long the server keeps a seat for a rider who is no longer sitting in it.
    /// </summary>
    const float LostRiderSeconds = 2f;

    // Leaving moves the player to a fixed spot off where they sat, the first candidate in sight of their eye.
    static readonly Vector3[][] Exits =
    {
        // driver
        new[] { new Vector3(1.4f, -0.6f, -0.3f), new Vector3(-1.4f, -0.6f, -0.3f), new Vector3(0f, -0.6f, 2.7f) },
        // front
        new[] { new Vector3(1.2f, -0.6f, 1.56f), new Vector3(-1.2f, -0.6f, 1.56f), new Vector3(0f, -0.6f, 2.7f) },
        // rear
        new[] { new Vector3(1.1f, -0.6f, 0.8f), new Vector3(-1.1f, -0.6f, 0.8f), new Vector3(0f, -0.6f, 2.7f) },
    };

    public AudioClip sitDown;
    /// <summary>
    /// Each holds the rider's playerClientId, or -1 when the seat is empty.
    /// </summary>
    public NetworkVariable<int> DriverId = new(-1), FrontId = new(-1), RearId = new(-1);

    readonly InteractTrigger[] seats = new InteractTrigger[Count];
    readonly BoxCollider[] seatBoxes = new BoxCollider[Count];
    /// <summary>
    /// The last rider value this client has acted on; starting at -1 matches an empty seat, so
    /// nothing plays at start.
    /// </summary>
    readonly int[] seen = { -1, -1, -1 };
    /// <summary>
    /// Seconds each seat's rider has been found not sitting; only the server updates it.
    /// </summary>
    readonly float[] lost = new float[Count];
    int localSeat = None;
    HoverVehicle hover;
    BoxCollider[] hull;

    /// <summary>
    /// Any seat number other than Front or Driver maps to RearId.
    /// </summary>
    NetworkVariable<int> Rider(int seat) => seat == Front ? FrontId : seat == Driver ? DriverId : RearId;
    internal bool IsTaken(int seat) => Rider(seat).Value != None;
    internal bool IsEmpty => !IsTaken(Driver) && !IsTaken(Front) && !IsTaken(Rear);
    internal bool IsLocalDriver => LocalId() != None && DriverId.Value == LocalId();
    internal PlayerControllerB DriverPlayer => Player(DriverId.Value);

    static PlayerControllerB Local => GameNetworkManager.Instance?.localPlayerController;

    static int LocalId() => Local != null ? (int)Local.playerClientId : None;

    /// <summary>
    /// Ids outside the player array, including -1, give null.
    /// </summary>
    static PlayerControllerB Player(int id) =>
        id >= 0 && id < StartOfRound.Instance.allPlayerScripts.Length ? StartOfRound.Instance.allPlayerScripts[id] : null;

    void Awake()
    {
        hover = GetComponent<HoverVehicle>();
        var all = GetComponentsInChildren<InteractTrigger>(true);
        for (int i = 0; i < Count; i++)
        {
            // Each closure captures its own copy of the seat, not the shared loop variable.
            int seat = i;
            seats[seat] = System.Array.Find(all, t => t.name == Names[seat]);
            seatBoxes[seat] = seats[seat].GetComponent<BoxCollider>();
            seats[seat].onInteractEarly.AddListener(_ =>
            {
                if (IsSpawned && Local != null) SitServerRpc(seat, LocalId());
            });
            seats[seat].onCancelAnimation.AddListener(p =>
            {
                // Only the local player's own cancel sends a leave request.
                if (IsSpawned && p != null && p == Local) LeaveServerRpc(seat, (int)p.playerClientId);
            });
        }
        // The hull's solid colliders, which riders are let through below.
        hull = System.Array.FindAll(GetComponents<BoxCollider>(), b => !b.isTrigger);
    }

    [ServerRpc(RequireOwnership = false)]
    void SitServerRpc(int seat, int playerId)
    {
        var p = Player(playerId);
        // A seat taken by someone else refuses the request; the same player sitting again is
        // allowed.
        if (p == null || p.isPlayerDead || !p.isPlayerControlled || IsTaken(seat) && Rider(seat).Value != playerId) return;

        // Sitting in a new seat first frees any other seat the player holds, so a front rider who
        // takes the driver seat leaves the front empty.
        for (int i = 0; i < Count; i++) if (i != seat && Rider(i).Value == playerId) Free(i);
        Rider(seat).Value = playerId;
        lost[seat] = 0;

        // The driver becomes the owner of the hover.
        if (seat == Driver && OwnerClientId != p.actualClientId) NetworkObject.ChangeOwnership(p.actualClientId);
    }

    [ServerRpc(RequireOwnership = false)]
    void LeaveServerRpc(int seat, int playerId)
    {
        // Only the current rider can free the seat; a stale request for someone else is ignored.
        if (Rider(seat).Value == playerId) Free(seat);
    }

    void Free(int seat)
    {
        Rider(seat).Value = None;
        // Freeing the driver seat also clears Parked and hands ownership back to the server.
        if (seat != Driver) return;

        hover.Parked.Value = false;
        if (!IsOwnedByServer) NetworkObject.RemoveOwnership();
    }

    internal bool TryGetOff(PlayerControllerB p)
    {
        int seat = System.Array.IndexOf(seats, p.currentTriggerInAnimationWith);
        // The player must be in a seat's animation and be the player that seat has locked.
        if (seat < 0 || !p.inSpecialInteractAnimation || seats[seat].lockedPlayer != p.transform) return false;

        Plugin.Log.LogInfo($"Getting off the hover from the {Names[seat]}.");
        Vector3 exit = ExitPoint(seat, p.gameplayCamera.transform.position);
        seats[seat].StopSpecialAnimation();
        p.TeleportPlayer(exit);
        return true;
    }

    Vector3 ExitPoint(int seat, Vector3 eye)
    {
        // The game's collider mask without layer 30.
        int mask = StartOfRound.Instance.collidersAndRoomMaskAndDefault & ~(1 << 30);
        foreach (var candidate in Exits[seat])
        {
            Vector3 world = transform.TransformPoint(candidate);
            // Candidates are tried right side, left side, then front; the first with a clear line
            // from the eye wins, and if all are blocked the first is used anyway.
            if (!Physics.Linecast(eye, world, mask, QueryTriggerInteraction.Ignore)) return world;
        }
        return transform.TransformPoint(Exits[seat][0]);
    }

    void Update()
    {
        // Only the server times out riders.
        if (IsServer && IsSpawned) DropLostRiders();

        var local = Local;
        bool carrying = local != null && local.isHoldingObject;

        for (int seat = 0; seat < Count; seat++)
        {
            bool taken = IsTaken(seat);
            // Passenger seats holding deck items cannot be sat in.
            bool deck = seat != Driver && hover.Deck.HasItems(seat); // items on a passenger seat block it
            seats[seat].interactable = !taken && !deck;
            seats[seat].disabledHoverTip = taken ? "Someone is sitting here" : "Take the items off first";

            // A player carrying an object passes through the empty passenger seats.
            if (seat != Driver && !taken && seatBoxes[seat] != null) seatBoxes[seat].enabled = !carrying && !deck;

            // The rest runs only when the seat's rider differs from the last one handled.
            if (Rider(seat).Value == seen[seat]) continue;

            OnRiderChanged(seat);
        }

        UpdateLocalTips(local);
    }

    void DropLostRiders()
    {
        for (int seat = 0; seat < Count; seat++)
        {
            var p = Player(Rider(seat).Value);
            bool sitting = p != null && p.isPlayerControlled && !p.isPlayerDead && p.inSpecialInteractAnimation;

            // The timer resets while the rider sits and grows otherwise, so the seat is freed
            // about 2 seconds after the rider leaves, dies or disconnects.
            lost[seat] = sitting ? 0 : lost[seat] + Time.deltaTime;
            if (IsTaken(seat) && lost[seat] > LostRiderSeconds) Free(seat);
        }
    }

    void OnRiderChanged(int seat)
    {
        seen[seat] = Rider(seat).Value;
        var p = Player(seen[seat]);
        if (p == null) return;

        if (sitDown != null) p.movementAudio.PlayOneShot(sitDown);
        // The driver's body animation plays at half speed.
        if (seat == Driver) p.playerBodyAnimator.SetFloat("animationSpeed", DriverAnimationSpeed);
    }

    void UpdateLocalTips(PlayerControllerB local)
    {
        int mine = -1;
        // mine stays -1 when the local player is in no seat.
        for (int seat = 0; seat < Count; seat++) if (local != null && Rider(seat).Value == (int)local.playerClientId) mine = seat;
        // Tips are only replaced when the local player's seat changes.
        if (mine == localSeat) return;
        localSeat = mine;

        if (mine == Driver) HUDManager.Instance.ChangeControlTipMultiple(HoverInput.RiderTips());
        else if (mine != None) HUDManager.Instance.ChangeControlTipMultiple(HoverInput.PassengerTips());
        else if (local != null && local.currentlyHeldObjectServer != null) local.currentlyHeldObjectServer.SetControlTipsForItem();
        else HUDManager.Instance.ClearControlTips();
    }

    void LateUpdate()
    {
        var local = Local;
        for (int seat = 0; seat < Count; seat++)
        {
            var p = Player(Rider(seat).Value);
            // The local player is skipped, along with dead or uncontrolled riders.
            if (p == null || p == local || p.isPlayerDead || !p.isPlayerControlled) continue;
            Transform node = seats[seat].playerPositionNode;
            p.transform.SetPositionAndRotation(node.position, node.rotation);
        }
    }

    void FixedUpdate()
    {
        var local = Local;
        foreach (var p in StartOfRound.Instance.allPlayerScripts)
        {
            if (p == null || p.thisController == null) continue;
            // Collision with the hull is ignored for every other player, and for the local player
            // only while seated.
            bool pass = p != local || Sits(p);
            foreach (var box in hull) Physics.IgnoreCollision(p.thisController, box, pass);
        }
    }

    public override void OnDestroy()
    {
        // Tips are cleared only if the local player held a seat.
        if (localSeat != None && HUDManager.Instance != null) HUDManager.Instance.ClearControlTips();
        base.OnDestroy();
    }

    bool Sits(PlayerControllerB p)
    {
        // A rider id in any seat means the player sits.
        for (int seat = 0; seat < Count; seat++) if (Rider(seat).Value == (int)p.playerClientId) return true;
        // or already in a seat's animation before the server has answered
        return p.inSpecialInteractAnimation && System.Array.IndexOf(seats, p.currentTriggerInAnimationWith) >= 0;
    }
}
