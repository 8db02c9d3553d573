using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(Animator))]
public class LocomotionAgent : MonoBehaviour
{
    Animator anim;
    NavMeshAgent agent;
    Vector2 smoothDeltaPosition = Vector2.zero;
    Vector2 velocity = Vector2.zero;

    public float extraRotationSpeed;

    // Start is called before the first frame update
    void Start()
    {
        anim = GetComponent<Animator>();
        agent = GetComponent<NavMeshAgent>();
        // The agent plans and steers, but the transform is moved by root motion in OnAnimatorMove.
        agent.updatePosition = false;
    }

    private void Update()
    {
        Vector3 worldDeltaPosition = agent.nextPosition - transform.position;

        // Map 'worldDeltaPosition' to local space
        float dx = Vector3.Dot(transform.right, worldDeltaPosition);
        float dy = Vector3.Dot(transform.forward, worldDeltaPosition);
        Vector2 deltaPosition = new Vector2(dx, dy);

        // Low-pass filter the deltaMove
        float smooth = Mathf.Min(1.0f, Time.deltaTime / 0.15f);
        smoothDeltaPosition = Vector2.Lerp(smoothDeltaPosition, deltaPosition, smooth);

        // Update velocity if time advances
        if (Time.deltaTime > 1e-5f)
            velocity = smoothDeltaPosition / Time.deltaTime;

        // Update animation parameters
        velocity = Vector2.ClampMagnitude(velocity, agent.speed);

        // The position is updated only if it breaks the physics
        if (worldDeltaPosition.magnitude > agent.radius)
            transform.position = agent.nextPosition - 0.9f * worldDeltaPosition;

        extraRotation();

        // Local forward and sideways speeds are doubled before they drive the animator's blend
        // parameters.
        anim.SetFloat("velocity", velocity.y *2);
        anim.SetFloat("turning", velocity.x *2);
    }

    private void extraRotation()
    {
        Vector3 dif = agent.steeringTarget - transform.position;
        transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(dif), extraRotationSpeed * Time.deltaTime);
    }


    // Called by the animator as soon as the animation controller updates
    void OnAnimatorMove ()
    {

        Vector3 rootPosition = anim.rootPosition;
        // Height follows the navmesh agent; only the horizontal part of root motion is kept.
        rootPosition.y = agent.nextPosition.y;
        transform.position = rootPosition;
    }

}
