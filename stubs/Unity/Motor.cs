// Stand-in for Unity's player loop: runs frames (Start, Update, coroutines, Destroy at the end of the
// frame, keys pressed for one frame) and, as Unity's main-thread synchronization context does, brings
// the continuations of awaited work back onto the frame loop. Not part of Unity's API.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class Motor
    {
        internal static readonly List<GameObject> Raices = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Comportamientos = new List<MonoBehaviour>();
        internal static readonly HashSet<GameObject> PorDestruir = new HashSet<GameObject>();
        private static readonly Contexto contexto = new Contexto();
        private static Thread principal;

        internal static bool EsHiloPrincipal => Thread.CurrentThread == principal;

        /// <summary>Hace del hilo actual el hilo principal del motor.</summary>
        public static void Iniciar()
        {
            principal = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(contexto);
        }

        /// <summary>Carga un objeto en la escena, como hace Unity al abrirla: se activa si está activo.</summary>
        public static void AgregarRaiz(GameObject raiz)
        {
            Raices.Add(raiz);
            if (raiz.activeInHierarchy) raiz.Activar();
        }

        /// <summary>Cierra la escena cargada: sus objetos se destruyen.</summary>
        public static void Reiniciar()
        {
            foreach (var raiz in Raices.ToList()) raiz.Destruir();
            Comportamientos.Clear();
            PorDestruir.Clear();
            Input.Presionadas.Clear();
            PlayerPrefs.Recargar();
        }

        public static void PresionarTecla(KeyCode tecla) => Input.Presionadas.Add(tecla);

        /// <summary>Trabajo esperado (await) que aún no termina.</summary>
        public static bool HayPendientes => contexto.Pendientes > 0 || !contexto.Cola.IsEmpty;

        public static void Cuadro()
        {
            while (contexto.Cola.TryDequeue(out var trabajo)) Ejecutar(trabajo);
            foreach (var mb in Comportamientos.ToList())
                if (mb.activo) mb.Cuadro();
            Input.Presionadas.Clear();
            foreach (var go in PorDestruir.ToList()) go.Destruir();
            PorDestruir.Clear();
        }

        /// <summary>Corre cuadros hasta que el trabajo esperado termina, y unos más para las corrutinas.</summary>
        public static void CorrerHastaTerminar(int segundosMaximos = 30)
        {
            var limite = DateTime.Now.AddSeconds(segundosMaximos);
            Cuadro();
            while (HayPendientes && DateTime.Now < limite)
            {
                Cuadro();
                Thread.Sleep(5);
            }
            Cuadro();
            Cuadro();
        }

        internal static void Ejecutar(Action accion)
        {
            try { accion(); }
            catch (Exception ex)
            {
                while (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
                Debug.LogException(ex);
            }
        }

        internal static bool Avanzar(IEnumerator rutina, bool primera)
        {
            if (!primera && rutina.Current is CustomYieldInstruction espera && espera.keepWaiting) return true;
            bool sigue = false;
            Ejecutar(() => sigue = rutina.MoveNext());
            return sigue;
        }

        private class Contexto : SynchronizationContext
        {
            internal readonly ConcurrentQueue<Action> Cola = new ConcurrentQueue<Action>();
            internal int Pendientes;
            public override void Post(SendOrPostCallback d, object state) => Cola.Enqueue(() => d(state));
            public override void OperationStarted() => Interlocked.Increment(ref Pendientes);
            public override void OperationCompleted() => Interlocked.Decrement(ref Pendientes);
        }
    }
}
