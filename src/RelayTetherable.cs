/*
 * On every tether change, walks the connected tether group and counts members whose relay is
 * marked as a source. It then fires events by comparing that count with the last one. The static
 * set is cleared and reused on each walk.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Tetherable))]
public class RelayTetherable : MonoBehaviour
{
    private Tetherable _tetherable;
    public Tetherable Tetherable => Util.GetCache(this, ref _tetherable);

    public bool IsSourceRelay;
    public UnityEvent OnConnectionModified;
    public UnityEvent OnConnectionAdded;
    public UnityEvent OnConnectionRemoved;
    public UnityEvent OnConnect;
    public UnityEvent OnDisconnect;
    public int SourceConnections { get; private set; } = 0;


    private static System.Collections.Generic.HashSet<Tetherable> s_tetherableList = new();

    private void OnEnable()
    {
        Tetherable.OnTetherModified += OnTetherModified;
    }

    private void OnDisable()
    {
        Tetherable.OnTetherModified -= OnTetherModified;
    }

    private void OnDestroy()
    {
        Tetherable.OnTetherModified -= OnTetherModified;
    }

    private void OnTetherModified()
    {
        s_tetherableList.Clear();
        RecursiveAddTethers(Tetherable);
        // Includes this object itself if it is a source.
        int connections = s_tetherableList.Count(IsSource);

        if (connections != SourceConnections)
        {
            OnConnectionModified.Invoke();
        }
        // Example: going from 2 sources to 0 fires Modified, Removed and Disconnect; going from 0
        // to 1 fires Modified, Added and Connect.
        if (connections < SourceConnections)
        {
            OnConnectionRemoved.Invoke();
            if (connections == 0)
            {
                OnDisconnect.Invoke();
            }
        }
        if (connections > SourceConnections)
        {
            OnConnectionAdded.Invoke();
            if (SourceConnections == 0)
            {
                OnConnect.Invoke();
            }
        }
        SourceConnections = connections;
    }

    public void ValidateConnections()
    {
        // Runs the same recount on demand, so the events fire even when no tether changed.
        OnTetherModified();
    }

    private bool IsSource(Tetherable tetherable)
    {
        return tetherable.TryGetComponent<RelayTetherable>(out var relay) && relay.IsSourceRelay;
    }

    private static void RecursiveAddTethers(Tetherable src)
    {
        if (s_tetherableList.Contains(src))
        {
            return;
        }
        s_tetherableList.Add(src);
        // The contains-check above stops cycles in the tether graph from recursing forever.
        foreach (var t in src.Tethers)
        {
            RecursiveAddTethers(t.Other(src));
        }
    }
}
