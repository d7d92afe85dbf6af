namespace Hover;

using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Keeps one copy of the craft for every player.
///
/// The client at the wheel owns the rigidbody, steers it locally, and sends
/// one pose a moment. Everyone else holds the body kinematic and follows the
/// last pose received.
/// </summary>
public class HoverSync : NetworkBehaviour
{
    /// <summary>
    /// With these values, a moving craft sends at most 20 poses a second, counting a move above 1
    /// cm or 0.5°. A still craft sends one pose a second.
    /// </summary>
    private const float SendInterval = 0.05f;
    private const float KeepAliveInterval = 1f;
    private const float MinMove = 0.01f;
    private const float MinTurn = 0.5f;
    // Exponential follow: the gap closes by an amount growing with how far
    // apart the two are, but never moves a fixed amount toward them.
    private const float FollowRate = 12f;
    private const float MaxExtrapolation = 0.25f;
    private const float SnapDistance = 10f;

    private Rigidbody rb;
    private Vector3 targetPosition;
    private Vector3 targetVelocity;
    private Vector3 sentPosition;
    private Quaternion targetRotation;
    private Quaternion sentRotation;
    private float targetTime;
    private float sinceSent;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // The body stays kinematic until the first physics step sees who owns it.
        rb.isKinematic = true;
    }

    public override void OnNetworkSpawn()
    {
        // Followers hold the spawn pose, with no velocity, until a first pose arrives.
        Remember(transform.position, transform.rotation, Vector3.zero);
    }

    private void Remember(Vector3 position, Quaternion rotation, Vector3 velocity)
    {
        targetPosition = position;
        targetRotation = rotation;
        targetVelocity = velocity;
        targetTime = Time.time;
    }

    private void FixedUpdate()
    {
        if (!IsSpawned) return;

        // Ownership moved: whoever owns the body steers it, everyone else
        // waits for its pose.
        if (rb.isKinematic == IsOwner)
        {
            // On taking ownership, the body resumes with the last received velocity. Setting
            // sinceSent to the interval lets the first pose go out on the next move.
            rb.isKinematic = !IsOwner;
            if (IsOwner) rb.velocity = targetVelocity;
            sinceSent = SendInterval;
        }

        if (IsOwner) SendPose();
        else Follow();
    }

    private void SendPose()
    {
        // The owner keeps its targets current, so that on losing ownership, following starts from
        // its own last pose.
        Remember(rb.position, rb.rotation, rb.velocity);
        sinceSent += Time.fixedDeltaTime;

        bool moved = (rb.position - sentPosition).sqrMagnitude > MinMove * MinMove
            || Quaternion.Angle(rb.rotation, sentRotation) > MinTurn;
        if (sinceSent < SendInterval || (!moved && sinceSent < KeepAliveInterval)) return;

        sinceSent = 0f;
        sentPosition = rb.position;
        sentRotation = rb.rotation;
        PoseServerRpc(rb.position, rb.rotation, rb.velocity);
    }

    private void Follow()
    {
        // Extrapolation is capped at 0.25 s, so at 20 m/s the goal runs at most 5 m past the last
        // pose.
        Vector3 goal = targetPosition + targetVelocity * Mathf.Min(Time.time - targetTime, MaxExtrapolation);
        // Beyond 10 m, the body jumps instead of gliding.
        if ((goal - rb.position).sqrMagnitude > SnapDistance * SnapDistance)
        {
            rb.position = goal;
            rb.rotation = targetRotation;
            return;
        }

        // Example: with a 0.02 s step, blend is 1 − e^−0.24 ≈ 0.21 of the remaining gap each step.
        float blend = 1f - Mathf.Exp(-FollowRate * Time.fixedDeltaTime);
        rb.MovePosition(Vector3.Lerp(rb.position, goal, blend));
        rb.MoveRotation(Quaternion.Slerp(rb.rotation, targetRotation, blend));
    }

    [ServerRpc(RequireOwnership = false)]
    private void PoseServerRpc(Vector3 position, Quaternion rotation, Vector3 velocity, ServerRpcParams rpc = default)
    {
        // Only the owner may move the craft.
        if (rpc.Receive.SenderClientId != OwnerClientId) return;

        PoseClientRpc(position, rotation, velocity);
    }

    [ClientRpc]
    private void PoseClientRpc(Vector3 position, Quaternion rotation, Vector3 velocity)
    {
        // The owner is already where it is.
        if (!IsOwner) Remember(position, rotation, velocity);
    }
}
