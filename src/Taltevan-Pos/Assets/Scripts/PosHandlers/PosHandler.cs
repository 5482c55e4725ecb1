/*
 * Runs a point-of-sale cart screen in Unity. It keeps a working list of item lines (type 1
 * products, type 2 services, type 3 unregistered extras), draws them one page at a time as
 * FilaItem rows, and keeps discount, net, IVA and total texts up to date. Each add, quantity or
 * discount method changes the Item objects and then calls ActualizarLista. That clears the rows,
 * rebuilds Paginacion, creates rows whose callbacks lead back into this class, and recalculates
 * totals. ValidarDocumento copies the list and comment into CarroActual and publishes it on
 * DataManager before the voucher and quotation modals are raised. ModificarVoucher and
 * AnularVoucher build documentoActualizado from the consulted document and send it through
 * ApiController.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Cart state lives in the public fields and in CarroActual. The UI references are used without
/// null checks, so they must be assigned in the inspector before OnEnable runs, except for the ones
/// explicitly tested below.
/// </summary>
public class PosHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text SucursalActual;
    [SerializeField] private TMP_Text PlazaActual;
    [SerializeField] private TMP_Text DescuentoAdicionalText;

    [SerializeField] private TMP_Text NetoText;
    [SerializeField] private TMP_Text TotalText;
    [SerializeField] private TMP_Text TotalDescuentosText;
    [SerializeField] private TMP_Text IVAText;

    [Header("Textos Documento")]
    [Space]
    [SerializeField] private TMP_Text NumeroDocumentoText;

    [Header("Campos Receptor")]
    [Space]
    [SerializeField] private TMP_Text Rut_Text;
    [SerializeField] private TMP_Text NombreCliente_Text;

    // Otros
    public TMP_InputField ComentarioLista;
    public TMP_Dropdown TipoAfecto;

    /// <summary>
    /// Working list that every add, quantity and discount method edits. CargarLista makes it the
    /// same List object as CarroActual.Items, so edits made after loading show through both
    /// references.
    /// </summary>
    public List<Item> ListaActual = new List<Item>();
    /// <summary>
    /// Container that is published to DataManager and sent inside documents. Outside loading, its
    /// Items are replaced with ListaActual only in ValidarDocumento.
    /// </summary>
    private ListaItem CarroActual = new ListaItem();
    public decimal IVA;
    public decimal TOTAL;
    public decimal NETO;
    public decimal TOTAL_DESCUENTOS;
    /// <summary>
    /// Fixed amount taken off the summed item values in CalcularTotalesCarro.
    /// AgregarDescuentoExtraEnValor replaces it, and LimpiarTotales and QuitarDescuentoAdicional
    /// reset it to zero.
    /// </summary>
    decimal DESCUENTO_EXTRA;
    public GameEventSO OnCargaScreen;
    public Color oddColor;
    public Color evenColor;

    /// <summary>
    /// Remembers the product and the service picked by the last Aplicar call, so that the matching
    /// Quitar method targets the same cart lines.
    /// </summary>
    public ProductoResultado productoConDescuento = new ProductoResultado();
    public Servicio servicioConDescuento = new Servicio(); 

    [Header("Paginacion Servicios")]
    [Space]
    [SerializeField]
    private TMP_Text paginaActualText;
    [SerializeField]
    private TMP_Text TotalPaginasText;
    [SerializeField]
    private TMP_Text totalElementosText;
    [SerializeField]
    private Button botonPaginaSiguiente;
    [SerializeField]
    private Button botonPaginaAnterior;
    [SerializeField]
    private int elementosPorPagina = 50;
    /// <summary>
    /// Created by InicializarPaginacion or ActualizarPagina. The page buttons call into it
    /// directly, so one of those must have run before paging is used.
    /// </summary>
    private Paginacion paginacion;  
    public FilaItem filaItem;
    public FilaItem filaItemExtra;
    public Transform ItemsTransform;
    public GameEventStringSO Modal;
    /// <summary>
    /// Collects validation messages, each ending in a comma. It is reset at the start of
    /// ValidarDocumento and finished with a period before it is shown in Modal.
    /// </summary>
    private string warning;
    public GameEventSO ModalGuardarCarro;
    public GameEventSO ModalAltaVoucherCarro;
    public GameEventSO ModalAltaCotizacionCarro;
    public GameEventIntSO RemoverServicioOperario;
    public GameEventIntSO AgregarServicioOperario;
    /// <summary>
    /// Read by CheckearEdicion to block edits. The clearing methods set it back to true.
    /// </summary>
    private bool PermitirEdicion = true;
    private bool esCotizacion;

    /// <summary>
    /// Every enable starts from an empty cart. Listeners are added here and removed in OnDisable,
    /// so enabling the screen again does not add duplicate handlers.
    /// </summary>
    private void OnEnable()
    {
        LimpiarCarro();
        UpdateSucursalText();

        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);

        if (TipoAfecto != null)
        {
            // This anonymous lambda cannot be removed by reference, which is why OnDisable clears
            // the dropdown with RemoveAllListeners. That also drops any other listener on it.
            // Changing the dropdown recalculates totals under the new EsAfecto value.
            TipoAfecto.onValueChanged.AddListener((int a) => { CalcularTotalesCarro(); });
        }

        ActualizarColor();
    }

    private void OnDisable()
    {
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);

        if (TipoAfecto != null)
        {
            TipoAfecto.onValueChanged.RemoveAllListeners();
        }
    }

    public bool EsAfecto
    {
        get
        {
            // Counts as afecto when the dropdown is missing, has no options, or has index 0
            // selected. Any other index makes the cart exempt in CalcularTotalesCarro.
            return TipoAfecto == null || TipoAfecto.options == null || TipoAfecto.value == 0 ? true : false;
        }
    }

    public bool Afecto()
    {
        return EsAfecto;
    }

    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    [Header("Botones")]
    [Space]
    [SerializeField]
    GameObject[] Botones;
    [SerializeField]
    GameObject BotonCotizacion;
    [SerializeField]
    GameObject BotonGenerarVoucher;
    [SerializeField]
    GameObject BotonModificarVoucher;
    [SerializeField]
    GameObject BotonAnularVoucher;

    //Limpia los campos de carro actual no persiste.
    public void VaciarCarro()
    {
        PermitirEdicion = true;
        // Replaced with an empty Documento rather than null, so later checks for null in
        // PopulateDocumentoBase pass and copy empty fields.
        DataManager.Instance.documentoConsultado = new Documento();
        ListaActual = new List<Item>();

        if (CarroActual != null)
        {
            CarroActual.Items = new List<Item>();
            CarroActual.Comentario = string.Empty;
        }
      
        ComentarioLista.text = ""; 
        // The SetActive calls that follow come after this, so they win if any of those objects is
        // also in Botones.
        DesactivarBotones();
        LimpiarTextos();

        if (BotonGenerarVoucher != null)
        {
            BotonGenerarVoucher.SetActive(true);
        }

        if (BotonCotizacion != null)
        {
            BotonCotizacion.SetActive(true);
        }

        if (BotonModificarVoucher != null)
        {
            BotonModificarVoucher.SetActive(false);
        }

        if (BotonAnularVoucher != null)
        {
            BotonAnularVoucher.SetActive(false);
        }

        if (TipoAfecto != null)
        {
            // Index 0 is the afecto option, per EsAfecto.
            TipoAfecto.value = 0;
            TipoAfecto.RefreshShownValue(); // Fuerza la actualización del valor mostrado
        }

        // ListaActual was already replaced above, so this clears the new empty list, not the one
        // that was in use before.
        ClearList();
        LimpiarTotales();
        LimpiarListaItems();
    }

   /// <summary>
   /// Used by OnEnable. It replaces CarroActual with a new ListaItem, so a previously loaded cart
   /// object is left untouched.
   /// </summary>
   public void LimpiarCarro()
    {
        PermitirEdicion = true;
        DataManager.Instance.documentoConsultado = new Documento();
        ListaActual = new List<Item>();
        CarroActual = new ListaItem();
        ComentarioLista.text = "";
        DesactivarBotones();
        LimpiarTextos();

        if (BotonGenerarVoucher != null)
        {
            BotonGenerarVoucher.SetActive(true);
        }

        if (BotonCotizacion != null)
        {
            BotonCotizacion.SetActive(true);
        }

        if (BotonModificarVoucher != null)
        {
            BotonModificarVoucher.SetActive(false);
        }

        if (BotonAnularVoucher != null)
        {
            BotonAnularVoucher.SetActive(false);
        }

        if (TipoAfecto != null)
        {
            TipoAfecto.value = 0;
            TipoAfecto.RefreshShownValue(); // Fuerza la actualización del valor mostrado
        }

        ClearList();
        LimpiarTotales();
        LimpiarListaItems();
    }

    public void LimpiarTextos()
    {
        if (NumeroDocumentoText != null)
        {
            NumeroDocumentoText.text = "-";
        }

        if (Rut_Text != null)
        {
            Rut_Text.text = "-";
        }

        if (NombreCliente_Text != null)
        {
            NombreCliente_Text.text = "-";
        }
    }

    public void LimpiarTotales()
    {
        IVA = 0;
        TOTAL = 0;
        NETO = 0;
        DESCUENTO_EXTRA = 0;

        DescuentoAdicional = 0;
        if(DescuentoAdicionalText != null)
        {
            DescuentoAdicionalText.text = "";
        }

        NetoText.text = "";
        TotalText.text = "";
        IVAText.text = "";
        TotalDescuentosText.text = "";
    }

    /// <summary>
    /// Shows a modal and returns false when editing is locked. Every add and quantity method
    /// returns early on false, while the discount methods do not call it.
    /// </summary>
    public bool CheckearEdicion()
    {
        if (!PermitirEdicion)
        {
            Modal.Raise($"No es posible modificar la los items de una OT Cerrada.");
        }
        return PermitirEdicion;    
    }
 
    /// <summary>
    /// Example with items summing to 11.900 and no extra discount. Afecto gives TOTAL 11.900, NETO
    /// round(11.900/1,19) = 10.000 and IVA 1.900. Exempt gives NETO 10.000, IVA 0 and TOTAL 10.000.
    /// With an extra discount of 1.000, afecto gives TOTAL 10.900, NETO 9.160 and IVA 1.740, while
    /// exempt subtracts it from the net instead: 9.000.
    /// </summary>
    public void CalcularTotalesCarro()
    {
        decimal TotalBruto = 0;
        decimal DescuentosTotal = 0;


        foreach (var item in ListaActual)
        {
            // Recalculates each line first, so ValorTotal and DescuentoTotal reflect the current
            // Cantidad and DescuentoUnitario. This also makes DescuentoTotal non-null before
            // .Value is read.
            CalcularValorItem(item);

            TotalBruto += item.ValorTotal;
            DescuentosTotal += item.DescuentoTotal.Value;
        }

        TOTAL = (TotalBruto - DESCUENTO_EXTRA);
        TOTAL_DESCUENTOS = DescuentosTotal + DESCUENTO_EXTRA;

        if (EsAfecto)
        {
            // Dividing by 1.19 treats TOTAL as net plus 19% of net. Decimal Math.Round with no
            // mode uses banker's rounding, so an exact .5 rounds to the even whole number.
            NETO = Math.Round(TOTAL / 1.19m,0);
            IVA = Math.Round((TOTAL - NETO),0);
            TOTAL = (TotalBruto - DESCUENTO_EXTRA);
        }
        else
        {
            // In exempt mode the net is derived from the gross before the extra discount, and the
            // extra discount is then taken off the net.
            NETO = Math.Round(TotalBruto / 1.19m,0) - DESCUENTO_EXTRA;
            IVA = 0;
            TOTAL = NETO;
        }

        // "N0" with es-ES prints whole numbers with a dot as thousands separator, for example
        // 10000 as "10.000".
        TotalDescuentosText.text = TOTAL_DESCUENTOS.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        NetoText.text = NETO.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        TotalText.text = TOTAL.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        IVAText.text = IVA.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        if(DescuentoAdicionalText != null)
        {
            DescuentoAdicionalText.text = DESCUENTO_EXTRA.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        }
    }

    /// <summary>
    /// Percentage currently applied by AgregarDescuentoAdicional. QuitarDescuentoAdicional reads it
    /// to subtract the same amount again.
    /// </summary>
    float DescuentoAdicional;

    public float GetDescuentoAdicional()
    {
        return DescuentoAdicional;
    }

    /// <summary>
    /// Assigned as each row's OnRemoverItem. For a service line it raises RemoverServicioOperario
    /// once, whatever the line's Cantidad.
    /// </summary>
    private void EliminarItemDelCarro(Item item)
    {
        if (item.IdTipoItem == 2)
        {
            RemoverServicioOperario.Raise(item.Codigo.Value);
        }
        ListaActual.Remove(item);
        ActualizarLista();
    }

    public void AgregarItemProducto(int Id, int IdUbicacionStock)
    {
        if (!CheckearEdicion())
        {
            return;
        }

        // Products are matched on code, type and stock location, so the same product from two
        // locations becomes two separate lines.
        var existingItem = ListaActual.FirstOrDefault(item => item.Codigo == Id && item.IdTipoItem == 1 && item.IdUbicacionStock == IdUbicacionStock);

        if (existingItem != null)
        {
            // Only a stock total of zero or below blocks the increment. A null total compares
            // false here, so the quantity still increases.
            var stockTotal =  DataManager.Instance.ObtenerTotalStockPorId(Id, IdUbicacionStock);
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
            Item i = new Item();
            ProductoResultado datos = DataManager.Instance.ObtenerProductoResultadoPorId(Id, IdUbicacionStock);

            if (datos.Precio <= 0)
            {
                Modal.Raise("No se puden agregar productos con Precio 0");
                return;
            }

            // Exact string comparison against the location name.
            if (DataManager.Instance.ObtenerNombreUbicacionPorId(IdUbicacionStock) == "TRANSITO")
            {
                Modal.Raise("No se puden agregar productos en TRANSITO");
                return;
            }

            i.Id = null;
            i.IdTipoItem = 1;
            i.Codigo = datos.Id;
            i.CodigoInterno = datos.CodigoInterno;
            i.Descripcion = TruncarTexto(datos.DescripcionProducto, 30);

            i.Cantidad = 1;
            i.PrecioUnitario = datos.Precio;
            i.DescuentoTotal = 0;
            i.DescuentoUnitario = 0;
            // Left at 0 because ActualizarLista runs CalcularValorItem on every visible line,
            // which fills in the real value.
            i.ValorTotal = 0;
            i.Estado = true;
            i.IdUbicacionStock = datos.IdUbicacionStock;
            ListaActual.Add(i);
        }

        ActualizarLista();
    }

    public void AgregarItemServicio(int id)
    {
        if (!CheckearEdicion())
        {
            return;
        }

        Debug.Log("AgregarItemServicio");


        // Services are matched on code and type only, so each service has at most one line.
        var existingItem = ListaActual.FirstOrDefault(item => item.Codigo == id && item.IdTipoItem == 2);

        if (existingItem != null)
        {
            existingItem.Cantidad++;
            CalcularValorItem(existingItem);
        }
        else
        {
            Item i = new Item();
            Servicio datos = DataManager.Instance.ObtenerServicioPorId(id);

            i.Id = null;
            i.IdTipoItem = 2;
            i.Codigo = datos.Id;
            // Services carry their numeric id as CodigoInterno text.
            i.CodigoInterno = (datos.Id).ToString();
            i.Descripcion = TruncarTexto(datos.Descripcion, 30);
            i.Cantidad = 1;
            i.PrecioUnitario = datos.Precio;
            i.DescuentoTotal = 0;
            i.DescuentoUnitario = 0;
            i.ValorTotal = 0;
            i.Estado = true;
            i.IdUbicacionStock = null;
            ListaActual.Add(i);
        }
        ActualizarLista();
    }

    /// <summary>
    /// Every call adds a new line, because extras have no Codigo to match on. Rows for type 3 get
    /// no increment or decrement callbacks.
    /// </summary>
    public void AgregarItemExtraNoRegistrado(int monto, string descripcion)
    {
        if (!CheckearEdicion())
        {
            return;
        }

        Debug.Log("AgregarItemServicio");

        Item i = new Item();

        i.Id = null;
        i.IdTipoItem = 3;
        i.Codigo = null;
        i.CodigoInterno = "";
        i.Descripcion = descripcion;
        i.Cantidad = 1;
        i.PrecioUnitario = monto;
        i.DescuentoTotal = 0;
        i.DescuentoUnitario = 0;
        i.ValorTotal = 0;
        i.Estado = true;
        i.IdUbicacionStock = null;
        ListaActual.Add(i);

        ActualizarLista();
    }

    /// <summary>
    /// Assigned as each row's OnIncrement. With a location it matches on code, type and location;
    /// without one, the first line with that code and type wins. Services raise
    /// AgregarServicioOperario once per unit added.
    /// </summary>
    public void IncrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
    {
        if (!CheckearEdicion())
        {
            return;
        }

        Debug.LogWarning("Incrementar Cantidad IdItem : " + idItem + " IdUbicacion : " +  idUbicacionStock);
      
        // Overwritten by FirstOrDefault below, so it becomes null when no line matches and nothing
        // happens.
        Item item= new Item();

        if (idUbicacionStock != null)
        {
             item = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdTipoItem == tipo && item.IdUbicacionStock == idUbicacionStock);
        }
        else
        {
            Debug.LogWarning("idUbicacionStock NULL");
             item = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdTipoItem == tipo);
        }

        if (item != null)
        {
            Debug.LogWarning("Nuevo Item");
            item.Cantidad++;

            CalcularValorItem(item);
            ActualizarLista();

            if (item.IdTipoItem == 2)
            {
                AgregarServicioOperario.Raise(item.Codigo.Value);
            }
        }
    }

    /// <summary>
    /// Assigned as each row's OnDecrement. With a location, the lookup ignores tipo and matches on
    /// code and location only. Services raise RemoverServicioOperario once per unit removed.
    /// </summary>
    public void DecrementarCantidad(int tipo, int idItem, int? idUbicacionStock)
    {
        if (!CheckearEdicion())
        {
            return;
        }

        Item item = new Item();

        if (idUbicacionStock != null)
        {
            item = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdUbicacionStock == idUbicacionStock);
        }
        else
        {
            item = ListaActual.FirstOrDefault(item => item.Codigo == idItem && item.IdTipoItem == tipo);
        }

        if (item != null)
        {
            Debug.Log("POS DecrementarCantidad");
            item.Cantidad--;

            CalcularValorItem(item);
            ActualizarLista();

            if (item.IdTipoItem == 2)
            {
                RemoverServicioOperario.Raise(item.Codigo.Value);
            }
        }
    }

    /// <summary>
    /// Replaces any earlier fixed discount rather than adding to it. Rows are not rebuilt; only the
    /// totals and their texts change.
    /// </summary>
    public void AgregarDescuentoExtraEnValor(decimal _descuentoValor)
    {
        DESCUENTO_EXTRA = _descuentoValor;
        CalcularTotalesCarro();
    }
 
    /// <summary>
    /// Removes the previous percentage first so that percentages do not stack. Example: price
    /// 10.000 with 10% adds 1.000 to DescuentoUnitario. Switching to 20% first subtracts that
    /// 1.000, then adds 2.000. Only lines in the list at call time receive the amount.
    /// </summary>
    public void AgregarDescuentoAdicional(float porcentaje)
    {
        if(DescuentoAdicional > 0)
        {
            QuitarDescuentoAdicional();
        }

        DescuentoAdicional = porcentaje;
   
        foreach (var item in ListaActual)
        {
            // Added on top of any product or service discount already in DescuentoUnitario.
            Decimal descuentoAdicional = item.PrecioUnitario * ((decimal)porcentaje / 100);
            item.DescuentoUnitario += descuentoAdicional;
            CalcularValorItem(item);
        }

        ActualizarLista();
        CalcularTotalesCarro();
    }

    /// <summary>
    /// Subtracts the percentage of each line's current price, with a floor of zero. It also zeroes
    /// DESCUENTO_EXTRA, so changing the percentage through AgregarDescuentoAdicional clears any
    /// fixed extra discount as well.
    /// </summary>
    public void QuitarDescuentoAdicional()
    {
        foreach (var item in ListaActual)
        {
            Decimal descuentoAdicional = item.PrecioUnitario * ((decimal)DescuentoAdicional / 100);
            item.DescuentoUnitario -= descuentoAdicional;

            if (item.DescuentoUnitario < 0)
            {
                item.DescuentoUnitario = 0;
            }
            CalcularValorItem(item);
        }

        DescuentoAdicional = 0;
        DESCUENTO_EXTRA = 0;
        ActualizarLista();
        CalcularTotalesCarro();
    }

    /// <summary>
    /// DataManager.productoParaDescuento must be set before calling. It throws when the discount id
    /// or the product line is not found. Example: price 5.000, Cantidad 3, 10% gives unit discount
    /// 500, total 1.500 and ValorTotal 13.500.
    /// </summary>
    public void AplicarDescuentoProducto(int idDescuento)
    {
        productoConDescuento = DataManager.Instance.productoParaDescuento;

        var descuentoProducto = DataManager.Instance.descuentosProductosParticular.FirstOrDefault(d => d.IdDescuento == idDescuento);
        if (descuentoProducto == null)
        {
            throw new Exception("El descuento no se encontró.");
        }

        // Every line of that product is affected, across all stock locations.
        var itemsAModificar = ListaActual.Where(i => i.Codigo == productoConDescuento.Id && i.IdTipoItem == 1).ToList();
        if (itemsAModificar.Count == 0)
        {
            throw new Exception("El producto no se encuentra en la lista actual.");
        }

        decimal porcentaje = descuentoProducto.PorcentajeDescuento;

        foreach (var item in itemsAModificar)
        {
            // Assignment rather than addition, so any additional percentage already on these lines
            // is replaced.
            item.DescuentoUnitario = (item.PrecioUnitario * porcentaje) / 100;
            item.DescuentoTotal = item.DescuentoUnitario * item.Cantidad;
            item.ValorTotal = (item.PrecioUnitario * item.Cantidad) - item.DescuentoTotal.Value;

            if (item.ValorTotal < 0)
            {
                throw new Exception("El valor total no puede ser negativo.");
            }
        }

        ActualizarLista();
    }

    /// <summary>
    /// Targets the product remembered by the last AplicarDescuentoProducto and throws if none of
    /// its lines remain. Setting DescuentoUnitario to 0 also drops any additional percentage on
    /// those lines.
    /// </summary>
    public void QuitarDescuentoProducto()
    {
        var itemsAModificar = ListaActual.Where(i => i.Codigo == productoConDescuento.Id && i.IdTipoItem == 1).ToList();
        if (itemsAModificar.Count == 0)
        {
            throw new Exception("El producto no se encuentra en la lista actual.");
        }

        foreach (var item in itemsAModificar)
        {
            item.DescuentoUnitario = 0;
            item.DescuentoTotal = 0;
            item.ValorTotal = item.PrecioUnitario * item.Cantidad;

            if (item.ValorTotal < 0)
            {
                throw new Exception("El valor total no puede ser negativo.");
            }
        }

        ActualizarLista();
    }

    /// <summary>
    /// Works on the first matching service line only; services are merged by code, so there is
    /// normally one. As with products, this resets the whole unit discount.
    /// </summary>
    public void QuitarDescuentoServicio()
    {
        var servicioParaQuitarDescuento = ListaActual.FirstOrDefault(i => i.Codigo == servicioConDescuento.Id && i.IdTipoItem == 2);
        if (servicioParaQuitarDescuento == null)
        {
            throw new Exception("El servicio no se encuentra en la lista actual.");
        }

        servicioParaQuitarDescuento.DescuentoUnitario = 0;
        servicioParaQuitarDescuento.DescuentoTotal = 0;
        servicioParaQuitarDescuento.ValorTotal = (servicioParaQuitarDescuento.PrecioUnitario * servicioParaQuitarDescuento.Cantidad) - servicioParaQuitarDescuento.DescuentoTotal.GetValueOrDefault();

        if (servicioParaQuitarDescuento.ValorTotal < 0)
        {
            throw new Exception("El valor total no puede ser negativo.");
        }

        ActualizarLista();
    }

    /// <summary>
    /// DataManager.servicioParaDescuento must be set before calling. Same arithmetic as
    /// AplicarDescuentoProducto, applied to a single service line.
    /// </summary>
    public void AplicarDescuentoServicio(int idDescuento)
    {
        servicioConDescuento = DataManager.Instance.servicioParaDescuento;

        var descuentoServicio = DataManager.Instance.descuentosServiciosParticular.FirstOrDefault(d => d.IdDescuento == idDescuento);
        if (descuentoServicio == null)
        {
            throw new Exception("El descuento no se encontró.");
        }

        var servicioParaDescuento = ListaActual.FirstOrDefault(i => i.Codigo == servicioConDescuento.Id && i.IdTipoItem == 2);
        if (servicioParaDescuento == null)
        {
            throw new Exception("El servicio no se encuentra en la lista actual.");
        }

        decimal porcentaje = descuentoServicio.ProcentajeDescuento;

        servicioParaDescuento.DescuentoUnitario = (servicioParaDescuento.PrecioUnitario * porcentaje) / 100;
        servicioParaDescuento.DescuentoTotal = servicioParaDescuento.DescuentoUnitario * servicioParaDescuento.Cantidad;
        servicioParaDescuento.ValorTotal = (servicioParaDescuento.PrecioUnitario * servicioParaDescuento.Cantidad) - servicioParaDescuento.DescuentoTotal.GetValueOrDefault();

        if (servicioParaDescuento.ValorTotal < 0)
        {
            throw new Exception("El valor total no puede ser negativo.");
        }

        ActualizarLista();
    }

    public void ClearList()
    {
        ListaActual.Clear();
    }

    /// <summary>
    /// Returns an empty string for null or empty input and cuts longer text. For example, a
    /// 45-character description keeps its first 30 characters.
    /// </summary>
    private string TruncarTexto(string texto, int maxLength)
    {
        if (string.IsNullOrEmpty(texto))
        {
            return string.Empty;
        }

        if (texto.Length <= maxLength)
        {
            return texto;
        }

        return texto.Substring(0, maxLength);
    }

    public void CargarListaCotizacion(ListaItem _carroActual)
    {
        ListaActual = new List<Item>();
        CarroActual = _carroActual;
        // ListaActual becomes the same list as CarroActual.Items. Items must be non-null, or
        // ActualizarLista fails on Count.
        ListaActual = CarroActual.Items;
        ComentarioLista.text = CarroActual.Comentario;

        ActualizarLista();
        DesactivarBotones();
    }

    /// <summary>
    /// Same steps as CargarListaCotizacion.
    /// </summary>
    public void CargarLista(ListaItem _carroActual)
    {
        ListaActual = new List<Item>();
        CarroActual = _carroActual;
        ListaActual = CarroActual.Items;
        ComentarioLista.text = CarroActual.Comentario;

        ActualizarLista();
        DesactivarBotones();
    }

    [Header("Configuración")]
    [SerializeField]
    Image imagen;
    [SerializeField]
    Color colorSucursalA = Color.white;
    [SerializeField]
    Color colorSucursalB = Color.white;
    [SerializeField]
    Color colorSucursalC = Color.white;

    [SerializeField]
    Color colorDefault = Color.white;

    public GameObject DescuentoAdicionalPanel;

    /// <summary>
    /// Branch id 18 uses colorSucursalA, 20 uses colorSucursalB, and every other id uses
    /// colorDefault.
    /// </summary>
    public void ActualizarColor()
    {
        int idSucursal = 0;
        idSucursal = DataManager.Instance.sucursalActual.id;

        switch (idSucursal)
        {
            case 18:
                imagen.color = colorSucursalA;
                break;
            case 20:
                imagen.color = colorSucursalB;
                break;
            default:
                imagen.color = colorDefault;
                break;
        }
    }

    /// <summary>
    /// Null entries are skipped, but the Botones array itself must be assigned.
    /// </summary>
    public void DesactivarBotones()
    {
        foreach (var boton in Botones)
        {
            if (boton != null)
            {
                boton.SetActive(false); // Desactiva los botones
            }
        }
    }

    public void ActualizarLista()
    {
        LimpiarListaItems();
        ListarItems();
    }

    /// <summary>
    /// An empty list resets the whole cart through VaciarCarro. Removing the last line therefore
    /// also clears the comment, the buttons and DataManager.documentoConsultado. VaciarCarro does
    /// not call back into ActualizarLista, so there is no loop.
    /// </summary>
    public void ListarItems()
    {
        if (ListaActual.Count == 0)
        {
            RespuestaConsulta("0 Items encontrados.");
            VaciarCarro();

            return;
        }

        InicializarPaginacion(ListaActual.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        if (ListaActual.Count == 0)
        {
            RespuestaConsulta("No hay Items disponibles.");
            VaciarCarro();
            return;
        }

        // Keeps the previous page number and rebuilds Paginacion for the current count, so item
        // counts that change between calls are picked up.
        int paginaActual = paginacion?.PaginaActual ?? 1;
        paginacion = new Paginacion(ListaActual.Count, elementosPorPagina, paginaActual);

        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();
        // Repeated here because the page buttons call ActualizarPagina directly, without going
        // through ActualizarLista.
        LimpiarListaItems();

        // Mathf.Min caps the loop at the list length. For example, if ObtenerIndiceFinal returned
        // 150 with 120 items, the last index drawn is 119.
        for (int indice = paginacion.ObtenerIndiceInicio(); indice < Mathf.Min(paginacion.ObtenerIndiceFinal(), ListaActual.Count); indice++)
        {
            var item = ListaActual[indice];
            CalcularValorItem(item);

            // Extras use their own row prefab. All other types use filaItem.
            FilaItem fila = item.IdTipoItem == 3 ? Instantiate(filaItemExtra, ItemsTransform) : Instantiate(filaItem, ItemsTransform);

            fila.cantidadItem = item.Cantidad;
            PopularDatosItem(fila, item);
            EstablecerStockDisponible(item, fila);
            // Stripes use the absolute list index, so alternation continues across pages. With 50
            // per page, page 2 starts at index 50, which is even.
            EstablecerColorFila(indice, fila);

            fila.thisItem = item;
            fila.OnRemoverItem = EliminarItemDelCarro;

            if (item.IdTipoItem != 3)
            {
                fila.OnIncrement = IncrementarCantidad;
                fila.OnDecrement = DecrementarCantidad;
            }
        }

        ActualizarTextoPaginacion();
        // Totals cover the whole ListaActual, not just the visible page.
        CalcularTotalesCarro();
    }

    private void PopularDatosItem(FilaItem f, Item i)
    {
        f.thisItem = i;

        // Any unknown type shows "NN".
        f.Tipo.text = i.IdTipoItem == 1 ? "P" :
                      i.IdTipoItem == 2 ? "S" :
                      i.IdTipoItem == 3 ? "E" : "NN";

        f.CodInterno.text = i.CodigoInterno;
        f.Descripcion.text = i.Descripcion;
        f.PrecioUnitario.text = i.PrecioUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.cantidad.text = i.Cantidad.ToString();
        f.Valor.text = i.ValorTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));

        decimal descuentoUnitario = (decimal)i.DescuentoUnitario;
        decimal descuentoTotal = (decimal)i.DescuentoTotal;

        f.Descuento.text = descuentoUnitario.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.DescuentoTotal.text = descuentoTotal.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    /// <summary>
    /// Products show the stock of their own location, falling back to 99 when the lookup returns
    /// null. Services and extras always get 99.
    /// </summary>
    private void EstablecerStockDisponible(Item item, FilaItem fila)
    {
        fila.stockDisponible = item.IdTipoItem == 1
            ? DataManager.Instance.ObtenerTotalStockPorId(item.Codigo.GetValueOrDefault(), item.IdUbicacionStock) ?? 99
            : 99;
    }

    private void EstablecerColorFila(int index, FilaItem fila)
    {
        fila.Background.color = index % 2 == 0 ? evenColor : oddColor;
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    /// <summary>
    /// Child 0 is always kept. Unity's Destroy is deferred to the end of the frame, so childCount
    /// stays the same during the loop and index-based iteration reaches every other child.
    /// </summary>
    public void LimpiarListaItems()
    {
        if (ItemsTransform.childCount > 1)
        {
            for (int item = 1; item < ItemsTransform.childCount; item++)
            {
                Destroy(ItemsTransform.GetChild(item).gameObject);
            }
        }
       
    }

    /// <summary>
    /// Example: PrecioUnitario 10.000, DescuentoUnitario 1.500, Cantidad 2 gives DescuentoTotal
    /// 3.000 and ValorTotal 17.000.
    /// </summary>
    public void CalcularValorItem(Item item)
    {

        decimal valorUnitario = item.PrecioUnitario - (decimal)item.DescuentoUnitario;
        item.DescuentoTotal = (decimal)item.DescuentoUnitario * item.Cantidad;

        item.ValorTotal = valorUnitario * item.Cantidad;
    }

    public void UpdateSucursalText()
    {
        SucursalActual.text = "SUCURSAL : " + DataManager.Instance.NombreSucursalActual();
        PlazaActual.text = "PLAZA : " + DataManager.Instance.NombrePlazaActual();
    }

    public void SwipeToModifyMode()
    {
        DesactivarBotones();

        BotonGenerarVoucher.SetActive(true);
        if (BotonCotizacion != null)
        {
            BotonCotizacion.SetActive(true);
        }
     
    }

    public void RespuestaConsulta(string mensaje)
    {
        Debug.Log(mensaje);
    }

    /// <summary>
    /// Keeps the current page number, defaulting to 1 when paginacion has not been created yet.
    /// </summary>
    public void InicializarPaginacion(int total)
    {
        int paginaActual = paginacion?.PaginaActual ?? 1;
        paginacion = new Paginacion(total, elementosPorPagina, paginaActual);
        totalElementosText.text = total.ToString();
    }
   
    /// <summary>
    /// ValidarDocumento also publishes the cart to DataManager, so the modal's handlers see the
    /// current items and comment. A message like "...carro," is shown as "...carro.".
    /// </summary>
    public void GenerarCotizacion()
    {
        if (ValidarDocumento())
        {
            esCotizacion = true;
            ModalAltaCotizacionCarro.Raise();
        }
        else
        {
            // Finaliza la cadena warning con un carácter que indica que se trata de un error.
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    public void GenerarVoucher()
    {
        //Generar Documento
        if (ValidarDocumento())
        {
            esCotizacion = false;
            ModalAltaVoucherCarro.Raise();
        }
        else
        {
            // Finaliza la cadena warning con un carácter que indica que se trata de un error.
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
    }

    AltaOModificacionDocumentoViewModel documentoActualizado = new AltaOModificacionDocumentoViewModel();

    /// <summary>
    /// The || short-circuits, so PopulateDocumento runs only after validation succeeds.
    /// </summary>
    public void ModificarVoucher()
    {
        if (!ValidarDocumento() || !PopulateDocumento())
        {
            // Se finaliza la cadena warning con un carácter que indique error
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
        }
        else
        {
            // documentoActualizado.ListaItem is the CarroActual object itself, so this Version
            // assignment also changes CarroActual.
            documentoActualizado.ListaItem.Version = DataManager.Instance.documentoConsultado.ListaItem?.Version;
            ApiController.Instance.CrearOModificarDocumento(documentoActualizado);
        }
    }

    public void AnularVoucher()
    {
        if (!ValidarDocumento() || !PopulateDocumentoEliminacion())
        {
            // Reemplaza el último carácter por un punto.
            warning = warning.Substring(0, warning.Length - 1) + ".";
            Modal.Raise(warning);
        }
        else
        {
            documentoActualizado.ListaItem.Version = DataManager.Instance.documentoConsultado.ListaItem?.Version;
            ApiController.Instance.CrearOModificarDocumento(documentoActualizado);
        }
    }

    // Método base privado para poblar el documento según el tipo especificado.
    private bool PopulateDocumentoBase(int idTipoDocumento)
    {
        // The clearing methods assign an empty Documento, so this is null only if something else
        // sets it to null.
        Documento docConsultado = DataManager.Instance.documentoConsultado;
        if (docConsultado == null)
        {
            warning += "Voucher consultado no disponible para modificación.";
            return false;
        }

        // Campos comunes
        documentoActualizado.Id = docConsultado.Id;
        documentoActualizado.RutEmisor = docConsultado.RutEmisor;
        documentoActualizado.NombreEmisor = docConsultado.NombreEmisor;
        documentoActualizado.RutReceptor = docConsultado.RutReceptor;
        documentoActualizado.NombreReceptor = docConsultado.NombreReceptor;
        documentoActualizado.GiroEmisor = docConsultado.GiroEmisor;
        documentoActualizado.GiroReceptor = docConsultado.GiroReceptor;
        documentoActualizado.ComunaEmisor = docConsultado.ComunaEmisor;
        documentoActualizado.ComunaReceptor = docConsultado.ComunaReceptor;
        documentoActualizado.CiudadEmisor = docConsultado.CiudadEmisor;
        documentoActualizado.CiudadReceptor = docConsultado.CiudadReceptor;
        documentoActualizado.DireccionEmisor = docConsultado.DireccionEmisor;
        documentoActualizado.DireccionReceptor = docConsultado.DireccionReceptor;
        documentoActualizado.EmailEmisor = docConsultado.EmailEmisor;
        documentoActualizado.EmailReceptor = docConsultado.EmailReceptor;
        documentoActualizado.TelefonoEmisor = docConsultado.TelefonoEmisor;
        documentoActualizado.TelefonoReceptor = docConsultado.TelefonoReceptor;
        documentoActualizado.IdVendedor = docConsultado.IdVendedor;
        documentoActualizado.NombreVendedor = docConsultado.NombreVendedor;
        documentoActualizado.Comentarios = docConsultado.Comentarios;
        // Totals come from the last CalcularTotalesCarro run, not from the consulted document.
        documentoActualizado.TotalDescuentos = TOTAL_DESCUENTOS;
        documentoActualizado.Neto = NETO;
        documentoActualizado.Total = TOTAL;
        documentoActualizado.Iva = IVA;
        documentoActualizado.IdTipoDocumento = idTipoDocumento;
        documentoActualizado.IdSucursal = docConsultado.IdSucursal;
        documentoActualizado.IdTipoCliente = docConsultado.IdTipoCliente;
        documentoActualizado.ListaItem = CarroActual;
        documentoActualizado.ListaItem.Version = CarroActual.Version;
        // Overrides the Comentarios copied from the consulted document above, so the cart's
        // comment is what gets sent.
        documentoActualizado.Comentarios = CarroActual.Comentario;
        return true;
    }

    // Método para poblar el documento con el tipo original.
    public bool PopulateDocumento()
    {
        // Keeps the document's existing type.
        return PopulateDocumentoBase(DataManager.Instance.documentoConsultado.IdTipoDocumento);
    }

    // Método para poblar el documento para eliminación, fijando el tipo en 16.
    public bool PopulateDocumentoEliminacion()
    {
        return PopulateDocumentoBase(16);
    }


    /// <summary>
    /// Side effects happen even when validation fails. The branch and comment are written to
    /// CarroActual, and CarroActual is published to DataManager.CarroActual and OTActual.ListaItem.
    /// An empty cart leaves CarroActual.Items holding its previous list.
    /// </summary>
    public bool ValidarDocumento()
    {
        bool esValido = true;
        warning = "";
        string comentarios = ComentarioLista.text;
        CarroActual.IdSucursal = DataManager.Instance.sucursalActual.id;
        CarroActual.Comentario = comentarios;

        if (ListaActual.Count > 0)
        {
            CarroActual.Items = ListaActual;
        }
        else
        {
            warning += "Debe haber al menos un item en el carro,";
            esValido = false;
        }

        DataManager.Instance.CarroActual = CarroActual;
        DataManager.Instance.OTActual.ListaItem = CarroActual;

        return esValido;
    }

    //Calcula la suma del total de servicios
    public decimal CalcularTotalServicios()
    {
        if (ListaActual == null || !ListaActual.Any())
        {
            Debug.LogWarning("La lista de ítems está vacía o no ha sido inicializada.");
            return 0;
        }

        decimal totalValorItemsServicio = ListaActual
            .Where(item => item.IdTipoItem == 2) // Filtrar solo los ítems de servicio
            .Sum(item => item.ValorTotal); // Sumar el campo 'ValorTotal'

        Debug.Log($"El total de servicios es: {totalValorItemsServicio}");
        return totalValorItemsServicio;
    }

    /// <summary>
    /// Counts service lines, not units. One service with Cantidad 3 counts as 1.
    /// </summary>
    public int ContarServicios()
    {
        if (ListaActual == null || !ListaActual.Any())
        {
            return 0;
        }

        int cantidadItemsServicio = ListaActual
            .Where(item => item.IdTipoItem == 2) // Filtrar solo los ítems de servicio
            .Count(); // Contar los ítems

        return cantidadItemsServicio;
    }

    /// <summary>
    /// Returns null after showing the warning, so callers must check for null.
    /// </summary>
    public ListaItem ObtenerListaActual()
    {
        if (ValidarDocumento())
        {
            return CarroActual;
        }
        else
        {
            // Finaliza la cadena warning con un carácter que indica que se trata de un error.
            warning = warning.TrimEnd(',') + ".";
            Modal.Raise(warning);
            return null;
        }
    }

    /// <summary>
    /// Builds an empty Paginacion (0 items, page 1) so that later paging starts from the first
    /// page.
    /// </summary>
    public void LimpiarDatosPaginacion()
    {
        // Reinicia la paginación a los valores por defecto y limpia la UI.
        paginacion = new Paginacion(0, elementosPorPagina, 1);
        paginaActualText.text = "0";
        TotalPaginasText.text = "0";
        totalElementosText.text = "0";
    }
}
