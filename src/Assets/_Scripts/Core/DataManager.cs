/*
 * Keeps session data, catalogs, documents, work orders and cash reports in public fields that
 * other code reads and replaces directly. Awake publishes the component through the static
 * Instance. The lookup methods scan their list in order and return the first entry whose id
 * matches, or null or an empty name when nothing does. Every field starts with an empty instance
 * rather than null.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// Datos de la sesión y de las pantallas, compartidos por todas ellas.
public class DataManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it stays null until this component wakes, and a later Awake replaces it.
    /// </summary>
    public static DataManager Instance { get; private set; }

    [Header("Sesión")]
    public Credencial Credenciales = new Credencial();
    /// <summary>
    /// Escena treats a null Nombre here after login as a failed session.
    /// </summary>
    public Sucursal sucursalActual = new Sucursal();
    public Caja CajaActual = new Caja();
    public Empresa CasaMatriz = new Empresa();

    [Header("Catálogos")]
    public List<ProductoResultado> productos = new List<ProductoResultado>();
    public List<ElementoCatalogo> ubicaciones = new List<ElementoCatalogo>();
    public List<Servicio> servicios = new List<Servicio>();
    public List<Colaborador> colaboradores = new List<Colaborador>();
    public List<ElementoCatalogo> categorias = new List<ElementoCatalogo>();
    public List<ElementoCatalogo> tiposServicio = new List<ElementoCatalogo>();
    public List<DescuentoActivoProductoViewModel> descuentosProductosParticular = new List<DescuentoActivoProductoViewModel>();
    public List<DescuentoActivoServicioViewModel> descuentosServiciosParticular = new List<DescuentoActivoServicioViewModel>();

    [Header("Documentos")]
    public List<Documento> documentos = new List<Documento>();
    /// <summary>
    /// Escena's OnDocumentoGuardado listener reads its IdTipoDocumento when the event fires.
    /// </summary>
    public Documento documentoConsultado = new Documento();
    public Documento documentoParaImpresion = new Documento();
    public ListaItem CarroActual = new ListaItem();
    public ProductoResultado productoParaDescuento = new ProductoResultado();
    public Servicio servicioParaDescuento = new Servicio();

    [Header("Ordenes de trabajo")]
    public AltaOrdenDeTrabajoViewModel OTActual = new AltaOrdenDeTrabajoViewModel();
    public OrdenDeTrabajo ordenConsultada = new OrdenDeTrabajo();
    public List<OrdenDeTrabajo> ordenesConsultadas = new List<OrdenDeTrabajo>();
    public ListaItem listaConsultada = new ListaItem();
    public List<OperadorServicio> operadoresConsultados = new List<OperadorServicio>();
    public Persona personaConsultada = new Persona();
    public Empresa empresaConsultada = new Empresa();

    [Header("Caja y reportes")]
    public List<PagosPorCajaYDiaViewModel> importesDelDia = new List<PagosPorCajaYDiaViewModel>();
    public List<RetiroResultViewModel> retirosDelDia = new List<RetiroResultViewModel>();
    public RetiroResultViewModel retiroIngresado = new RetiroResultViewModel();
    public ReporteMensualViewModel reporteMensualImpresion = new ReporteMensualViewModel();
    public List<ItemVendidoViewModel> itemsVendidos = new List<ItemVendidoViewModel>();

    private void Awake()
    {
        Instance = this;
    }

    public string NombreSucursalActual() => sucursalActual.Nombre;
    public string NombrePlazaActual() => sucursalActual.Plaza;

    public Documento ObtenerDocumentoPorId(int id) => documentos.FirstOrDefault(d => d.Id == id);
    public OrdenDeTrabajo ObtenerOrdenPorId(int id) => ordenesConsultadas.FirstOrDefault(o => o.Id == id);
    public Producto ObtenerProductoPorId(int id) => productos.FirstOrDefault(p => p.Id == id);
    public Servicio ObtenerServicioPorId(int id) => servicios.FirstOrDefault(s => s.Id == id);
    public Colaborador ObtenerColaboradorPorId(int id) => colaboradores.FirstOrDefault(c => c.id == id);
    /// <summary>
    /// Like the location lookup, this returns null for an unknown id, while the category and
    /// service type lookups return an empty string.
    /// </summary>
    public string ObtenerNombreColaboradorPorId(int id) => ObtenerColaboradorPorId(id)?.Persona.nombre_completo;
    public string ObtenerNombreUbicacionPorId(int id) => ubicaciones.FirstOrDefault(u => u.id == id)?.nombre;
    public string ObtenerNombreCategoriaPorId(int id) => categorias.FirstOrDefault(c => c.id == id)?.nombre ?? "";
    public string ObtenerNombreTipoServicioPorId(int id) => tiposServicio.FirstOrDefault(t => t.id == id)?.nombre ?? "";

    /// <summary>
    /// Matches both id and stock location, so a product listed under two locations yields the entry
    /// for the one asked.
    /// </summary>
    public ProductoResultado ObtenerProductoResultadoPorId(int id, int idUbicacionStock) =>
        productos.FirstOrDefault(p => p.Id == id && p.IdUbicacionStock == idUbicacionStock);

    /// <summary>
    /// Returns null when no product matches the id and location pair.
    /// </summary>
    public int? ObtenerTotalStockPorId(int id, int? idUbicacionStock)
    {
        var producto = productos.FirstOrDefault(p => p.Id == id && p.IdUbicacionStock == idUbicacionStock);
        return producto?.Stock;
    }

    /// <summary>
    /// Assigns new lists rather than clearing them, so anything still holding the previous
    /// ListaItem objects keeps their items.
    /// </summary>
    public void LimpiarItems()
    {
        listaConsultada = new ListaItem();
        CarroActual = new ListaItem();
    }
}
