/*
 * Lists the current branch's documents of type id 4 in paged rows with alternating colours,
 * filters them by name, number or RUT, and loads a chosen one into the header texts and the POS.
 * SolicitarCotizaciones shows a loading screen and asks ApiController for the data.
 * ActualizarListaCotizaciones then takes DataManager.documentos as the working list and lists it.
 * Listing builds a fresh Paginacion, and the page handlers, ActualizarPagina, SiguientePagina and
 * PaginaAnterior, rely on it already existing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CotizacionesHandler : MonoBehaviour
{

    [SerializeField]
    private TMP_Text TituloText;

    public GameEventSO OnCargaScreen;


    // Paleta de colores para dos tonos alternados (solo color, sin cambios de opacidad ni transiciones)
    public Color oddColor;  // Color para filas impares
    public Color evenColor; // Color para filas pares

    [Header("Textos Documento")]
    [Space]
    [SerializeField]

    private TMP_Text NumeroDocumentoText;

    [Header("Campos Receptor")]
    [Space]
    [SerializeField]
    private TMP_Text Rut_Text;

    [SerializeField]
    private TMP_Text NombreCliente_Text;

    [Header("Paginacion Voucher")]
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

    /// <summary>
    /// Stays null until InicializarPaginacion runs, so a listing must happen before any page button
    /// is used.
    /// </summary>
    private Paginacion paginacion;
    public FilaVoucher filaVoucher;
    public Transform ColumnTransform;


    [SerializeField]
    private int elementosPorPagina = 50;

    /// <summary>
    /// Either the DataManager list itself (the same reference, not a copy) or a new filtered list
    /// built by ToList.
    /// </summary>
    private List<Documento> documentosActuales = new List<Documento>();
    private Documento documentoConsultado = new Documento();

    public PosHandler POS;


    [Header("Inputs Busqueda")]
    [Space]
    public TMP_InputField searchNombre;   // Buscar tanto por emisor como por receptor
    public TMP_InputField searchNDocumento;
    public TMP_InputField searchNRut;  
    
    public GameObject BotonVoucher;
    public GameObject BotonModificarVoucher;
    public GameObject BotonCotizacion;
    public GameObject BotonAnularVoucher;


    /// <summary>
    /// Listeners are added on enable and removed on disable, so re-enabling the panel does not
    /// stack duplicate handlers.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }
    /// <summary>
    /// Disabling also resets the header texts, so a reopened panel shows "-" instead of the last
    /// loaded quotation.
    /// </summary>
    private void OnDisable()
    {
        // Desvincular eventos
        LimpiarTextos();
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarCotizaciones()
    {
        OnCargaScreen.Raise();
        // Only the request is made here; displaying the result goes through
        // ActualizarListaCotizaciones, which reads DataManager.documentos.
        ApiController.Instance.ObtenerDocumentosPorTipoYSucursal(DataManager.Instance.sucursalActual.id,4);
    }

    // Método para recargar la lista de cotizaciones desde ApiController
    public void ActualizarListaCotizaciones()
    {
        documentosActuales = DataManager.Instance.documentos;
        ListarCotizaciones();
    }
    
    public void ListarCotizaciones()
    {
        LimpiarLista();
        
        // An empty list still builds a zero-item pagination so the page and total texts refresh.
        // It returns before ActualizarPagina, so no rows are created.
        if (documentosActuales.Count == 0)
        {
            TituloText.text = $"{documentosActuales.Count} Cotizaciones encontrados.";
            InicializarPaginacion(0);
            ActualizarTextoPaginacion();
            return;
        }

        InicializarPaginacion(documentosActuales.Count);
        // ActualizarPagina clears the rows again and then draws the page, so a double clear here
        // is harmless.
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        LimpiarLista();

        if (documentosActuales.Count == 0)
        {
            TituloText.text = $"{documentosActuales.Count} Cotizaciones encontradas.";
            return;
        }else{
                    // A "." title marks a non-empty result; only empty results show a count.
                    TituloText.text = ".";
        }


        // Habilitar/Deshabilitar botones según la paginación
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        int inicio = paginacion.ObtenerIndiceInicio();
        int final = paginacion.ObtenerIndiceFinal();
        Debug.Log("Listar Cotizaciones");
        // The range [inicio, final) comes from Paginacion and indexes into documentosActuales.
        // position is the 1-based row number, but PopularDatosVoucher does not use it.
        for (int i = inicio; i < final; i++)
        {
            Documento doci = documentosActuales[i];
            FilaVoucher fv = Instantiate(filaVoucher, ColumnTransform);
            int position = i + 1;
            PopularDatosVoucher(position, fv, doci);
            // Parity uses the list index i, not the row's place on the page. With 50 per page,
            // each page starts on an even index and its first row gets evenColor. With 25 per
            // page, a page starting at index 25 would begin with oddColor.
            if (i % 2 == 0)
            {
                fv.Background.color = evenColor;  // Color para filas impares
            }
            else
            {
                fv.Background.color = oddColor;  // Color para filas pares
            }
        }
        ActualizarTextoPaginacion();
    }

    public void CargarCotizacion(int idVoucher)
    {

        // Storing the document in both DataManager slots lets other screens, such as the
        // cancellation screen that reads documentoConsultado, work on the same selection.
        documentoConsultado = DataManager.Instance.ObtenerDocumentoPorId(idVoucher);
        DataManager.Instance.documentoConsultado = documentoConsultado;
        DataManager.Instance.documentoParaImpresion = documentoConsultado;

        NumeroDocumentoText.text = documentoConsultado.NumeroDocumento.ToString()    ;
        NumeroDocumentoText.text = "N. Documento : "+ documentoConsultado.NumeroDocumento.ToString();
        Rut_Text.text = "Rut : " + documentoConsultado.RutReceptor;
        NombreCliente_Text.text = "Cliente : " + documentoConsultado.NombreReceptor;
        // The POS receives the quotation's item list so it can be edited or charged.
        POS.CargarListaCotizacion(documentoConsultado.ListaItem);

        // After loading, the voucher and modify actions are shown, and the quotation and cancel
        // actions are hidden.
        BotonVoucher.SetActive(true);
        BotonCotizacion.SetActive(false);
        BotonModificarVoucher.SetActive(true);
        BotonAnularVoucher.SetActive(false);
    }

    private void PopularDatosVoucher(int pos, FilaVoucher f, Documento o)
    {

        f.Numero.text = o.NumeroDocumento.ToString();
        // FechaEmision is nullable, and .Value requires it to be set for every listed document.
        f.Fecha.text = o.FechaEmision.Value.ToString("dd-MM-yyyy HH:mm");
        f.RutCliente.text = o.RutReceptor;
        f.NombreCliente.text = o.NombreReceptor;
        f.Vendedor.text = o.NombreVendedor;
        // "N0" with the es-ES culture gives thousands separated by dots and no decimals, so
        // 1234567 shows as "1.234.567".
        f.Total.text = o.Total.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
        f.SetId((int)o.Id);
    }

    private void ActualizarTextoPaginacion()
    {
        paginaActualText.text = paginacion.PaginaActual.ToString();
        TotalPaginasText.text = paginacion.TotalPaginas.ToString();
    }

    // Limpia las filas de la tabla (voucherables)
    public void LimpiarLista()
    {
        // Child 0 is kept and only the rows after it are removed. Destroy takes effect at the end
        // of the frame, so childCount does not shrink while the loop runs.
        if (ColumnTransform.childCount > 1)
        {
            for (int i = 1; i < ColumnTransform.childCount; i++)
            {
                Destroy(ColumnTransform.GetChild(i).gameObject);
            }
        }

    }



    // Avanza a la siguiente página
    public void SiguientePagina()
    {
        paginacion.SiguientePagina();
        ActualizarPagina();
    }

    // Retrocede una página
    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    // Inicializar con un total dinámico
    public void InicializarPaginacion(int total)
    {
        // A new Paginacion is built on every listing, filtered ones included, so the previous page
        // position is discarded.
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    public void LimpiarTextos()
    {

        // Resetear textos del Encabezado documento
        NumeroDocumentoText.text = "-";

        // Resetear textos del Encabezado receptor
        Rut_Text.text = "-";
        NombreCliente_Text.text = "-";
    }


    /// <summary>
    /// Each filter is ignored when blank, and all non-blank ones must match together. Name and RUT
    /// match case-insensitively against either the emitter or the receiver. The number filter is a
    /// substring of the number's digits, so "12" matches 112 and 1203. Filtering always starts from
    /// DataManager.documentos, so a broader search widens the results again instead of narrowing
    /// the last result.
    /// </summary>
    public void AplicarFiltrosVoucher()
    {
        // Convertir los textos ingresados a minúscula para búsquedas case-insensitive
        string filtroNombre = searchNombre.text.Trim().ToLower();
        string filtroNDocumento = searchNDocumento.text.Trim();
        string filtroNRut = searchNRut.text.Trim().ToLower();
        
        // Filtrar la lista actual según los criterios:
        var resultado = DataManager.Instance.documentos
            .Where(doc =>
                // Si se ingresó textoNombre, comprobar en doc.NombreEmisor o doc.NombreReceptor
                (string.IsNullOrEmpty(filtroNombre) ||
                 (doc.NombreEmisor != null && doc.NombreEmisor.ToLower().Contains(filtroNombre)) ||
                 (doc.NombreReceptor != null && doc.NombreReceptor.ToLower().Contains(filtroNombre))
                ) &&
    
                // Si se ingresó NDocumento, comprobar doc.NumeroDocumento contenga ese valor
                (string.IsNullOrEmpty(filtroNDocumento) ||
                 doc.NumeroDocumento.ToString().Contains(filtroNDocumento)
                ) &&
    
                // Si se ingresó textoRut, comprobar en doc.RutEmisor o doc.RutReceptor
                (string.IsNullOrEmpty(filtroNRut) ||
                 (doc.RutEmisor != null && doc.RutEmisor.ToLower().Contains(filtroNRut)) ||
                 (doc.RutReceptor != null && doc.RutReceptor.ToLower().Contains(filtroNRut))
                )
            )
            .ToList();
        
        // Actualizar la lista que muestra la paginación
        documentosActuales = resultado;
        
        // Refrescar la UI
        ListarCotizaciones();
    }
    
    // Método para limpiar filtros de UI
    public void LimpiarFiltrosVoucher()
    {
        // Limpiar campos de texto
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";
     
        // Restaurar lista original
        documentosActuales = DataManager.Instance.documentos;
        
        // Refrescar la UI
        ListarCotizaciones();
    }

}
