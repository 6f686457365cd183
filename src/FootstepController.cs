/*
 * Plays footstep sounds from the motor's grounding state. It accumulates distance walked on ground
 * and triggers a clip each time that distance reaches FootstepSeparation, or on the frame the
 * player lands on stable ground. The clip is chosen by matching the ground collider's tag against
 * the Footsteps list.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class FootstepController : MonoBehaviour
{
    private AudioSource _source;

    public static PlayerController Instance;
    public PlayerMovementController Movement;
    public FootstepPair[] Footsteps;
    public float FootstepSeparation;

    [Serializable]
    public struct FootstepPair
    {
        [Popup("$Tags")]
        public string Tag;
        public AudioResource Resource;
    }

    private float _movementMagnitude;
    private Vector3 _deltaPosition;
    private bool _foundGround;

    public AudioSource Source => this.GetCache(ref _source);

    public void Update()
    {
        if (!Movement.enabled) return;
        
        var motor = Movement.Motor;
        var ground = motor.GroundingStatus;
        var collider = ground.GroundCollider;
        // Being airborne or on a grabbable resets the walked distance. Otherwise the gap between
        // last frame's and this frame's position is added.
        if (!ground.FoundAnyGround || Movement.OnGrabbable) _movementMagnitude = 0;
        else _movementMagnitude += (_deltaPosition - motor.TransientPosition).magnitude;

        // The second condition fires once on landing: stable ground now, but none on the previous
        // frame.
        if (_movementMagnitude >= FootstepSeparation || (ground.IsStableOnGround && !_foundGround))
        {
            _movementMagnitude = 0;
            // The first entry whose tag matches wins. A ground tag with no entry plays nothing,
            // but it still resets the distance.
            int index = Array.FindIndex(Footsteps, x => collider.gameObject.CompareTag(x.Tag));
            if (index > -1)
            {
                Source.resource = Footsteps[index].Resource;
                Source.Play();
            }
        }

        _foundGround = ground.IsStableOnGround;
        // This position is the previous-frame reference for the next Update's distance step.
        _deltaPosition = motor.TransientPosition;
    }
}
