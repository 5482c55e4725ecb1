// The start (the host's part): builds the scene as Unity would load it (one GameObject per screen
// component, the UI parts the scene holds, row prefabs, event assets and the references between
// components), registers the scene's event listeners, and runs commands as Unity's UI does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Settings read from JSON: servidor is written into ApiController's urlServidor, and usuario,
/// sucursal and caja go to IniciarSesion.
/// </summary>
public class Ajustes
{
    public string servidor;
    public int usuario;
    public int sucursal;
    public int caja;
}

public class Escena
{
    private const BindingFlags Campos = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// Each row becomes one GameObject named after its first type, with every type in the row added
    /// as a component. The first three entries of objetos are rooted before login and the rest
    /// after it.
    /// </summary>
    private static readonly Type[][] Pantallas =
    {
        new[] { typeof(DataManager) }, new[] { typeof(ApiController) }, new[] { typeof(LoggerPersistente) },
        new[] { typeof(PosHandler) }, new[] { typeof(CotizacionesHandler) }, new[] { typeof(DocumentosHandler) },
        new[] { typeof(Anulacion) }, new[] { typeof(ModalConfirmacionUI) }, new[] { typeof(OTHandler), typeof(TabNavigation) },
        new[] { typeof(CarroOTHandler) }, new[] { typeof(ServicioOperadorHandler) }, new[] { typeof(VehiculoHandler) },
        new[] { typeof(ClienteOTHandler), typeof(ConsultarCliente) }, new[] { typeof(PrinterSelector) },
    };

    /// <summary>
    /// Options are added only to a TMP_Dropdown made for a field with exactly this name.
    /// </summary>
    private static readonly Dictionary<string, string[]> Opciones = new Dictionary<string, string[]>
    {
        ["TipoAfecto"] = new[] { "Afecto", "Exento" },
        ["EstadoOT"] = new[] { "Abierta", "En proceso", "Cerrada", "Anulada" },
        ["AvisoOT"] = new[] { "Avisado", "Sin avisar" },
        ["TipoCliente"] = new[] { "Persona", "Empresa" },
    };

    private static readonly Dictionary<string, Color> Colores = new Dictionary<string, Color>
    {
        ["oddColor"] = new Color(0.9f, 0.9f, 0.9f), ["evenColor"] = Color.white,
        ["colorSucursalA"] = new Color(0.2f, 0.5f, 0.9f), ["colorSucursalB"] = new Color(0.9f, 0.5f, 0.2f),
        ["NormalColor"] = Color.white, ["AtentionColor"] = new Color(0.9f, 0.2f, 0.2f),
    };

    public readonly TextWriter Salida;
    private readonly Dictionary<string, GameObject> objetos = new Dictionary<string, GameObject>();
    /// <summary>
    /// One asset per key. Every field that produces the same key gets the same asset, so a channel
    /// raised on one screen reaches listeners wired for another.
    /// </summary>
    private readonly Dictionary<string, ScriptableObject> eventos = new Dictionary<string, ScriptableObject>();

    /// <summary>
    /// Order matters here. Every object exists before any field is filled, so cross-screen
    /// references resolve. Listeners are wired before anything is rooted. The screens after the
    /// first three are rooted only once the session data has arrived.
    /// </summary>
    public Escena(Ajustes ajustes, TextWriter salida)
    {
        Salida = salida;
        Motor.Reiniciar();
        Motor.Iniciar();
        foreach (var tipos in Pantallas)
        {
            var go = new GameObject(tipos[0].Name, tipos[0] != typeof(ModalConfirmacionUI));
            foreach (var tipo in tipos) go.AddComponent(tipo);
            objetos[go.name] = go;
        }
        foreach (var go in objetos.Values)
            foreach (var c in go.Componentes.OfType<MonoBehaviour>()) Llenar(c, "");
        // Llenar leaves strings untouched, so this address is not overwritten.
        typeof(ApiController).GetField("urlServidor", Campos).SetValue(Componente<ApiController>(), ajustes.servidor);
        Conectar();

        // La escena de inicio de sesión: los datos de la sesión llegan antes de abrir las pantallas.
        foreach (var go in objetos.Values.Take(3)) Motor.AgregarRaiz(go);
        Componente<ApiController>().IniciarSesion(ajustes.usuario, ajustes.sucursal, ajustes.caja);
        Motor.CorrerHastaTerminar();
        // A branch name that is still null after the run means the session data never arrived, so
        // no screen is opened.
        if (DataManager.Instance.sucursalActual.Nombre == null) throw new InvalidOperationException("No se pudo iniciar la sesión.");
        foreach (var go in objetos.Values.Skip(3)) Motor.AgregarRaiz(go);
        Motor.CorrerHastaTerminar();
    }

    /// <summary>
    /// First throws InvalidOperationException when no object has a T component.
    /// </summary>
    public T Componente<T>() where T : Component => objetos.Values.Select(o => o.GetComponent<T>()).First(c => c != null);

    // Los listeners que la escena registra.
    private void Conectar()
    {
        var api = Componente<ApiController>();
        var ot = Componente<OTHandler>();
        var consultar = Componente<ConsultarCliente>();
        api.OnCotizacionesRecibidas.RegistrarListener(Componente<CotizacionesHandler>().ActualizarListaCotizaciones);
        api.OnDocumentosRecibidos.RegistrarListener(Componente<DocumentosHandler>().ActualizarListaDocumentos);
        api.OnOTRecibida.RegistrarListener(ot.PopulateOT);
        api.OnDocumentoAsignado.RegistrarListener(ot.PopulateOT);
        api.OnListaRecibida.RegistrarListener(Componente<CarroOTHandler>().PopulateLista);
        api.OnOperadoresRecibidos.RegistrarListener(Componente<ServicioOperadorHandler>().PopulateOperadores);
        api.OnPersonaRecibida.RegistrarListener(consultar.PopulatePersona);
        api.OnEmpresaRecibida.RegistrarListener(consultar.PopulateEmpresa);
        // En la tablet, el voucher guardado desde una OT (tipo 13) se inscribe en ella.
        api.OnDocumentoGuardado.RegistrarListener(() =>
        {
            if (DataManager.Instance.documentoConsultado.IdTipoDocumento == 13) ot.InscribirDocumentoAOT();
        });
        ((GameEventIntSO)eventos["FilaVoucher.SeleccionarVoucher"]).RegistrarListener(Componente<CotizacionesHandler>().CargarCotizacion);

        var confirmacion = Componente<ModalConfirmacionUI>().eventoConfirmacion;
        confirmacion.OnConfirm = () => Salida.WriteLine("Confirmado");
        confirmacion.OnCancel = () => Salida.WriteLine("Cancelado");
        Componente<Anulacion>().ModalAdmin.AddListener(() => Salida.WriteLine("Evento: ModalAdmin (Anulacion)"));
        ot.ModalAdmin.AddListener(() => Salida.WriteLine("Evento: ModalAdmin (OTHandler)"));

        // Lo que ninguna pantalla de este programa atiende se imprime.
        foreach (var par in eventos)
        {
            string nombre = par.Key;
            // Keep this pass last. TieneListeners only sees listeners registered above, so a plain
            // or int channel prints only when no screen listens to it. A string channel gets a
            // printer only under the key "Modal", and other channel types get none.
            switch (par.Value)
            {
                case GameEventStringSO s when nombre == "Modal": s.RegistrarListener(m => Salida.WriteLine("Modal: " + m)); break;
                case GameEventSO e when !e.TieneListeners: e.RegistrarListener(() => Salida.WriteLine("Evento: " + nombre)); break;
                case GameEventIntSO i when !i.TieneListeners: i.RegistrarListener(v => Salida.WriteLine($"Evento: {nombre} {v}")); break;
            }
        }
    }

    // Lo que la escena fija en cada campo serializado antes de Awake.
    private void Llenar(MonoBehaviour c, string prefijo)
    {
        // Only public or SerializeField fields are taken. Each base level is inserted at the
        // front, so base-class fields come first.
        var campos = new List<FieldInfo>();
        for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            campos.InsertRange(0, t.GetFields(Campos | BindingFlags.DeclaredOnly).Where(f => f.IsPublic || f.IsDefined(typeof(SerializeField))));
        // OrderBy is stable and puts arrays last, so the array cases can read single fields that
        // are already set.
        foreach (var f in campos.OrderBy(f => f.FieldType.IsArray))
        {
            Type tipo = f.FieldType;
            object valor = null;
            if (typeof(ScriptableObject).IsAssignableFrom(tipo))
            {
                // La app de caja no tiene panel de operadores: sus eventos de operarios son propios.
                string clave = prefijo + (c is PosHandler && f.Name.Contains("ServicioOperario") ? "Pos." : "") + f.Name;
                // The first field with a key creates the asset, and later fields with that key
                // reuse it.
                if (!eventos.TryGetValue(clave, out var asset)) eventos[clave] = asset = (ScriptableObject)Activator.CreateInstance(tipo);
                valor = asset;
            }
            else if (tipo == typeof(FilaItem) || tipo == typeof(FilaVoucher) || tipo == typeof(FilaDocumento))
            {
                // A row prefab is a new object, not a child of c. Its own fields are filled with
                // its type name as the key prefix.
                var fila = new GameObject(f.Name).AddComponent(tipo);
                Llenar((MonoBehaviour)fila, tipo.Name + ".");
                valor = fila;
            }
            else if (tipo == typeof(Campo)) valor = Hijo(c, f.Name, tipo, prefijo);
            else if (typeof(MonoBehaviour).IsAssignableFrom(tipo))
                valor = objetos.Values.SelectMany(o => o.Componentes).FirstOrDefault(tipo.IsInstanceOfType);
            else if (tipo == typeof(GameObject)) valor = Hijo(c, f.Name, null, prefijo);
            else if (tipo == typeof(Transform))
            {
                // A list container: a new child with an "Encabezado" child at index 0, which
                // Mostrar skips.
                var lista = ((GameObject)Hijo(c, f.Name, null, prefijo)).transform;
                new GameObject("Encabezado").transform.SetParent(lista);
                valor = lista;
            }
            else if (typeof(Component).IsAssignableFrom(tipo)) valor = Hijo(c, f.Name, tipo, prefijo);
            else if (tipo == typeof(GameObject[])) valor = campos.Where(g => g.FieldType == typeof(GameObject) && g.Name.StartsWith("Boton")).Select(g => g.GetValue(c)).Cast<GameObject>().ToArray();
            else if (tipo == typeof(Campo[])) valor = campos.Where(g => g.FieldType == typeof(Campo)).Select(g => g.GetValue(c)).Cast<Campo>().ToArray();
            else if (tipo == typeof(UnityEvent)) valor = new UnityEvent();
            else if (tipo == typeof(Color) && Colores.TryGetValue(f.Name, out var color)) valor = color;
            // Strings, numbers, lists and other unhandled types keep their initializers.
            if (valor != null) f.SetValue(c, valor);
        }
    }

    /// <summary>
    /// With no type, the bare child is returned. Otherwise the component is returned, with dropdown
    /// options added or, for a Campo, its own fields filled under the caller's prefix.
    /// </summary>
    private object Hijo(MonoBehaviour padre, string nombre, Type tipo, string prefijo)
    {
        var go = new GameObject(nombre);
        go.transform.SetParent(padre.transform);
        if (tipo == null) return go;
        var componente = go.AddComponent(tipo);
        if (componente is TMP_Dropdown d && Opciones.TryGetValue(nombre, out var opciones)) d.AddOptions(opciones.ToList());
        if (componente is Campo campo) Llenar(campo, prefijo);
        return componente;
    }

    // ------------------------------------------------------------------
    // Comandos: «Objeto.Metodo args», «Objeto.ruta = valor», «Objeto.ruta», «tecla NOMBRE».
    // ------------------------------------------------------------------
    public void Ejecutar(string linea)
    {
        linea = linea.Trim();
        // Blank lines and # comments return before the engine runs.
        if (linea == "" || linea.StartsWith("#")) return;
        try
        {
            if (linea.StartsWith("tecla "))
                Motor.PresionarTecla((KeyCode)Enum.Parse(typeof(KeyCode), linea.Substring(6).Trim()));
            else
                Interpretar(linea);
        }
        catch (Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null) ex = ex.InnerException;
            // Reflection wraps exceptions thrown by invoked methods, so the inner one is unwrapped
            // first. The error is printed, not rethrown, so later commands still run.
            Debug.LogException(ex);
            Salida.WriteLine("Error: " + ex.Message);
        }
        // Runs even after a failure, so whatever the command started finishes before the next line
        // is read.
        Motor.CorrerHastaTerminar();
    }

    /// <summary>
    /// Example: "Objeto.campo = 3" sets the field, "Objeto.campo" prints it, and "Objeto.Metodo 5
    /// hola" calls the method. A numeric middle segment, as in "Objeto.lista.2.campo", steps into
    /// child 2.
    /// </summary>
    private void Interpretar(string linea)
    {
        int espacio = linea.IndexOf(' ');
        string ruta = espacio < 0 ? linea : linea.Substring(0, espacio);
        string resto = espacio < 0 ? "" : linea.Substring(espacio + 1).Trim();
        string[] partes = ruta.Split('.');
        if (!objetos.TryGetValue(partes[0], out var raiz)) throw new ArgumentException("No hay objeto " + partes[0]);
        // Picks the component whose type name is the object name, which is its row's first type.
        object actual = raiz.Componentes.First(c => c.GetType().Name == partes[0]);
        var camino = new List<object> { actual };
        // Middle objects are kept in camino for the button check. A null value stops the walk with
        // an error.
        for (int i = 1; i < partes.Length - 1; i++) camino.Add(actual = Leer(actual, partes[i]) ?? throw new ArgumentException("No hay " + partes[i]));
        string ultimo = partes.Length > 1 ? partes[partes.Length - 1] : null;

        if (resto.StartsWith("="))
        {
            var (dueño, miembro) = Miembro(actual, ultimo) ?? throw new ArgumentException("No hay " + ultimo);
            Fijar(dueño, miembro, resto.Substring(1).Trim());
            return;
        }
        // With no arguments, a member wins over a method of the same name.
        var leido = ultimo != null && resto == "" ? Miembro(actual, ultimo) : null;
        if (leido != null)
        {
            Salida.WriteLine(Mostrar(Valor(leido.Value.Item1, leido.Value.Item2)));
            return;
        }
        foreach (var objetivo in Objetivos(actual))
        {
            var metodo = objetivo.GetType().GetMethods(Campos).FirstOrDefault(x => x.Name == ultimo);
            if (metodo == null) continue;
            // Every Button on the path must be active and interactable, as a real click requires.
            if (!camino.OfType<Button>().All(Clicable))
                throw new InvalidOperationException(ruta + " no se puede usar ahora");
            var parametros = metodo.GetParameters();
            // The split is capped at the parameter count, so the last parameter takes the rest of
            // the line. For two parameters, "5 hola mundo" gives "5" and "hola mundo".
            string[] args = resto == "" ? new string[0] : resto.Split(new[] { ' ' }, Math.Max(1, parametros.Length));
            object resultado = metodo.Invoke(objetivo, parametros.Select((p, i) => Convertir(args[i], p.ParameterType)).ToArray());
            if (metodo.ReturnType != typeof(void)) Salida.WriteLine(Mostrar(resultado));
            return;
        }
        throw new ArgumentException("No hay " + ruta);
    }

    // Un botón inactivo o no interactuable no responde a un clic.
    private static bool Clicable(Component c) => c.gameObject.activeInHierarchy && !(c is Selectable s && !s.interactable);

    /// <summary>
    /// A numeric segment returns that child's GameObject, taken from a GameObject or from a
    /// component's transform. Other segments read a field or property, giving null when there is
    /// none.
    /// </summary>
    private object Leer(object o, string nombre)
    {
        if (int.TryParse(nombre, out int indice)) return ((o as GameObject)?.transform ?? ((Component)o).transform).GetChild(indice).gameObject;
        var miembro = Miembro(o, nombre);
        return miembro == null ? null : Valor(miembro.Value.Item1, miembro.Value.Item2);
    }

    // Un miembro del objeto o, si es un GameObject, de sus componentes.
    private static IEnumerable<object> Objetivos(object o)
    {
        yield return o;
        if (o is GameObject go) foreach (var c in go.Componentes) yield return c;
    }

    /// <summary>
    /// For each target, walks its type and bases one level at a time, checking the field before the
    /// property. The first hit returns together with the object that owns it.
    /// </summary>
    private static (object, MemberInfo)? Miembro(object o, string nombre)
    {
        foreach (var objetivo in Objetivos(o))
            for (var t = objetivo.GetType(); t != null; t = t.BaseType)
            {
                var m = (MemberInfo)t.GetField(nombre, Campos | BindingFlags.DeclaredOnly) ?? t.GetProperty(nombre, Campos | BindingFlags.DeclaredOnly);
                if (m != null) return (objetivo, m);
            }
        return null;
    }

    private static object Valor(object o, MemberInfo m) => m is FieldInfo f ? f.GetValue(o) : ((PropertyInfo)m).GetValue(o);

    private static void Fijar(object o, MemberInfo m, string texto)
    {
        Type tipo = m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
        object valor = Convertir(texto, tipo);
        if (m is FieldInfo campo) campo.SetValue(o, valor); else ((PropertyInfo)m).SetValue(o, valor);
    }

    /// <summary>
    /// Strings come back as written, so "null" means null only for other types. Numbers use
    /// invariant culture, so decimals take a dot. Enums parse by name. Other types, such as models,
    /// are read as JSON.
    /// </summary>
    private static object Convertir(string texto, Type tipo)
    {
        if (tipo == typeof(string)) return texto;
        if (texto == "null") return null;
        Type basico = Nullable.GetUnderlyingType(tipo) ?? tipo;
        if (basico.IsPrimitive || basico == typeof(decimal)) return Convert.ChangeType(texto, basico, CultureInfo.InvariantCulture);
        if (basico.IsEnum) return Enum.Parse(basico, texto);
        return JsonConvert.DeserializeObject(texto, tipo);
    }

    /// <summary>
    /// Input fields and dropdowns are Selectables, and every case here is a Component, so the text
    /// cases must come before those two.
    /// </summary>
    private static string Mostrar(object valor)
    {
        switch (valor)
        {
            case null: return "null";
            case string s: return s;
            case TMP_Text t: return t.text;
            case TMP_InputField i: return i.text;
            case TMP_Dropdown d: return d.options.Count > d.value ? d.options[d.value].text : "";
            case GameObject go: return go.activeInHierarchy ? "activo" : "inactivo";
            case Transform lista:
                // Index 0 is the header, so rows start at 1. A list holding only the header prints
                // an empty line.
                return string.Join(Environment.NewLine, Enumerable.Range(1, lista.childCount - 1).Select(i => Fila(lista.GetChild(i).gameObject)));
            case Selectable s: return s.interactable ? "interactuable" : "bloqueado";
            case Component c: return c.GetType().Name;
            case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
            case bool b: return b.ToString();
            default: return JsonConvert.SerializeObject(valor);
        }
    }

    // Una fila de una lista: los textos de su componente, en su orden.
    private static string Fila(GameObject fila)
    {
        // Joins the texts of the row's first MonoBehaviour, base class first. A row with texts "A"
        // and "B" prints "A | B".
        var c = fila.Componentes.OfType<MonoBehaviour>().First();
        var textos = new List<string>();
        for (var t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            textos.InsertRange(0, t.GetFields(Campos | BindingFlags.DeclaredOnly).Where(f => f.FieldType == typeof(TMP_Text)).Select(f => ((TMP_Text)f.GetValue(c)).text));
        return string.Join(" | ", textos);
    }
}
