using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Hover;

/// <summary>
/// When the hover runs into something on the room layer. The owner measures the hit from the
/// contact impulses, plays the sound and relays it to everyone else.
/// </summary>
public class HoverImpacts : NetworkBehaviour
{
    const int RoomLayer = 8;           // walls, furniture, the ship
    const float MinImpactSpeed = 4f;
    const float HeavyImpactSpeed = 11f;
    const float SettleSeconds = 0.4f;
    const float RepeatSeconds = 0.25f;
    const float TreeSpeed = 5f;
    const float TreeAngle = 80f;
    const int NoiseId = 2692;
    public AudioSource impactAudio;
    public AudioClip[] lightHits, mediumHits, heavyHits;
    public float treeJolt;
    public float minForce = 10, mediumForce = 40, maxForce = 80;

    Rigidbody rb;
    Vector3 lastVelocity;
    float spawnTime, lastTime;
    int lastType = -1;

    void Awake() => rb = GetComponent<Rigidbody>();

    public override void OnNetworkSpawn() => spawnTime = Time.time;

    /// <summary>
    /// The velocity from the step before contact; in OnCollisionEnter the body has already been
    /// slowed by the hit.
    /// </summary>
    void FixedUpdate() { if (IsOwner) lastVelocity = rb.velocity; }

    void OnCollisionEnter(Collision collision)
    {
        // Hits in the first 0.4 s after spawn are ignored, so the machine settling into place
        // makes no sound.
        if (!IsSpawned || !IsOwner || collision.contactCount == 0
            || collision.collider.gameObject.layer != RoomLayer
            || Time.time - spawnTime < SettleSeconds) return;

        // The solver's impulse is what stopped the machine this frame: Newtons times seconds.
        float force = 0f;
        Vector3 point = Vector3.zero;
        for (int i = 0; i < collision.contactCount; i++)
        {
            var c = collision.GetContact(i);
            // The strongest single contact sets the force; the sound plays at the average contact
            // point.
            force = Mathf.Max(force, c.impulse.magnitude);
            point += c.point;
        }
        point /= collision.contactCount;

        // Impulse over the step gives a force: 0.5 N·s over 0.02 s is 25, a light hit.
        float strength = force / Time.fixedDeltaTime;
        float speed = lastVelocity.magnitude;

        // A weak or slow knock is most likely the machine settling rather than meeting anything.
        if (strength < minForce || speed < MinImpactSpeed) return;

        int type; float volume;
        // Heavy needs both more than 80 force and more than 11 m/s; a hard but slow hit falls to
        // medium.
        if (strength > maxForce && speed > HeavyImpactSpeed)
        {
            type = 2;
            volume = Vary(Mathf.Clamp((strength - maxForce) / 20000f, 0.8f, 1f), 0.7f);
        }
        else if (strength > mediumForce)
        {
            type = 1;
            volume = Vary(Mathf.Clamp((strength - mediumForce) / (maxForce - mediumForce), 0.67f, 1f), 0.5f);
        }
        else
        {
            type = 0;
            volume = Vary(Mathf.Clamp((strength - mediumForce) / (maxForce - mediumForce), RepeatSeconds, 1f), RepeatSeconds);
        }

        // Within a quarter of a second, only a harder hit than the last one is played again.
        bool echo = Time.time - lastTime < RepeatSeconds;
        if (echo && type <= lastType) return;
        // Only a played hit restarts the window.
        lastTime = Time.time; lastType = type;

        Play(point, type, volume);
        // Played here first; the sender's id lets the relay skip this client.
        ImpactServerRpc(point, type, volume, NetworkManager.LocalClientId);
    }

    static float Vary(float volume, float min) =>
        Mathf.Clamp(volume + Random.Range(-0.15f, 0.25f), min, 1f);

    [ServerRpc(RequireOwnership = false)]
    void ImpactServerRpc(Vector3 point, int type, float volume, ulong from)
    {
        ImpactClientRpc(point, type, volume, from);
    }

    [ClientRpc]
    void ImpactClientRpc(Vector3 point, int type, float volume, ulong from)
    {
        if (NetworkManager.LocalClientId != from) Play(point, type, volume);
    }

    void Play(Vector3 point, int type, float volume)
    {
        var clips = type == 2 ? heavyHits : type == 1 ? mediumHits : lightHits;
        if (impactAudio == null || clips == null || clips.Length == 0) return;

        impactAudio.transform.position = point;
        impactAudio.pitch = Random.Range(0.8f, 1.2f);
        impactAudio.PlayOneShot(clips[Random.Range(0, clips.Length)], volume);

        // A harder hit is loud enough for enemies to hear.
        if (type >= 1) RoundManager.Instance.PlayAudibleNoise(point,
            (type == 2 ? 18f : 12f) + volume * 7f, 0.6f, 0, false, NoiseId);
    }

    /// <summary>
    /// A tree falls when the machine drives at it fast enough and roughly head-on.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (!IsSpawned || !IsOwner || rb.isKinematic) return;
        if (other.GetComponent<TerrainObstacleTrigger>() == null) return;

        Vector3 velocity = rb.velocity;
        Vector3 treePos = other.transform.position;
        // Faster than 5 m/s, with the tree within 80° of the direction of travel.
        if (velocity.magnitude <= TreeSpeed
            || Vector3.Angle(velocity, treePos - rb.position) >= TreeAngle) return;

        RoundManager.Instance.DestroyTreeOnLocalClient(treePos);
        // Half of an upward jolt plus the offset from the tree, applied at the trunk.
        rb.AddForceAtPosition((Vector3.up * treeJolt + (rb.position - treePos)) * 0.5f,
            treePos, ForceMode.Impulse);
    }
}
