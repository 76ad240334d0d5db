/*
 * Gives visualRoot a gentle sway and heave from sine waves, with its own frequency and amplitude
 * on each axis, applied on top of a stored base pose. shouldBob sets a target that blend
 * approaches at blendSpeed per second: from 0, full sway is reached in about 0.67 s at the default
 * speed of 1.5.
 */
using UnityEngine;

namespace FlyingShips.Components
{
    public class ShipBob : MonoBehaviour
    {
        public float ampPos   = 0.15f;
        public float ampPitch = 1.5f;
        public float ampRoll  = 2.0f;
        public float ampYaw   = 1.0f;

        public float freqPos  = 0.6f;
        public float freqPitch = 0.45f;
        public float freqRoll  = 0.35f;
        public float freqYaw   = 0.25f;

        public float blend        = 0f;
        public float blendSpeed   = 1.5f;
        public bool  shouldBob    = false;

        public Transform visualRoot;
        public Vector3   baseLocalPos;
        public Quaternion baseLocalRot;
        public float     seed;

        private bool _initialized;

        /// <summary>
        /// Runs once, on the first LateUpdate. It always replaces seed, and it captures the base
        /// pose only if visualRoot is already set at that moment. Otherwise the public base fields
        /// keep the values they were given.
        /// </summary>
        private void EnsureInit()
        {
            if (_initialized) return;
            _initialized = true;
            // A random phase offset between 0 and 100 s keeps separate instances from swaying in
            // step.
            seed = Random.value * 100f;

            if (visualRoot != null)
            {
                baseLocalPos = visualRoot.localPosition;
                baseLocalRot = visualRoot.localRotation;
            }
        }

        private void LateUpdate()
        {
            EnsureInit();
            if (visualRoot == null) return;

            float targetBlend = shouldBob ? 1f : 0f;
            blend = Mathf.MoveTowards(blend, targetBlend,
                                       Time.deltaTime * blendSpeed);

            // Once blend has faded out, restores the exact base pose and skips the sine math.
            if (blend <= 0.001f && targetBlend == 0f)
            {
                visualRoot.localPosition = baseLocalPos;
                visualRoot.localRotation = baseLocalRot;
                return;
            }

            float t = Time.time + seed;

            // With freqPitch at 0.45 Hz, one pitch cycle takes about 2.2 s and swings ±1.5 degrees
            // at full blend.
            float pitch = Mathf.Sin(t * freqPitch * Mathf.PI * 2f) * ampPitch;
            float roll  = Mathf.Sin(t * freqRoll  * Mathf.PI * 2f) * ampRoll;
            float yaw   = Mathf.Sin(t * freqYaw   * Mathf.PI * 2f) * ampYaw;

            float heave = Mathf.Sin(t * freqPos * Mathf.PI * 2f) * ampPos;

            // The offset is multiplied on the right, so it applies in the base rotation's local
            // frame.
            visualRoot.localRotation = baseLocalRot *
                Quaternion.Euler(pitch * blend, yaw * blend, roll * blend);
            visualRoot.localPosition = baseLocalPos +
                new Vector3(0f, heave * blend, 0f);
        }
    }
}
