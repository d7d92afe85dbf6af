/*
 * Server-side, this converts a free-lying item into a spawned vehicle placed just above it and
 * facing the given yaw, then despawns the item and passes its battery charge to the vehicle.
 */
using GameNetcodeStuff;
using UnityEngine;
using Unity.Netcode;
using UnityEngine.InputSystem;
using Random = UnityEngine.Random;


namespace Hover
{
    public class HoverItem : GrabbableObject
    {
        private const float UnfoldLift = 1.5f;

        [ServerRpc(RequireOwnership = false)]
        public void UnfoldServerRpc(float yaw)
        {
            // Calls for an unspawned item, or one held by a player or enemy, are ignored.
            if (!IsSpawned || isHeld || isHeldByEnemy) return;

            var vehicle = Object.Instantiate(Plugin.VehiclePrefab,
                transform.position + Vector3.up * UnfoldLift,
                Quaternion.Euler(0, yaw, 0),
                RoundManager.Instance.VehiclesContainer);
            // Read before despawning the item; without a battery the vehicle gets 1.
            float charge = insertedBattery?.charge ?? 1f;
            vehicle.GetComponent<NetworkObject>().Spawn();
            NetworkObject.Despawn();
            vehicle.GetComponent<HoverVehicle>().Charge.Value = charge;
        }
    }
}
