using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameEventStringSO : ScriptableObject
{
    private readonly List<Action<string>> listeners = new List<Action<string>>();

    public void Raise(string valor)
    {
        foreach (var listener in listeners.ToList()) listener(valor);
    }

    public void RegistrarListener(Action<string> listener) => listeners.Add(listener);
    public void DesregistrarListener(Action<string> listener) => listeners.Remove(listener);
    public bool TieneListeners => listeners.Count > 0;
}
