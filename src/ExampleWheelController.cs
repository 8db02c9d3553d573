/*
 * Spins the attached rigidbody with the up and down arrow keys and passes its spin rate, scaled
 * and clamped, to the _MotionAmount property of a renderer's material.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
    public float acceleration;
    public Renderer motionVectorRenderer;

    Rigidbody m_Rigidbody;

    static class Uniforms
    {
        /// <summary>
        /// The property ID is looked up once and reused every frame instead of passing the name
        /// string.
        /// </summary>
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    void Start ()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // Raises the spin limit so repeated torque can keep building speed up to 100 rad/s.
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update ()
    {
        if (Input.GetKey(KeyCode.UpArrow))
        {
            // Up and down push torque in opposite directions around the local x axis; if both keys
            // are held, only up applies.
            m_Rigidbody.AddRelativeTorque(Vector3.left * acceleration, ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(Vector3.right * acceleration, ForceMode.Acceleration);
        }

        // Example: angular velocity x of -20 gives 0.2; the clamp below caps the value at ±0.25,
        // so any spin above 25 rad/s in magnitude gives the same value.
        float motionAmount = -m_Rigidbody.angularVelocity.x / 100f;

        if (motionVectorRenderer)
        {
            // Don't modify sharedMaterial as PostProcessing system does this automatically on edit/play mode changes
            // and will revert changes when needed.
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(motionAmount, -0.25f, 0.25f));
        }
    }
}
