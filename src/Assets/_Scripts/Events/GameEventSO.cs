using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameEventSO : ScriptableObject
{
    private readonly List<Action> listeners = new List<Action>();

    public void Raise()
    {
        foreach (var listener in listeners.ToList()) listener();
    }

    public void RegistrarListener(Action listener) => listeners.Add(listener);
    public void DesregistrarListener(Action listener) => listeners.Remove(listener);
    public bool TieneListeners => listeners.Count > 0;
}
