using UnityEngine;

/// <summary>
/// Moves WinchPoint along the line from WinchStart to WinchEnd, tracking progress as a distance
/// along that segment.
/// </summary>
public class WinchController : MonoBehaviour
{
    public Transform WinchPoint;
    public Transform WinchStart;
    public Transform WinchEnd;
    public float WinchSpeed;
    public WinchMode Mode;
    public float ReturnGravity;

    private int _direction = 1;
    private float _distance;
    private float _velocity;
    private bool _isHovering;

    public enum WinchMode
    {
        Physical, SingleDirection, ToggleFlip, Loop
    }

    /// <summary>
    /// Only ToggleFlip reverses direction here; other modes keep or reset it inside Raise.
    /// </summary>
    public void UpdateToggle()
    {
        if (Mode == WinchMode.ToggleFlip)
            _direction *= -1;
    }

    /// <summary>
    /// Meant to be called every frame the winch is driven; it marks the winch as hovering so Update
    /// skips gravity for that frame.
    /// </summary>
    public void Raise()
    {
        float maxDistance = Vector3.Distance(WinchStart.position, WinchEnd.position);
        _distance += WinchSpeed * Time.deltaTime * _direction;

        if (Mode == WinchMode.Loop)
        {
            // Loop bounces at either end; ToggleFlip keeps the direction UpdateToggle set; other
            // modes always move forward.
            if (_distance >= maxDistance || _distance <= 0)
                _direction *= -1;
        }
        else if (Mode != WinchMode.ToggleFlip) _direction = 1;

        _distance = Mathf.Clamp(_distance, 0, maxDistance);

        _isHovering = true;
    }

    public void Update()
    {
        float maxDistance = Vector3.Distance(WinchStart.position, WinchEnd.position);

        // Only Physical mode slides back while not raised; velocity goes negative, so adding it
        // lowers distance toward the start.
        if (!_isHovering && Mode == WinchMode.Physical)
            _velocity -= ReturnGravity * Time.deltaTime;
        else _velocity = 0;

        _distance += _velocity * Time.deltaTime;
        // Start and end at the same position make maxDistance zero and the lerp factor undefined.
        WinchPoint.position = Vector3.Lerp(WinchStart.position, WinchEnd.position, _distance / maxDistance);

        // Cleared each frame so Raise has to be called again to keep holding.
        _isHovering = false;
    }
}
