/*
 * Rigidbodies joined by tethers form groups. On each FixedUpdate, the first member to run averages
 * linear and angular velocity over the whole connected group. Each non-kinematic member's
 * velocities are moved toward those averages by TetherSettings.TetherStrength. Adding a tether
 * beyond MaxTetherCount disconnects the oldest tethers. Any connect or remove sets a shared static
 * flag, which raises OnTetherModified on the next FixedUpdate of any enabled instance.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class Tetherable : MonoBehaviour
{
    public int MaxTetherCount = 2;
    
    private Rigidbody _body;
    private Collider[] _attachedColliders;

    public Rigidbody Body => Util.GetCache(this, ref _body);
    public Collider[] AttachedColliders => _attachedColliders ?? (_attachedColliders = GetComponentsInChildren<Collider>());

    public Transform[] FixedTetherPositions;
    
    private List<Tether> _tethers;
    public IEnumerable<Tether> Tethers => _tethers ?? (_tethers = new List<Tether>());

    private bool _suppressForceUpdate;

    private static HashSet<Tetherable> s_tetherableList = new();
    private static bool _tethersModified;
    public static System.Action OnTetherModified;

    private void FixedUpdate()
    {
        if (_tethersModified)
        {
            // The flag is cleared before invoking, so one batch of changes raises the event once.
            _tethersModified = false;
            OnTetherModified?.Invoke();
        }
        if (_tethers == null || _tethers.Count == 0)
        {
            // An untethered object disables itself, and ConnectTether enables it again.
            enabled = false;
            return;
        }
        if (_suppressForceUpdate)
        {
            _suppressForceUpdate = false;
            return;
        }
        // The first member to run syncs its whole group; the others skip this step.
        UpdateTetherGroup(this);
    }

    private static void RecursiveAddTethers(Tetherable src)
    {
        if (s_tetherableList.Contains(src))
        {
            return;
        }
        s_tetherableList.Add(src);
        foreach (var t in src.Tethers)
        {
            RecursiveAddTethers(t.Other(src));
        }
    }

    public static void UpdateTetherGroup(Tetherable src)
    {
        s_tetherableList.Clear();
        RecursiveAddTethers(src);

        Vector3 avgMovement = Vector3.zero;
        Vector3 avgRotation = Vector3.zero;
        foreach (var t in s_tetherableList)
        {
            avgMovement += t.Body.linearVelocity;
            avgRotation += t.Body.angularVelocity;
            // Every member except src is flagged to skip its own group sync in its next
            // FixedUpdate.
            t._suppressForceUpdate = t != src;
        }

        int nTetherables = s_tetherableList.Count;
        // The count is at least 1, because src is always added.
        avgMovement /= nTetherables;
        avgRotation /= nTetherables;

        foreach (var t in s_tetherableList)
        {
            if (t.Body.isKinematic)
            {
                // Don't affect kinematic objects
                continue;
            }
            // MoveTowards limits each velocity change to TetherStrength per call, so the group
            // converges over several steps.
            t.Body.linearVelocity = Vector3.MoveTowards(t.Body.linearVelocity, avgMovement, TetherSettings.TetherStrength);
            t.Body.angularVelocity = Vector3.MoveTowards(t.Body.angularVelocity, avgRotation, TetherSettings.TetherStrength);
        }
    }

    public bool CanConnect()
    {
        return true;
    }

    public void ConnectTether(Tether tether)
    {
        _tethers ??= new List<Tether>();
        enabled = true;
        _tethers.Add(tether);
        if (_tethers.Count > MaxTetherCount)
        {
            // Example: with a maximum of 2, a third tether gives one eviction, removing the tether
            // at index 0. Disconnect then unregisters it from both ends; this list no longer holds
            // it, so its removal here finds nothing.
            int evictCount = _tethers.Count - MaxTetherCount;
            List<Tether> subset = _tethers.GetRange(0, evictCount);
            _tethers.RemoveRange(0, evictCount);
            foreach (var t in subset)
            {
                t.Disconnect();
            }
        }
        _tethersModified = true;
    }

    public void RemoveTether(Tether tether)
    {
        _tethersModified = true;
        _tethers.Remove(tether);
    }
}
