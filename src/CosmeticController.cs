/*
 * Two small components that adjust their own object each time it is enabled: one resizes a capsule
 * collider, and the other places a display model at a fixed local offset and yaw.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using R2API;
using EntityStates;

namespace PlayableDevastator
{
    internal class FixStupidCollider : MonoBehaviour
    {
        private void OnEnable()
        {
            // Expects a CapsuleCollider on the same object.
            CapsuleCollider capsule = base.GetComponent<CapsuleCollider>();
            capsule.radius = 2f;
            capsule.height = 3f;
        }
    }



    internal class DisplayController : MonoBehaviour
    {
        private void OnEnable()
        {
            base.transform.localPosition = new Vector3(0f, 1.5f, 0f);
            base.transform.localRotation = Quaternion.Euler(0f, 345f, 0f);
        }
    }
}
