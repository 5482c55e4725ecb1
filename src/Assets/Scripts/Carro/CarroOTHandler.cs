/*
 * Manages the item cart of an OT screen. The cart holds products, services and extra lines in
 * ListaActual and shows them as paged rows in two containers: one for every non-service item and
 * one for services. Each change (an add, a discount, a quantity change or a removal) mutates
 * ListaActual, flags unsaved changes on OTHandler and calls ActualizarLista. That call destroys
 * the old rows, redraws the current pages and recomputes line values and cart totals.
 * SolicitarLista asks ApiController for a saved list, and PopulateLista reads a loaded list from
 * DataManager. Editing can be locked, and the validation methods copy the branch, comment and
 * items into CarroActual before returning it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class CarroOTHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text NetoText;
    [SerializeField] private TMP_Text TotalText;
    [SerializeField] private TMP_Text TotalDescuentosText;
    [SerializeField] private TMP_Text IVAText;
    /// <summary>
    /// Cart totals. CalcularTotalesCarro overwrites them on every redraw and LimpiarTotales sets
    /// them to zero.
    /// </summary>
    public decimal IVA;
    public decimal TOTAL;
    public decimal NETO;
    public decimal TOTALDESCUENTOS;
    /// <summary>
    /// Page sizes for the non-service pane and the services pane. Every Paginacion built here
    /// receives one of them.
    /// </summary>
    [SerializeField] private int elementosPorPagina = 50;
    [SerializeField] private int elementosPorPaginaServicios = 50;
    /// <summary>
    /// The working cart. IdTipoItem 1 comes from AgregarItemProducto, 2 from AgregarItemServicio
    /// and 3 from AgregarItemExtraNoRegistrado. The upper pane shows every type other than 2.
    /// </summary>
    public List<Item> ListaActual = new List<Item>();
    /// <summary>
    /// Header object handed to callers. PopulateLista replaces it with the loaded list, and the
    /// validation methods fill its branch, comment and items from this screen.
    /// </summary>
    private ListaItem CarroActual = new ListaItem();
    public GameEventSO OnCargaScreen;
    /// <summary>
    /// Stored by the apply methods so that the matching remove method can find the same product or
    /// service later.
    /// </summary>
    public ProductoResultado productoConDescuento = new ProductoResultado();
    public Servicio servicioConDescuento = new Servicio();
    public Color oddColor;
    public Color evenColor;
    [Header("Paginacion General")]
    [Space]
    public Transform ItemsTransform;
    [SerializeField] private TMP_Text paginaActualText;
    [SerializeField] private TMP_Text TotalPaginasText;
    [SerializeField] private TMP_Text totalElementosTextProductos;
    [SerializeField] private Button botonPaginaSiguiente;
    [SerializeField] private Button botonPaginaAnterior;
    /// <summary>
    /// Rebuilt on every page redraw with the current page number carried over. LimpiarCarro in
    /// Start creates the first one.
    /// </summary>
    private Paginacion paginacion;

    [Header("Paginacion Servicios")]
    [Space]
    public Transform ItemsTransformServicios;
    [SerializeField] private TMP_Text paginaActualTextServicios;
    [SerializeField] private TMP_Text TotalPaginasTextServicios;
    [SerializeField] private TMP_Text totalElementosTextServicios;
    [SerializeField] private Button botonPaginaSiguienteServicios;
    [SerializeField] private Button botonPaginaAnteriorServicios;
    private Paginacion paginacionServicios;
    [SerializeField] private TMP_Text totalElementosTextServiciosYProductos;
    public FilaItem filaItem;
    public FilaItem filaItemExtra;
    public GameEventStringSO Modal;
    /// <summary>
    /// Collects validation messages separated by commas. The public getters replace the trailing
    /// comma with a period before showing the text.
    /// </summary>
    private string warning = "";
    public TMP_InputField ComentarioLista;
    /// <summary>
    /// CheckearEdicion reads this flag at the start of every add and quantity change. The discount
    /// methods and row removal do not consult it.
    /// </summary>
    private bool PermitirEdicion = true;

    public GameEventSO ModalGuardarCarro;
    public GameEventSO ModalAltaVoucherCarro;

    public GameEventIntSO RemoverServicioOperario;
    public GameEventIntSO AgregarServicioOperario;
    public GameEventIntSO QuitarTodosOperarioServicio;

    [Header("Botones")]
    [Space]
    [SerializeField]
    private GameObject[] Botones;
    public OTHandler OTHandler;



    /// <summary>
    /// Listeners are added here and removed in OnDisable, so disabling and re-enabling the object
    /// does not register them twice.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePaginaGeneral);
        botonPaginaAnterior.onClick.AddListener(PaginaAnteriorGeneral);
        botonPaginaSiguienteServicios.onClick.AddListener(SiguientePaginaServicios);
        botonPaginaAnteriorServicios.onClick.AddListener(PaginaAnteriorServicios);
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePaginaGeneral);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnteriorGeneral);
        botonPaginaSiguienteServicios.onClick.RemoveListener(SiguientePaginaServicios);
        botonPaginaAnteriorServicios.onClick.RemoveListener(PaginaAnteriorServicios);
    }
    /// <summary>
    /// Each page button moves its own Paginacion and then calls ActualizarPagina, which redraws
    /// both panes.
    /// </summary>
    public void SiguientePaginaGeneral()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnteriorGeneral()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    public void SiguientePaginaServicios()
    {
        paginacionServicios.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnteriorServicios()
    {
        paginacionServicios.PaginaAnterior();
        ActualizarPagina();
    }

    /// <summary>
    /// Resets both pagers to page 1. The product figure counts only type 1 lines and sums Cantidad,
    /// so lines with quantities 2 and 3 give 5. ActualizarPagina, which follows in ListarItems,
    /// rebuilds the pagers from line counts and keeps page 1.
    /// </summary>
    public void InicializarPaginacion()
    {
        int cantidadProductos = ListaActual.Where(item => item.IdTipoItem == 1).Sum(item => item.Cantidad);
        int cantidadServicios = ListaActual.Where(item => item.IdTipoItem == 2).Sum(item => item.Cantidad);
        int cantidadServiciosYProduct = cantidadProductos + cantidadServicios;

        paginacion = new Paginacion(cantidadProductos, elementosPorPagina, 1); ;
        totalElementosTextProductos.text = cantidadProductos.ToString();

        paginacionServicios = new Paginacion(cantidadServicios, elementosPorPaginaServicios, 1); ;
        totalElementosTextServicios.text = cantidadServicios.ToString();
        // Combined units of types 1 and 2. Type 3 lines are not counted in any of these labels.
        totalElementosTextServiciosYProductos.text = cantidadServiciosYProduct.ToString();
    }
    public void Start()
    {
        // Resets everything at startup. This also creates both Paginacion objects through the
        // LimpiarDatosPaginacion methods.
        LimpiarCarro();
    }
    /// <summary>
    /// Same as LimpiarCarro except that CarroActual is kept, so a loaded list header survives.
    /// ListarItems calls this when the cart becomes empty, which also re-enables editing and clears
    /// the comment.
    /// </summary>
    public void VaciarCarro()
    {
        PermitirEdicion = true;
        ListaActual = new List<Item>();
        ComentarioLista.text = "";
        DesactivarBotones();
        ClearList();
        LimpiarTotales();
        LimpiarListaItemsGeneral();
        LimpiarListaItemsServicios();
        LimpiarDatosPaginacion();
        LimpiarDatosPaginacionServicios();
    }

    /// <summary>
    /// Full reset, including a fresh CarroActual and re-enabled editing.
    /// </summary>
    public void LimpiarCarro()
    {
        PermitirEdicion = true;
        ListaActual = new List<Item>();
        CarroActual = new ListaItem();
        ComentarioLista.text = "";
        DesactivarBotones();
        ClearList();
        LimpiarTotales();
        LimpiarListaItemsGeneral();
        LimpiarListaItemsServicios();
        LimpiarDatosPaginacion();
        LimpiarDatosPaginacionServicios();
    }
    public void LimpiarTotales()
    {
        IVA = 0;
        TOTAL = 0;
        NETO = 0;
        TOTALDESCUENTOS = 0;
        NetoText.text = "";
        TotalText.text = "";
        IVAText.text = "";
        TotalDescuentosText.text = "";
    }

    /// <summary>
    /// Locks the comment field and makes CheckearEdicion refuse adds and quantity changes.
    /// ActualizarPagina locks the row widgets separately, based on the OT state.
    /// </summary>
    public void BloquearEdicion()
    {
        ComentarioLista.interactable = false;
        PermitirEdicion = false;
    }

    public void HabilitarEdicion()
    {
        ComentarioLista.interactable = true;
        PermitirEdicion = true;
    }

    /// <summary>
    /// Guard for the editing methods. When editing is blocked it shows a modal, and it returns the
    /// flag so callers can simply return on false.
    /// </summary>
    public bool CheckearEdicion()
    {
        if (!PermitirEdicion)
        {
            Modal.Raise("No es posible modificar la los items de una OT Cerrada.");
        }
        return PermitirEdicion;
    }

    /// <summary>
    /// Recomputes every line with CalcularValorItem and sums the results. NETO is the total divided
    /// by 1.19 and rounded to 2 decimals, and IVA is the remainder. For example, a total of 119000
    /// gives NETO 100000.00 and IVA 19000.00. Labels use es-ES grouping with no decimals, so 100000
    /// shows as 100.000.
    /// </summary>
    public void CalcularTotalesCarro()
    {
        decimal total = 0;
        decimal totalD = 0;
        foreach (Item item in ListaActual)
        {
            CalcularValorItem(item);
            total += item.ValorTotal;
            // Value would throw on a null DescuentoTotal, but CalcularValorItem has just set it.
            totalD += item.DescuentoTotal.Value;
        }

        TOTAL = total;
        TOTALDESCUENTOS = totalD;
        NETO = Math.Round(total / 1.19m, 2);
        // Deriving IVA by subtraction keeps NETO plus IVA exactly equal to TOTAL despite the
        // rounding.
        IVA = TOTAL - NETO;

        TotalDescuentosText.text = TOTALDESCUENTOS.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        NetoText.text = NETO.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalText.text = TOTAL.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        IVAText.text = IVA.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    public void ClearList()
    {
        ListaActual.Clear();
    }

    /// <summary>
    /// Adds one unit of a product from a stock location. If the product is already in the cart at
    /// that location, its quantity rises only when stock is positive. A null stock compares false
    /// with 0 and is therefore treated as available. A new line is refused when its price is 0 or
    /// less or its location is named TRANSITO, and its description is cut to 30 characters.
    /// </summary>
    public void AgregarItemProducto(int Id, int IdUbicacionStock)
    {
        if (!CheckearEdicion()) return;
        // Lines are keyed by product code plus stock location, so the same product from two
        // locations becomes two lines.
        Item? existingItem = ListaActual.FirstOrDefault(item => item.Codigo == Id && item.IdTipoItem == 1 && item.IdUbicacionStock == IdUbicacionStock);

        if (existingItem != null)
        {
            int? stockTotal = DataManager.Instance.ObtenerTotalStockPorId(Id, IdUbicacionStock);
            if (stockTotal <= 0)
            {
                Modal.Raise("Stock Insuficiente");
            }
            else
            {
                existingItem.Cantidad++;
                CalcularValorItem(existingItem);
            }
        }
        else
        {
            Item item = new Item();
            ProductoResultado productoRes = DataManager.Instance.ObtenerProductoResultadoPorId(Id, IdUbicacionStock);
            if (productoRes.Precio <= 0)
            {
                Modal.Raise("No se puden agregar productos con Precio 0");
                return;
            }
            string nombreUbicacionStock = DataManager.Instance.ObtenerNombreUbicacionPorId(IdUbicacionStock);
            if (nombreUbicacionStock == "TRANSITO")
            {
                Modal.Raise("No se puden agregar productos en TRANSITO");
                return;
            }
            // Id stays null for unsaved lines. ValorTotal starts at 0 and CalcularValorItem fills
            // it during the redraw.
            item.Id = null;
            item.IdTipoItem = 1;
            item.Codigo = productoRes.Id;
            item.CodigoInterno = productoRes.CodigoInterno;
            item.Descripcion = TruncarTexto(productoRes.DescripcionProducto, 30);
            item.Cantidad = 1;
            item.PrecioUnitario = productoRes.Precio;
            item.DescuentoTotal = 0;
            item.DescuentoUnitario = 0;
            item.ValorTotal = 0;
            item.Estado = true;
            item.IdUbicacionStock = productoRes.IdUbicacionStock;
            ListaActual.Add(item);
        }
        // Also reached after the insufficient-stock message. Only the price and TRANSITO returns
        // above skip it.
        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }

    /// <summary>
    /// Adds one unit of a service. Services are keyed by code alone, have no stock or price checks,
    /// and carry no stock location.
    /// </summary>
    public void AgregarItemServicio(int id)
    {
        if (!CheckearEdicion()) return;
        Debug.Log("AgregarItemServicio");
        Item? existingItem = ListaActual.FirstOrDefault(item => item.Codigo == id && item.IdTipoItem == 2);

        if (existingItem != null)
        {

            existingItem.Cantidad++;
            CalcularValorItem(existingItem);
        }
        else
        {
            Item item = new Item();
            Servicio serv = DataManager.Instance.ObtenerServicioPorId(id);
            item.Id = null;
            item.IdTipoItem = 2;
            item.Codigo = serv.Id;
            item.CodigoInterno = serv.Id.ToString();
            item.Descripcion = TruncarTexto(serv.Descripcion, 30);
            item.Cantidad = 1;
            item.PrecioUnitario = serv.Precio;
            item.DescuentoTotal = 0;
            item.DescuentoUnitario = 0;
            item.ValorTotal = 0;
            item.Estado = true;
            item.IdUbicacionStock = null;
            ListaActual.Add(item);
        }
        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }


    /// <summary>
    /// Adds a free-form type 3 line that uses the amount as its unit price. Each call creates a new
    /// line even when the text repeats, because there is no code to match. The description is not
    /// truncated.
    /// </summary>
    public void AgregarItemExtraNoRegistrado(int monto, string descripcion)
    {
        if (!CheckearEdicion()) return;
        Debug.Log("AgregarItemServicio");

        Item item = new Item();
        item.Id = null;
        item.IdTipoItem = 3;
        item.Codigo = null;
        item.CodigoInterno = "";
        item.Descripcion = descripcion;
        item.Cantidad = 1;
        item.PrecioUnitario = monto;
        item.DescuentoTotal = 0;
        item.DescuentoUnitario = 0;
        item.ValorTotal = 0;
        item.Estado = true;
        item.IdUbicacionStock = null;
        ListaActual.Add(item);
        
        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }




    /// <summary>
    /// Returns an empty string for null or empty text, otherwise the first maxLength characters; a
    /// 40-character name keeps its first 30.
    /// </summary>
    private string TruncarTexto(string texto, int maxLength)
    {
        if (string.IsNullOrEmpty(texto))
        {
            return string.Empty;
        }
        return texto.Length > maxLength ? texto.Substring(0, maxLength) : texto;
    }

    /// <summary>
    /// Shows the loading screen and asks ApiController for the list. PopulateLista fills the cart
    /// itself.
    /// </summary>
    public void SolicitarLista(int idLista)
    {
        OnCargaScreen.Raise();
        ApiController.Instance.ObtenerListaPorId(idLista);
    }

    /// <summary>
    /// Takes the list held by DataManager. CarroActual becomes that same object, while ListaActual
    /// is a new list over the same Item objects. Adding or removing lines therefore leaves
    /// DataManager's list alone, but changing an item affects both.
    /// </summary>
    public void PopulateLista()
    {
        ListaActual = new List<Item>();
        CarroActual = DataManager.Instance.listaConsultada;
        ListaActual = new List<Item>(DataManager.Instance.listaConsultada.Items);
        ComentarioLista.text = CarroActual.Comentario;
        ActualizarLista();
        DesactivarBotones();
        // Tells OTHandler the load finished, after the rows have been drawn.
        OTHandler.CompletarTarea();
    }

    public void DesactivarBotones()
    {
        foreach (var Boton in Botones)
        {
            if (Boton != null)
            {
                Boton.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Applies a percentage from DataManager's product discounts to every cart line of the product
    /// selected in DataManager, across all stock locations. For example, 10% on a unit price of
    /// 5000 with quantity 2 gives 500 per unit, 1000 in total and a line value of 9000. A missing
    /// discount, a product absent from the cart or a negative line value throws an exception
    /// instead of showing a modal.
    /// </summary>
    public void AplicarDescuentoProducto(int idDescuento)
    {
        productoConDescuento = DataManager.Instance.productoParaDescuento;
        DescuentoActivoProductoViewModel descuento = DataManager.Instance.descuentosProductosParticular.FirstOrDefault(d => d.IdDescuento == idDescuento);

        if (descuento == null)
        {
            throw new Exception("El descuento no se encontró.");
        }

        var productosParaDescontar = ListaActual.Where(i => i.Codigo == productoConDescuento.Id && i.IdTipoItem == 1).ToList();
        if (productosParaDescontar.Count == 0)
        {
            throw new Exception("El producto no se encuentra en la lista actual.");
        }

        decimal porcentajeDescuento = descuento.PorcentajeDescuento;

        foreach (var item in productosParaDescontar)
        {
            item.DescuentoUnitario = item.PrecioUnitario * porcentajeDescuento / 100;
            item.DescuentoTotal = item.DescuentoUnitario * item.Cantidad;
            item.ValorTotal = item.PrecioUnitario * item.Cantidad - item.DescuentoTotal.GetValueOrDefault();
            if (item.ValorTotal < 0)
            {
                throw new Exception("El valor total no puede ser negativo.");
            }
        }
        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }

    /// <summary>
    /// Clears the discounts on every line of the product stored by the last
    /// AplicarDescuentoProducto. Throws if none of its lines remain in the cart.
    /// </summary>
    public void QuitarDescuentoProducto()
    {
        var productosParaDescontar = ListaActual.Where(i => i.Codigo == productoConDescuento.Id && i.IdTipoItem == 1).ToList();
        if (productosParaDescontar.Count == 0)
        {
            throw new Exception("El producto no se encuentra en la lista actual.");
        }

        foreach (var item in productosParaDescontar)
        {
            item.DescuentoUnitario = 0;
            item.DescuentoTotal = 0;
            item.ValorTotal = item.PrecioUnitario * item.Cantidad;
            if (item.ValorTotal < 0)
            {
                throw new Exception("El valor total no puede ser negativo.");
            }
        }
        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }

    /// <summary>
    /// Clears the discount on the first line of the stored service. AgregarItemServicio merges
    /// services by code, so each service has one line.
    /// </summary>
    public void QuitarDescuentoServicio()
    {
        var servicioParaDescontar = ListaActual.FirstOrDefault(i => i.Codigo == servicioConDescuento.Id && i.IdTipoItem == 2);
        if (servicioParaDescontar == null)
        {
            throw new Exception("El servicio no se encuentra en la lista actual.");
        }

        servicioParaDescontar.DescuentoUnitario = 0;
        servicioParaDescontar.DescuentoTotal = 0;
        servicioParaDescontar.ValorTotal = servicioParaDescontar.PrecioUnitario * servicioParaDescontar.Cantidad - servicioParaDescontar.DescuentoTotal.GetValueOrDefault();
        if (servicioParaDescontar.ValorTotal < 0)
        {
            throw new Exception("El valor total no puede ser negativo.");
        }
        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }


    /// <summary>
    /// Same calculation as the product version, except that only the first matching service line
    /// changes and the percentage comes from ProcentajeDescuento.
    /// </summary>
    public void AplicarDescuentoServicio(int idDescuento)
    {
        servicioConDescuento = DataManager.Instance.servicioParaDescuento;
        DescuentoActivoServicioViewModel descuento = DataManager.Instance.descuentosServiciosParticular.FirstOrDefault(d => d.IdDescuento == idDescuento);

        if (descuento == null)
        {
            throw new Exception("El descuento no se encontró.");
        }

        var servicioParaDescontar = ListaActual.FirstOrDefault(i => i.Codigo == servicioConDescuento.Id && i.IdTipoItem == 2);
        if (servicioParaDescontar == null)
        {
            throw new Exception("El servicio no se encuentra en la lista actual.");
        }

        decimal porcentajeDescuento = descuento.ProcentajeDescuento;

        servicioParaDescontar.DescuentoUnitario = servicioParaDescontar.PrecioUnitario * porcentajeDescuento / 100;
        servicioParaDescontar.DescuentoTotal = servicioParaDescontar.DescuentoUnitario * servicioParaDescontar.Cantidad;
        servicioParaDescontar.ValorTotal = servicioParaDescontar.PrecioUnitario * servicioParaDescontar.Cantidad - servicioParaDescontar.DescuentoTotal.GetValueOrDefault();

        if (servicioParaDescontar.ValorTotal < 0)
        {
            throw new Exception("El valor total no puede ser negativo.");
        }
        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }



    /// <summary>
    /// Entry point of a redraw. An empty cart is fully reset through VaciarCarro. Otherwise both
    /// pagers go back to page 1, so every change routed through ActualizarLista returns both panes
    /// to their first page.
    /// </summary>
    public void ListarItems()
    {
        var productos = ListaActual.Where(item => item.IdTipoItem != 2).ToList();
        var servicios = ListaActual.Where(item => item.IdTipoItem == 2).ToList();
        if (productos.Count == 0 && servicios.Count == 0)
        {
            RespuestaConsulta("0 Items encontrados.");
            VaciarCarro();
            return;
        }
        ///Paginacion Items
        InicializarPaginacion();
        ActualizarPagina();
    }

    /// <summary>
    /// Redraws both panes from ListaActual at their current pages. Each pane's Paginacion is
    /// rebuilt from the line count of its items while keeping the page number, and only that page's
    /// indices are instantiated. Totals for the whole cart are computed at the end.
    /// </summary>
    public void ActualizarPagina()
    {
        LimpiarListaItemsGeneral();
        LimpiarListaItemsServicios();
        bool edicion = true;
        // OT state 3 or 4 locks every row. A state of -1 from IdEstadoOT leaves editing on.
        int idestado = OTHandler.IdEstadoOT();
        if(idestado != -1)
        {
            if (idestado == 4 || idestado == 3)
            {
                edicion = false;
            }
        }

        
        ///Paginacion Productos
        var productosGeneral = ListaActual.Where(item => item.IdTipoItem != 2).ToList();
        // Falls back to page 1 when no pager exists yet.
        int paginaActual = paginacion?.PaginaActual ?? 1;
        paginacion = new Paginacion(productosGeneral.Count, elementosPorPagina, paginaActual);


        // The upper bound is capped at the list size, so a final index past the last line cannot
        // index beyond the list.
        for (int i = paginacion.ObtenerIndiceInicio(); i < Mathf.Min(paginacion.ObtenerIndiceFinal(), productosGeneral.Count); i++)
        {
            Item item = productosGeneral[i];
            CalcularValorItem(item);
            // Type 3 rows use the extra prefab and get only a remove handler, so their quantity
            // cannot be changed from the row.
            if (item.IdTipoItem == 3)
            {
                FilaItem fila = Instantiate(filaItemExtra, ItemsTransform);
                fila.cantidadItem = item.Cantidad;
                PopularDatosItem(fila, item);
                EstablecerStockDisponible(item, fila);
                // Row colour follows the index within the whole list rather than within the page.
                // For example, index 50 counts as even, so the stripes continue across pages.
                EstablecerColorFila(i, fila);
                fila.thisItem = item;
                fila.OnRemoverItem = EliminarItemDelCarro;
                if (!edicion)
                {
                    fila.BloquearEdicion();
                }
            }
            else 
            {
                FilaItem fila = Instantiate(filaItem, ItemsTransform);
                fila.cantidadItem = item.Cantidad;
                PopularDatosItem(fila, item);
                EstablecerStockDisponible(item, fila);
                EstablecerColorFila(i, fila);
                fila.thisItem = item;
                fila.OnRemoverItem = EliminarItemDelCarro;
                fila.OnIncrement = IncrementarCantidad;
                fila.OnDecrement = DecrementarCantidad;
                if (!edicion)
                {
                    fila.BloquearEdicion();
                }
            }
        }

        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
        // The back and forward buttons are disabled on the first and last page respectively.
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        ///Paginacion Servicios
        var serviciosGeneral = ListaActual.Where(item => item.IdTipoItem == 2).ToList();
        int paginaActualServicios = paginacionServicios?.PaginaActual ?? 1;
        paginacionServicios = new Paginacion(serviciosGeneral.Count, elementosPorPaginaServicios, paginaActualServicios);
        // Service rows always use the normal prefab, with increment and decrement handlers.
        for (int i = paginacionServicios.ObtenerIndiceInicio(); i < Mathf.Min(paginacionServicios.ObtenerIndiceFinal(), serviciosGeneral.Count); i++)
        {
            Item item = serviciosGeneral[i];
            CalcularValorItem(item);
            FilaItem fila = Instantiate(filaItem, ItemsTransformServicios);
            fila.cantidadItem = item.Cantidad;
            PopularDatosItem(fila, item);
            EstablecerStockDisponible(item, fila);
            EstablecerColorFila(i, fila);
            fila.thisItem = item;
            fila.OnRemoverItem = EliminarItemDelCarro;
            fila.OnIncrement = IncrementarCantidad;
            fila.OnDecrement = DecrementarCantidad;
            if (!edicion)
            {
                fila.BloquearEdicion();
            }
        }

        paginaActualTextServicios.text = paginacionServicios.PaginaActual.ToString();
        TotalPaginasTextServicios.text = paginacionServicios.TotalPaginas.ToString();
        botonPaginaAnteriorServicios.interactable = !paginacionServicios.EsPrimeraPagina();
        botonPaginaSiguienteServicios.interactable = !paginacionServicios.EsUltimaPagina();



        // Totals cover every line, not just the drawn page, and also recompute the lines not
        // shown.
        CalcularTotalesCarro();
    }

    /// <summary>
    /// Destroys every row except the container's first child. Destroy is deferred to the end of the
    /// frame, so childCount does not shrink during the loop and every index is visited.
    /// </summary>
    public void LimpiarListaItemsGeneral()
    {
        if (ItemsTransform.childCount > 1)
        {
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                Destroy(ItemsTransform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Same as LimpiarListaItemsGeneral, but for the services container.
    /// </summary>
    public void LimpiarListaItemsServicios()
    {
        if (ItemsTransformServicios.childCount > 1)
        {
            for (int i = 1; i < ItemsTransformServicios.childCount; i++)
            {
                Destroy(ItemsTransformServicios.GetChild(i).gameObject);
            }
        }
    }



    /// <summary>
    /// Standard redraw after any change. Rows are cleared here and again inside ActualizarPagina.
    /// </summary>
    public void ActualizarLista()
    {
        LimpiarListaItemsGeneral();
        LimpiarListaItemsServicios();
        ListarItems();
    }

    /// <summary>
    /// Fills a row's labels. Types 1, 2 and 3 show P, S and E, and any other type shows NN. Amounts
    /// use es-ES grouping with no decimals. Both discount fields must be non-null because Value is
    /// read.
    /// </summary>
    private void PopularDatosItem(FilaItem f, Item i)
    {
        f.thisItem = i;
        if (i.IdTipoItem == 1)
        {
            f.Tipo.text = "P";
        }else if (i.IdTipoItem == 2)
        {
            f.Tipo.text = "S";
        }
        else if (i.IdTipoItem == 3)
        {
            f.Tipo.text = "E";
        }
        else
        {
            f.Tipo.text = "NN";

        }
        f.CodInterno.text = i.CodigoInterno;
        f.Descripcion.text = i.Descripcion;
        f.PrecioUnitario.text = i.PrecioUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.cantidad.text = i.Cantidad.ToString();
        f.Valor.text = i.ValorTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); ;
        decimal du = i.DescuentoUnitario.Value;
        decimal dtotal = i.DescuentoTotal.Value;
        f.Descuento.text = du.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); ;
        f.DescuentoTotal.text = dtotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES")); ;
    }

    /// <summary>
    /// A product gets its stock at its location from DataManager, or 99 when that is null. Every
    /// other type gets 99.
    /// </summary>
    private void EstablecerStockDisponible(Item item, FilaItem fila)
    {
        fila.stockDisponible = item.IdTipoItem == 1 ? DataManager.Instance.ObtenerTotalStockPorId(item.Codigo.GetValueOrDefault(), item.IdUbicacionStock) ?? 99 : 99;
    }

    private void EstablecerColorFila(int index, FilaItem fila)
    {
        fila.Background.color = index % 2 == 0 ? evenColor : oddColor;
    }

    /// <summary>
    /// Remove handler for a row. For a service it first raises QuitarTodosOperarioServicio with the
    /// service code, then drops the line and redraws.
    /// </summary>
    private void EliminarItemDelCarro(Item item)
    {
        if (item.IdTipoItem == 2)
        {
            QuitarTodosOperarioServicio.Raise(item.Codigo.Value);
        }
        ListaActual.Remove(item);
        OTHandler.CambiosSinGuardar();
        ActualizarLista();
    }

    /// <summary>
    /// Increment handler for a row. With a stock location, the line is matched by code, type and
    /// location; without one, by code and type. The service operator event is raised after the
    /// redraw. Unsaved changes are flagged even when no line matches.
    /// </summary>
    public void IncrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
    {
        if (!CheckearEdicion()) return;

        Item item = new Item();
        if(idUbicacionStock is not null)
        {
            item = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdTipoItem == tipo && item.IdUbicacionStock == idUbicacionStock);
        }
        else
        {
            item = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdTipoItem == tipo);
        }
        if (item != null)
        {
            item.Cantidad++;
            CalcularValorItem(item);
            ActualizarLista();

            if(item.IdTipoItem == 2)
            {
                AgregarServicioOperario.Raise(item.Codigo.Value);
            }
        }
        OTHandler.CambiosSinGuardar();
    }

    /// <summary>
    /// Decrement handler for a row, mirroring IncrementarCantidad. With a stock location, the match
    /// uses only code and location. RemoverServicioOperario is raised for services after the
    /// redraw.
    /// </summary>
    public void DecrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
    {
        if (!CheckearEdicion())
        {
            return;
        }

        Item item = new Item();
        if (idUbicacionStock is not null)
        {
            item = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdUbicacionStock == idUbicacionStock);
        }
        else
        {
            item = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdTipoItem == tipo);
        }
        if (item != null)
        {
            item.Cantidad--;
            CalcularValorItem(item);
            ActualizarLista();
            if (item.IdTipoItem == 2)
            {
                RemoverServicioOperario.Raise(item.Codigo.Value);
            }
        }
        OTHandler.CambiosSinGuardar();
    }



    /// <summary>
    /// Same loop as LimpiarListaItemsGeneral on the non-service container.
    /// </summary>
    public void LimpiarListaItems()
    {
        if (ItemsTransform.childCount > 1)
        {
            for (int i = 1; i < ItemsTransform.childCount; i++)
            {
                Destroy(ItemsTransform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Derives line values from unit price, unit discount and quantity. A price of 1000, a unit
    /// discount of 100 and a quantity of 3 give DescuentoTotal 300 and ValorTotal 2700.
    /// DescuentoUnitario must be non-null; the add and discount methods here always set it.
    /// </summary>
    public void CalcularValorItem(Item item)
    {
        decimal valorSinDescuento = item.PrecioUnitario - item.DescuentoUnitario.Value;
        item.DescuentoTotal = item.DescuentoUnitario.Value * item.Cantidad;
        item.ValorTotal = valorSinDescuento * item.Cantidad;
    }
    public void SwipeToModifyMode()
    {
        DesactivarBotones();
    }
    public void RespuestaConsulta(string mensaje)
    {

    }
    /// <summary>
    /// Resets only the product pager and its total label, to page 1 with the given count.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1); ;
        totalElementosTextProductos.text = total.ToString();
    }

    /// <summary>
    /// Writes the current branch id, the comment text and ListaActual into CarroActual and returns
    /// true. CarroActual.Items then refers to the same list object as ListaActual, so later cart
    /// changes show through it.
    /// </summary>
    public bool ValidarCarroParaOT()
    {
        bool valido = true;
        string observacion = ComentarioLista.text;
        if (CarroActual != null)
        {
            CarroActual.IdSucursal = DataManager.Instance.sucursalActual.id;
            CarroActual.Comentario = observacion;
            CarroActual.Items = ListaActual;
        }
        return valido;
    }

    /// <summary>
    /// Like ValidarCarroParaOT, but fails with a warning when the cart is empty. The warning is
    /// reset first so old messages do not accumulate.
    /// </summary>
    public bool ValidarCarroConItems()
    {
        bool valido = true;
        warning = "";
        if (ListaActual.Count > 0)
        {
            string observacion = ComentarioLista.text;

            if (CarroActual != null)
            {
                CarroActual.IdSucursal = DataManager.Instance.sucursalActual.id;
                CarroActual.Comentario = observacion;
                CarroActual.Items = ListaActual;
            }
        }
        else
        {
            warning += "Debe haber al menos un item en el carro,";
            valido = false;
        }
        return valido;
    }

    /// <summary>
    /// Returns the filled CarroActual. If validation fails, it shows the collected warning in a
    /// modal and returns null.
    /// </summary>
    public ListaItem ObtenerListaActual()
    {
        if (ValidarCarroParaOT())
        {
            return CarroActual;
        }
        else
        {
            warning = warning.TrimEnd(',');
            warning += ".";
            Modal.Raise(warning);
            return null;
        }
    }

    /// <summary>
    /// Returns CarroActual when the cart has items. Otherwise the warning "Debe haber al menos un
    /// item en el carro," loses its trailing comma and gains a period, is shown in a modal, and
    /// null is returned.
    /// </summary>
    public ListaItem ValidarListaConItems()
    {
        if (ValidarCarroConItems())
        {
            return CarroActual;
        }
        else
        {
            warning = warning.TrimEnd(',');
            warning += ".";
            Modal.Raise(warning);
            return null;
        }
    }

    /// <summary>
    /// Sums ValorTotal over service lines, as last computed by a redraw or discount. Returns 0 for
    /// a null or empty list.
    /// </summary>
    public decimal CalcularTotalServicios()
    {
        if (ListaActual == null || !ListaActual.Any())
        {
            return 0;
        }

        decimal totalServicios = ListaActual
            .Where(item => item.IdTipoItem == 2)
            .Sum(item => item.ValorTotal);

        return totalServicios;
    }

    /// <summary>
    /// Counts service lines rather than units, so one service with quantity 3 counts as 1.
    /// </summary>
    public int ContarServicios()
    {
        if (ListaActual == null || !ListaActual.Any())
        {
            return 0;
        }

        int serviciosCantidad = ListaActual
            .Count(item => item.IdTipoItem == 2);

        return serviciosCantidad;
    }


    /// <summary>
    /// Replaces the product pager with an empty one on page 1 and shows 0 in its labels.
    /// </summary>
    public void LimpiarDatosPaginacion()
    {
        paginacion = new Paginacion(0, elementosPorPagina, 1); ;
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosTextProductos.text = "0";
    }
    /// <summary>
    /// Services counterpart of LimpiarDatosPaginacion.
    /// </summary>
    public void LimpiarDatosPaginacionServicios()
    {
        paginacionServicios = new Paginacion(0, elementosPorPaginaServicios, 1); ;
        paginaActualTextServicios.text = "0";
        TotalPaginasTextServicios.text = "0";
        totalElementosTextServicios.text = "0";
    }

}
