/*
 * Event channels stored as assets. Listeners run in registration order over a copy of the list, so
 * one may register or unregister during Raise without disturbing that call. Duplicates run twice,
 * and removal drops the first match. The generic class does the same while passing a value.
 */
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

// Canal de evento con un valor.
public abstract class GameEventSO<T> : ScriptableObject
{
    private readonly List<Action<T>> listeners = new List<Action<T>>();

    public void Raise(T valor)
    {
        foreach (var listener in listeners.ToList()) listener(valor);
    }

    public void RegistrarListener(Action<T> listener) => listeners.Add(listener);
    public void DesregistrarListener(Action<T> listener) => listeners.Remove(listener);
    public bool TieneListeners => listeners.Count > 0;
}
