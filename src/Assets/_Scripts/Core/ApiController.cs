/*
 * Sends requests to the configured server through one shared HttpClient. On success, it writes the
 * deserialized JSON into fields of DataManager.Instance and then raises the matching event, so
 * listeners read DataManager after the event fires. Every public call goes through Solicitar,
 * which builds the URL, serializes any body as JSON, and raises OffCargaScreen once a response
 * body has been read or the connection fails. A failed request is logged as a warning and its
 * message is sent through Modal. Instance is set only in Awake, so it is null until an instance
 * has run Awake.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

// Cliente del servidor de la empresa: cada llamada deja la respuesta en DataManager y avisa con su evento.
public class ApiController : MonoBehaviour
{
    /// <summary>
    /// Holds the ApiController that most recently ran Awake.
    /// </summary>
    public static ApiController Instance { get; private set; }
    /// <summary>
    /// All requests from all instances share this one static client.
    /// </summary>
    private static readonly HttpClient cliente = new HttpClient();
    /// <summary>
    /// Replace makes Json.NET build new objects and lists instead of filling existing ones. Without
    /// it, PopulateObject would append to lists DataManager already holds. Initialized fields such
    /// as Documento.ListaItem are also replaced by the JSON value.
    /// </summary>
    private static readonly JsonSerializerSettings ajustesJson = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

    [SerializeField] private string urlServidor;

    [Header("Eventos")]
    public GameEventStringSO Modal;
    public GameEventSO OffCargaScreen;
    public GameEventSO OnSesionIniciada;
    public GameEventSO OnCotizacionesRecibidas;
    public GameEventSO OnDocumentosRecibidos;
    public GameEventSO OnDocumentoGuardado;
    public GameEventSO OnPagoAnulado;
    public GameEventSO OnServiciosRecibidos;
    public GameEventSO OnOTRecibida;
    public GameEventSO OnListaRecibida;
    public GameEventSO OnOperadoresRecibidos;
    public GameEventSO OnDocumentoAsignado;
    public GameEventSO OnPersonaRecibida;
    public GameEventSO OnEmpresaRecibida;

    private void Awake()
    {
        Instance = this;
    }

    // Datos de la sesión (usuario, sucursal, caja) y los catálogos que leen las pantallas.
    public void IniciarSesion(int idUsuario, int idSucursal, int idCaja)
    {
        Solicitar(HttpMethod.Get, $"sesion?usuario={idUsuario}&sucursal={idSucursal}&caja={idCaja}", null, json =>
        {
            // Only the properties present in the JSON are written onto the existing DataManager;
            // other fields keep their values.
            JsonConvert.PopulateObject(json, DataManager.Instance, ajustesJson);
            OnSesionIniciada.Raise();
        });
    }

    public void ObtenerDocumentosPorTipoYSucursal(int idSucursal, int tipo)
    {
        // Writes the same DataManager.documentos field as ObtenerDocumentosPorTipos, but signals
        // with OnCotizacionesRecibidas instead of OnDocumentosRecibidos.
        ObtenerDocumentosPorTipos(idSucursal, new List<int> { tipo }, OnCotizacionesRecibidas);
    }

    public void ObtenerDocumentosPorTipos(int idSucursal, List<int> tipos)
    {
        ObtenerDocumentosPorTipos(idSucursal, tipos, OnDocumentosRecibidos);
    }

    private void ObtenerDocumentosPorTipos(int idSucursal, List<int> tipos, GameEventSO evento)
    {
        // The types are joined with commas, so [1, 3] gives "tipos=1,3" and an empty list gives
        // "tipos=".
        Solicitar(HttpMethod.Get, $"documentos?sucursal={idSucursal}&tipos={string.Join(",", tipos)}", null, json =>
        {
            DataManager.Instance.documentos = Leer<List<Documento>>(json);
            evento.Raise();
        });
    }

    public void CrearOModificarDocumento(AltaOModificacionDocumentoViewModel documento)
    {
        Solicitar(HttpMethod.Post, "documentos", documento, json =>
        {
            DataManager.Instance.documentoConsultado = Leer<Documento>(json);
            // Both fields now refer to the same Documento object, so a change made through one
            // shows through the other.
            DataManager.Instance.documentoParaImpresion = DataManager.Instance.documentoConsultado;
            OnDocumentoGuardado.Raise();
        });
    }

    public void AnularPago(int numeroDocumento, string motivo)
    {
        // The anonymous object serializes as {"motivo": ...}. The document number travels in the
        // path.
        Solicitar(HttpMethod.Post, $"documentos/{numeroDocumento}/anular", new { motivo }, json =>
        {
            DataManager.Instance.documentoConsultado = Leer<Documento>(json);
            OnPagoAnulado.Raise();
        });
    }

    public void ObtenerServicios(int idSucursal)
    {
        Solicitar(HttpMethod.Get, $"servicios?sucursal={idSucursal}", null, json =>
        {
            DataManager.Instance.servicios = Leer<List<Servicio>>(json);
            OnServiciosRecibidos.Raise();
        });
    }

    public void ObtenerOTPorId(int id)
    {
        // Fetching and saving an order both go through RecibirOT, so either one overwrites
        // ordenConsultada and raises OnOTRecibida.
        Solicitar(HttpMethod.Get, $"ordenes/{id}", null, RecibirOT);
    }

    public void CrearOModificarOrdenDeTrabajo(AltaOrdenDeTrabajoViewModel orden)
    {
        Solicitar(HttpMethod.Post, "ordenes", orden, RecibirOT);
    }

    private void RecibirOT(string json)
    {
        DataManager.Instance.ordenConsultada = Leer<OrdenDeTrabajo>(json);
        OnOTRecibida.Raise();
    }

    public void ObtenerListaPorId(int id)
    {
        Solicitar(HttpMethod.Get, $"listas/{id}", null, json =>
        {
            DataManager.Instance.listaConsultada = Leer<ListaItem>(json);
            OnListaRecibida.Raise();
        });
    }

    public void ObtenerOperadoresPorOT(int idOrden)
    {
        Solicitar(HttpMethod.Get, $"ordenes/{idOrden}/operadores", null, json =>
        {
            DataManager.Instance.operadoresConsultados = Leer<List<OperadorServicio>>(json);
            OnOperadoresRecibidos.Raise();
        });
    }

    public void AsignarDocumentoAOrden(int idOrden, int idDocumento)
    {
        // Sends no body. The updated order overwrites ordenConsultada, but listeners are told
        // through OnDocumentoAsignado rather than OnOTRecibida.
        Solicitar(HttpMethod.Post, $"ordenes/{idOrden}/documento/{idDocumento}", null, json =>
        {
            DataManager.Instance.ordenConsultada = Leer<OrdenDeTrabajo>(json);
            OnDocumentoAsignado.Raise();
        });
    }

    public void ObtenerPersonaPorRut(string rut)
    {
        // Escaping keeps the RUT a single path segment, for example a space becomes %20 and a
        // slash becomes %2F.
        Solicitar(HttpMethod.Get, $"personas/{Uri.EscapeDataString(rut)}", null, json =>
        {
            DataManager.Instance.personaConsultada = Leer<Persona>(json);
            OnPersonaRecibida.Raise();
        });
    }

    public void ObtenerEmpresaPorRut(string rut)
    {
        Solicitar(HttpMethod.Get, $"empresas/{Uri.EscapeDataString(rut)}", null, json =>
        {
            DataManager.Instance.empresaConsultada = Leer<Empresa>(json);
            OnEmpresaRecibida.Raise();
        });
    }

    private static T Leer<T>(string json) => JsonConvert.DeserializeObject<T>(json, ajustesJson);

    // Envía la solicitud; la respuesta se atiende en el hilo principal. Una solicitud rechazada muestra su motivo.
    private async void Solicitar(HttpMethod metodo, string ruta, object cuerpo, Action<string> alRecibir)
    {
        // Assigned on both paths that do not return: a non-success status and a caught connection
        // exception.
        string error;
        try
        {
            // Callers get control back at the first await and cannot await this async void method,
            // so they learn of completion only through the events.
            var solicitud = new HttpRequestMessage(metodo, urlServidor.TrimEnd('/') + "/" + ruta);
            if (cuerpo != null)
            {
                solicitud.Content = new StringContent(JsonConvert.SerializeObject(cuerpo), Encoding.UTF8, "application/json");
            }
            // SendAsync does not throw for 4xx or 5xx statuses; those responses continue here with
            // IsSuccessStatusCode false.
            HttpResponseMessage respuesta = await cliente.SendAsync(solicitud);
            string texto = await respuesta.Content.ReadAsStringAsync();
            // Raised before alRecibir runs, so the loading screen closes before the listeners of
            // the success event run.
            OffCargaScreen.Raise();
            if (respuesta.IsSuccessStatusCode)
            {
                alRecibir(texto);
                return;
            }
            // A body starting with "{" is read for its "mensaje" property, which is null if
            // absent. For example, {"mensaje":"Caja no encontrada."} shows "Caja no encontrada.".
            // Any other body is shown as raw text.
            error = texto.TrimStart().StartsWith("{") ? (string)JObject.Parse(texto)["mensaje"] : texto;
        }
        catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException)
        {
            OffCargaScreen.Raise();
            // Besides connection failures, this catches cancellations such as an HttpClient
            // timeout, which arrives as a TaskCanceledException, a kind of
            // OperationCanceledException.
            error = "No fue posible conectar con el servidor: " + ex.Message;
        }
        Debug.LogWarning(error);
        Modal.Raise(error);
    }
}
