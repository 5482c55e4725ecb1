using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameEventIntSO : ScriptableObject
{
    private readonly List<Action<int>> listeners = new List<Action<int>>();

    public void Raise(int valor)
    {
        foreach (var listener in listeners.ToList()) listener(valor);
    }

    public void RegistrarListener(Action<int> listener) => listeners.Add(listener);
    public void DesregistrarListener(Action<int> listener) => listeners.Remove(listener);
    public bool TieneListeners => listeners.Count > 0;
}
