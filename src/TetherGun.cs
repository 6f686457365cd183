using UnityEngine;

/// <summary>
/// Aims along the camera. The tether action marks a first Tetherable and, aimed at a second one,
/// ties a new Tether between them. Holding the grab action pulls the aimed Rigidbody toward a
/// point in front of the camera.
/// </summary>
public class TetherGun : MonoBehaviour
{
    public InputProvider Provider;
    [ActionReference(nameof(Provider))] public string TetherAction;
    [ActionReference(nameof(Provider))] public string GrabAction;
    public Transform Camera;
    public Tether TetherPrefab;
    public LayerMask HitMask = ~0;
    public float MaxDistance = 20f;
    public float HoldDistance = 2.5f;
    /// <summary>
    /// The held body's velocity is its offset from the hold point times this.
    /// </summary>
    public float GrabStrength = 10f;

    public bool CanGrab { get; set; }
    public bool CanTether { get; set; }

    private Tetherable _first;
    private Vector3 _firstPoint;
    private Rigidbody _held;

    private void OnDisable()
    {
        _first = null;
        _held = null;
    }

    private void Update()
    {
        if (CanTether && Provider.GetAction(TetherAction).WasPressedThisFrame())
        {
            Shoot();
        }
    }

    private void FixedUpdate()
    {
        if (!CanGrab || !Provider.GetAction(GrabAction).IsPressed())
        {
            _held = null;
            return;
        }
        // While held with nothing in hand, the first body aimed at is picked up.
        if (_held == null && Aim(out var hit) && hit.rigidbody != null && !hit.rigidbody.isKinematic)
        {
            _held = hit.rigidbody;
        }
        if (_held == null)
        {
            return;
        }
        Vector3 target = Camera.position + Camera.forward * HoldDistance;
        _held.linearVelocity = (target - _held.position) * GrabStrength;
    }

    private bool Aim(out RaycastHit hit)
    {
        return Physics.Raycast(Camera.position, Camera.forward, out hit, MaxDistance, HitMask);
    }

    private void Shoot()
    {
        if (!Aim(out var hit) || !hit.collider.PhysicsTryGetComponent(out Tetherable target) || !target.CanConnect())
        {
            return;
        }
        Vector3 point = LocalPoint(target, hit.point);
        // Aiming at the marked body again only moves its point.
        if (_first == null || _first == target)
        {
            _first = target;
            _firstPoint = point;
            return;
        }
        Tether tether = Instantiate(TetherPrefab);
        tether.SetTether(_first, target, _firstPoint, point);
        _first = null;
    }

    /// <summary>
    /// The hit point, or the nearest of the body's fixed tether positions, local to the body.
    /// </summary>
    private Vector3 LocalPoint(Tetherable target, Vector3 worldPoint)
    {
        if (target.FixedTetherPositions != null && target.FixedTetherPositions.Length > 0)
        {
            worldPoint = target.FixedTetherPositions.Closest(worldPoint, t => t.position).position;
        }
        return target.transform.InverseTransformPoint(worldPoint);
    }
}
