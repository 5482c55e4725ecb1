// Stand-in for the Unity engine (UnityEngine): only the members that the project's scripts call,
// behaving as Unity does where they rely on it. It is not Unity; the frame loop is in Motor.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } }

    public enum LogType { Error, Assert, Warning, Log, Exception }
    /// <summary>
    /// There are only four keys, numbered 0 to 3, so their int values differ from Unity's KeyCode,
    /// where Tab is 9.
    /// </summary>
    public enum KeyCode { None, Tab, PageUp, PageDown }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        /// <summary>
        /// Prints at most three decimals without trailing zeros, so white shows as RGBA(1, 1, 1,
        /// 1), while Unity prints RGBA(1.000, 1.000, 1.000, 1.000).
        /// </summary>
        public override string ToString() => $"RGBA({r:0.###}, {g:0.###}, {b:0.###}, {a:0.###})";
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);
    }

    public class Object
    {
        public string name;

        /// <summary>
        /// The copy keeps the original's name, unlike Unity, which appends (Clone).
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject origen = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var mapa = new Dictionary<Object, Object>();
            GameObject copia = origen.Clonar(mapa);
            foreach (var par in mapa) (par.Value as Component)?.RemapearReferencias(mapa);
            copia.transform.SetParent(parent);
            if (copia.activeInHierarchy) copia.Activar();
            return (T)mapa[original];
        }

        public static void Destroy(Object obj)
        {
            // Destroying a component here destroys its whole GameObject, whereas Unity removes
            // only that component.
            Motor.PorDestruir.Add(obj is Component c ? c.gameObject : (GameObject)obj);
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> componentes = new List<Component>();
        public readonly Transform transform;
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null ? Motor.Raices.Contains(this) : transform.parent.gameObject.activeInHierarchy);

        public GameObject(string nombre = "GameObject", bool activo = true)
        {
            name = nombre;
            activeSelf = activo;
            transform = new Transform { gameObjectInterno = this };
            componentes.Add(transform);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type tipo)
        {
            var c = (Component)Activator.CreateInstance(tipo);
            c.gameObjectInterno = this;
            componentes.Add(c);
            if (activeInHierarchy) (c as MonoBehaviour)?.Despertar();
            return c;
        }

        public T GetComponent<T>() => componentes.OfType<T>().FirstOrDefault();
        public IEnumerable<Component> Componentes => componentes;

        public void SetActive(bool valor)
        {
            bool antes = activeInHierarchy;
            activeSelf = valor;
            if (!antes && activeInHierarchy) Activar();
            else if (antes && !activeInHierarchy) Desactivar();
        }

        internal void Activar()
        {
            foreach (var mb in componentes.OfType<MonoBehaviour>().ToList()) mb.Despertar();
            foreach (var hijo in transform.hijos.ToList()) if (hijo.gameObject.activeSelf) hijo.gameObject.Activar();
        }

        internal void Desactivar()
        {
            foreach (var mb in componentes.OfType<MonoBehaviour>().ToList()) mb.Dormir();
            foreach (var hijo in transform.hijos.ToList()) if (hijo.gameObject.activeSelf) hijo.gameObject.Desactivar();
        }

        internal GameObject Clonar(Dictionary<Object, Object> mapa)
        {
            var copia = new GameObject(name, activeSelf);
            mapa[this] = copia;
            mapa[transform] = copia.transform;
            foreach (var c in componentes.Where(c => !(c is Transform)))
            {
                var cc = c.Copiar();
                cc.gameObjectInterno = copia;
                copia.componentes.Add(cc);
                mapa[c] = cc;
            }
            foreach (var hijo in transform.hijos) hijo.gameObject.Clonar(mapa).transform.SetParent(copia.transform);
            return copia;
        }

        internal void Destruir()
        {
            if (activeInHierarchy) Desactivar();
            // Only this object's own scripts get OnDestroy, and its children are merely
            // deactivated; Unity destroys the children too.
            foreach (var mb in componentes.OfType<MonoBehaviour>()) mb.AlDestruir();
            transform.SetParent(null);
            Motor.Raices.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectInterno;
        public GameObject gameObject => gameObjectInterno;
        public Transform transform => gameObjectInterno.transform;
        public T GetComponent<T>() => gameObjectInterno.GetComponent<T>();

        internal Component Copiar()
        {
            var copia = (Component)MemberwiseClone();
            for (var t = GetType(); t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(this) is Events.UnityEventBase e) f.SetValue(copia, e.Copiar());
            return copia;
        }

        internal void RemapearReferencias(Dictionary<Object, Object> mapa)
        {
            for (var t = GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(this) is Object o && mapa.TryGetValue(o, out var nuevo)) f.SetValue(this, nuevo);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> hijos = new List<Transform>();
        public Transform parent { get; private set; }
        public int childCount => hijos.Count;
        public Transform GetChild(int index) => hijos[index];

        public void SetParent(Transform nuevo)
        {
            parent?.hijos.Remove(this);
            parent = nuevo;
            nuevo?.hijos.Add(this);
        }
    }

    public class Behaviour : Component
    {
        private bool habilitado = true;
        public bool enabled
        {
            get => habilitado;
            set
            {
                if (habilitado == value) return;
                habilitado = value;
                if (this is MonoBehaviour mb && gameObject != null && gameObject.activeInHierarchy)
                {
                    if (value) mb.Despertar(); else mb.Dormir();
                }
            }
        }
    }

    public class Coroutine { internal IEnumerator rutina; internal Coroutine(IEnumerator r) { rutina = r; } }

    public class MonoBehaviour : Behaviour
    {
        internal bool despierto, activo, iniciado;
        internal readonly List<Coroutine> corrutinas = new List<Coroutine>();

        private void Llamar(string metodo)
        {
            for (var t = GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(metodo, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { Motor.Ejecutar(() => m.Invoke(this, null)); return; }
            }
        }

        internal void Despertar()
        {
            if (!despierto) { despierto = true; Llamar("Awake"); }
            if (enabled && !activo && gameObject.activeInHierarchy)
            {
                activo = true;
                Motor.Comportamientos.Add(this);
                Llamar("OnEnable");
            }
        }

        internal void Dormir()
        {
            if (!activo) return;
            activo = false;
            // Coroutines also stop when the script is disabled through enabled = false; Unity
            // stops them only on deactivation or destruction.
            corrutinas.Clear();
            Motor.Comportamientos.Remove(this);
            Llamar("OnDisable");
        }

        internal void AlDestruir() { if (despierto) Llamar("OnDestroy"); }

        internal void Cuadro()
        {
            if (!iniciado) { iniciado = true; Llamar("Start"); }
            if (activo) Llamar("Update");
            // Only a CustomYieldInstruction makes a coroutine wait. Any other yielded value, a
            // nested IEnumerator or Coroutine included, resumes on the next frame, while Unity
            // waits for those to finish.
            foreach (var c in corrutinas.ToList())
                if (!Motor.Avanzar(c.rutina, false)) corrutinas.Remove(c);
        }

        public Coroutine StartCoroutine(IEnumerator rutina)
        {
            var c = new Coroutine(rutina);
            // The first step runs even on an inactive object, where Unity refuses to start the
            // coroutine and logs an error.
            if (Motor.Avanzar(rutina, true)) corrutinas.Add(c);
            return c;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> condicion;
        public WaitUntil(Func<bool> predicate) { condicion = predicate; }
        public override bool keepWaiting => !condicion();
    }

    public static class Debug
    {
        private static void Escribir(string mensaje, string pila, LogType tipo)
        {
            Console.Error.WriteLine($"[{tipo}] {mensaje}");
            Application.Notificar(mensaje, pila, tipo);
        }
        public static void Log(object mensaje) => Escribir(mensaje?.ToString(), "", LogType.Log);
        public static void LogWarning(object mensaje) => Escribir(mensaje?.ToString(), "", LogType.Warning);
        public static void LogError(object mensaje) => Escribir(mensaje?.ToString(), Environment.StackTrace, LogType.Error);
        public static void LogException(Exception ex) => Escribir(ex.GetType().FullName + ": " + ex.Message, ex.StackTrace, LogType.Exception);
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        private static string carpeta;
        public static string persistentDataPath
        {
            get
            {
                carpeta ??= Environment.GetEnvironmentVariable("TALTEVAN_DATOS")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Taltevan");
                Directory.CreateDirectory(carpeta);
                return carpeta;
            }
            // This path can be set, and it comes from an environment variable or a folder under
            // the user profile; Unity's is read-only.
            set => carpeta = value;
        }

        /// <summary>
        /// Only prints the URL; Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);

        internal static void Notificar(string mensaje, string pila, LogType tipo)
        {
            if (Motor.EsHiloPrincipal) logMessageReceived?.Invoke(mensaje, pila, tipo);
            logMessageReceivedThreaded?.Invoke(mensaje, pila, tipo);
        }
    }

    public static class PlayerPrefs
    {
        private static Dictionary<string, string> valores;
        private static string Archivo => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, string> Valores
        {
            get
            {
                if (valores == null)
                {
                    valores = new Dictionary<string, string>();
                    if (File.Exists(Archivo))
                        foreach (var linea in File.ReadAllLines(Archivo))
                        {
                            int i = linea.IndexOf('=');
                            if (i > 0) valores[linea.Substring(0, i)] = linea.Substring(i + 1);
                        }
                }
                return valores;
            }
        }

        public static bool HasKey(string key) => Valores.ContainsKey(key);
        public static string GetString(string key) => Valores.TryGetValue(key, out var v) ? v : "";
        public static void SetString(string key, string value) => Valores[key] = value;
        public static void Save() => File.WriteAllLines(Archivo, Valores.Select(p => p.Key + "=" + p.Value));
        internal static void Recargar() => valores = null;
    }

    public class Texture2D : Object
    {
        private readonly byte[] png;
        internal Texture2D(byte[] bytes) { png = bytes; }
        /// <summary>
        /// Returns the file's bytes as read, without the re-encoding Unity does.
        /// </summary>
        public byte[] EncodeToPNG() => png;
    }

    public static class Resources
    {
        public static string Carpeta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Resources");

        public static T Load<T>(string path) where T : Object
        {
            string archivo = Path.Combine(Carpeta, path + ".png");
            // Only a Texture2D from a .png file loads here; other types give null, though Unity
            // loads any asset type.
            if (typeof(T) != typeof(Texture2D) || !File.Exists(archivo)) return null;
            return (T)(Object)new Texture2D(File.ReadAllBytes(archivo));
        }
    }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> Presionadas = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) => Presionadas.Contains(key);
    }
}
