using Unity.Netcode;
using UnityEngine;

namespace Hover;

/// <summary>
/// The ride: rest on terrain, hover and move on the driver's command. Only the owner simulates it.
/// </summary>
public class HoverFlight : MonoBehaviour
{
    const float MaxLinearSpeed = 50f;
    const float MaxAngularSpeed = 4f;
    const float RestDepenetration = 1f;
    const float RideDepenetration = 7f;

    HoverVehicle hover;
    Rigidbody rb;
    Transform[] points;

    // Fuel: the owner's copy measures, and reports in batches.
    float pendingDrain, drainTimer;

    // The bars: a handlebar angle that follows the steering.
    Transform handlebar;
    Quaternion handlebarRest;
    float steer, lastYaw;

    public float hoverHeight = 1.6f, restHeight = 0.05f, minHeight = 0.6f, maxHeight = 4f, heightRate = 1.5f;

    /// <summary>Above this speed, riding burns fuel.</summary>
    const float MovingSpeed = 1f;

    static readonly float[] Lookahead = { 1.5f, 3f, 4.5f };
    public float hullHalfHeight = 0.41f;
    public float groundRange = 12f;
    public float altitudeK = 6f, altitudeD = 4f;
    public float attitudeK = 25f, attitudeD = 6f;
    public float terrainFollow = 0.6f;
    public float thrust = 16f, reverseThrust = 8f, maxSpeed = 28f;
    public float turnRate = 1.8f, yawResponse = 4f;
    public float leanMax = 25f;
    public float lateralGrip = 5f;
    public float idleDrag = 1.2f;

    /// <summary>The speed at which the hover leans fully into a turn.</summary>
    const float FullLeanSpeed = 8f;
    const float DrainBatchSeconds = 0.5f;
    const float HandlebarMaxAngle = 25f;
    const float HandlebarFullLockYawRate = 100f;
    const float HandlebarSpeed = 5f;

    /// <summary>Resting while there is no driver, while parked, or without charge.</summary>
    public bool IsResting =>
        !hover.Seats.IsTaken(0) || hover.Parked.Value || hover.Charge.Value <= 0f;

    void Awake()
    {
        hover = GetComponent<HoverVehicle>();
        rb = GetComponent<Rigidbody>();
        rb.maxLinearVelocity = MaxLinearSpeed;
        rb.maxAngularVelocity = MaxAngularSpeed;
        rb.maxDepenetrationVelocity = RestDepenetration;
        // A fixed centre of mass, taken from the hull's shape.
        rb.automaticCenterOfMass = false;
        rb.centerOfMass = HoverShape.BodyCenter;
        // Every child named HoverPoint becomes a ground probe; with none, FixedUpdate returns
        // before applying any force.
        points = System.Array.FindAll(GetComponentsInChildren<Transform>(true), t => t.name == "HoverPoint");
        handlebar = System.Array.Find(GetComponentsInChildren<Transform>(true), t => t.name == "HandlebarPivot");
        if (handlebar != null) handlebarRest = handlebar.localRotation;
    }

    static Vector2 MoveInput() =>
        UnityEngine.InputSystem.InputSystem.actions.FindAction("Move", false).ReadValue<Vector2>();

    /// <summary>
    /// The local driver turns the bars with their steering input; for everyone else they follow
    /// the machine's yaw rate.
    /// </summary>
    void Update() => TurnHandlebar();

    void TurnHandlebar()
    {
        // A zero frame time would divide by zero in the yaw rate below.
        if (handlebar == null || Time.deltaTime <= 0f) return;
        float yaw = transform.eulerAngles.y;
        float target = hover.Seats.IsLocalDriver
            ? MoveInput().x
            : Mathf.Clamp(Mathf.DeltaAngle(lastYaw, yaw) / Time.deltaTime / HandlebarFullLockYawRate, -1f, 1f);
        // Kept current for the driver too, so a switch to following does not read a stale yaw as
        // one large turn.
        lastYaw = yaw;
        // At 5 per second the bars cross from full left to full right in 0.4 s.
        steer = Mathf.MoveTowards(steer, target, HandlebarSpeed * Time.deltaTime);
        handlebar.localRotation = handlebarRest * Quaternion.AngleAxis(steer * HandlebarMaxAngle, Vector3.up);
    }

    void FixedUpdate()
    {
        if (!hover.IsSpawned || !hover.IsOwner || rb.isKinematic) return;

        bool hovers = !IsResting;
        bool driven = hovers && hover.Seats.IsLocalDriver;

        // Set on every simulated step, so the value from Awake only holds until the first one.
        rb.maxDepenetrationVelocity = driven ? RideDepenetration : RestDepenetration;
        Vector2 move = driven ? MoveInput() : Vector2.zero;

        // Hover height, while in the driver's hand.
        if (driven)
        {
            if (Plugin.Input.HoverUp.IsPressed()) hoverHeight += heightRate * Time.fixedDeltaTime;
            if (Plugin.Input.HoverDown.IsPressed()) hoverHeight -= heightRate * Time.fixedDeltaTime;
            // Held keys move the height by 1.5 m per second, within 0.6 to 4 m.
            hoverHeight = Mathf.Clamp(hoverHeight, minHeight, maxHeight);
        }

        int mask = StartOfRound.Instance.collidersAndRoomMaskAndDefault & ~(1 << 30);

        // Ground. Down from above each point, and ahead along the velocity so the machine reads the
        // ground it is about to meet before those points reach a step.
        float groundY = float.MinValue;
        Vector3 up = Vector3.zero;
        foreach (var p in points)
        {
            // The cast starts 1 m above the point, so a point that has sunk slightly into a
            // surface still hits it; it reaches groundRange below the point.
            if (Physics.Raycast(p.position + Vector3.up, Vector3.down, out var hit, groundRange + 1f,
                    mask, QueryTriggerInteraction.Ignore))
            {
                groundY = Mathf.Max(groundY, hit.point.y);
                up += hit.normal;
            }
        }
        // With no ground under any point there is no lift, steering or fuel drain this step.
        if (groundY == float.MinValue) return;

        Vector3 flatVelocity = Vector3.ProjectOnPlane(rb.velocity, Vector3.up);
        Vector3 flatForward = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
        // Below 1 m/s the velocity direction is mostly noise, so the look-ahead follows the nose.
        Vector3 moveDir = flatVelocity.magnitude > 1f ? flatVelocity.normalized : flatForward;
        foreach (float d in Lookahead)
        {
            if (Physics.Raycast(rb.worldCenterOfMass + moveDir * d + Vector3.up * 2f, Vector3.down,
                    out var hit, groundRange + 2f, mask, QueryTriggerInteraction.Ignore))
            {
                // Look-ahead hits can only raise the ground height; they are left out of the
                // normal, so attitude follows only what lies under the points.
                groundY = Mathf.Max(groundY, hit.point.y);
            }
        }

        // Height error of the hull's bottom: ground 10, height 1.6, centre of mass 11.5,
        // half-height 0.41 gives 11.6 - 11.09 = 0.51 m.
        float target = groundY + (hovers ? hoverHeight : restHeight) - (rb.worldCenterOfMass.y - hullHalfHeight);
        // Gravity is cancelled, then a spring-damper corrects the error; the clamp keeps lift
        // between 0 and 3g, so it never pulls down.
        float lift = Mathf.Clamp(
            Physics.gravity.magnitude + altitudeK * target - altitudeD * rb.velocity.y,
            0f, 3f * Physics.gravity.magnitude);
        rb.AddForce(Vector3.up * lift, ForceMode.Acceleration);

        float banking = Mathf.Clamp01(flatVelocity.magnitude / FullLeanSpeed);
        // The summed hit normals, averaged, tilted 60% of the way from straight up.
        Vector3 normal = Vector3.Slerp(Vector3.up, up.normalized, terrainFollow);
        // The lean reaches leanMax at full steer from 8 m/s up; at 4 m/s it is half that.
        normal = Quaternion.AngleAxis(-leanMax * move.x * banking, flatForward) * normal;
        Vector3 torque = Vector3.Cross(transform.up, normal);
        // Yaw is left out of the damping so it does not fight the separate yaw control below.
        Vector3 angular = rb.angularVelocity - Vector3.Project(rb.angularVelocity, Vector3.up);
        rb.AddTorque(torque * attitudeK - angular * attitudeD, ForceMode.Acceleration);

        // At a standstill the turn rate is half: 0.9 rad/s at full steer, rising to 1.8 at 8 m/s.
        float targetYaw = turnRate * move.x * (0.5f + 0.5f * banking);
        rb.AddTorque(Vector3.up * (targetYaw - rb.angularVelocity.y) * yawResponse, ForceMode.Acceleration);

        float forwardSpeed = Vector3.Dot(flatVelocity, flatForward);
        // Stick input under 0.1 counts as none; at or above maxSpeed with the stick forward, idle
        // drag applies instead of thrust.
        if (move.y > 0.1f && forwardSpeed < maxSpeed)
            rb.AddForce(flatForward * thrust * move.y, ForceMode.Acceleration);
        else if (move.y < -0.1f && forwardSpeed > -maxSpeed * 0.4f)
            rb.AddForce(flatForward * reverseThrust * move.y, ForceMode.Acceleration);
        else
            rb.AddForce(-flatVelocity * idleDrag, ForceMode.Acceleration);

        Vector3 sideways = Vector3.Project(flatVelocity, Vector3.Cross(Vector3.up, flatForward));
        // Removes a share of the sideways slide every step, so the machine tracks its nose.
        rb.AddForce(-sideways * lateralGrip, ForceMode.Acceleration);

        // Only the owner's machine measures what it burns, and moving burns.
        if (hovers && flatVelocity.magnitude > MovingSpeed) pendingDrain += Time.fixedDeltaTime / 60f;

        drainTimer += Time.fixedDeltaTime;
        // The timer keeps running while nothing is pending, so the first drain after a pause is
        // sent on the next step.
        if (drainTimer >= DrainBatchSeconds && pendingDrain > 0f)
        {
            hover.ConsumeServerRpc(pendingDrain);
            pendingDrain = 0f;
            drainTimer = 0f;
        }

    }
}
