// Stand-in for Unity's UGUI (UnityEngine.UI) and UnityEngine.Events: only the members that the
// project's scripts call. It is not Unity.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase Copiar();
    }

    public class UnityEvent : UnityEventBase
    {
        private List<UnityAction> acciones = new List<UnityAction>();
        public void AddListener(UnityAction call) => acciones.Add(call);
        public void RemoveListener(UnityAction call) => acciones.Remove(call);
        public void RemoveAllListeners() => acciones.Clear();
        public void Invoke() { foreach (var a in acciones.ToList()) a(); }
        internal override UnityEventBase Copiar() { var c = (UnityEvent)MemberwiseClone(); c.acciones = new List<UnityAction>(); return c; }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private List<UnityAction<T0>> acciones = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => acciones.Add(call);
        public void RemoveListener(UnityAction<T0> call) => acciones.Remove(call);
        public void RemoveAllListeners() => acciones.Clear();
        public void Invoke(T0 arg0) { foreach (var a in acciones.ToList()) a(arg0); }
        internal override UnityEventBase Copiar() { var c = (UnityEvent<T0>)MemberwiseClone(); c.acciones = new List<UnityAction<T0>>(); return c; }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();
    }

    /// <summary>
    /// This stub's Toggle has no isOn or onValueChanged, unlike Unity's Toggle, which has both.
    /// </summary>
    public class Toggle : Selectable
    {
    }

    public class Image : Behaviour
    {
        public Color color = Color.white;
    }
}
