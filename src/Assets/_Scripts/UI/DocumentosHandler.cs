using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DocumentosHandler : MonoBehaviour
{
    [SerializeField]
    private TMP_Text TituloText;

    public GameEventSO OnCargaScreen;

    // Paleta de colores alternados para filas
    public Color oddColor;  // Color para filas impares
    public Color evenColor; // Color para filas pares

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

    private Paginacion paginacion;
    public FilaDocumento filaDocumento;
    public Transform ColumnTransform;

    [SerializeField]
    private int elementosPorPagina = 50;

    private List<Documento> documentosActuales = new List<Documento>();
    private Documento documentoConsultado = new Documento();

    // Inputs para búsqueda
    [Header("Inputs Busqueda")]
    [Space]
    public TMP_InputField searchNombre;     // Filtra por nombre emisor o receptor
    public TMP_InputField searchNDocumento;   // Filtra por número de documento
    public TMP_InputField searchNRut;         // Filtra por RUT emisor o receptor
    public TMP_InputField searchCodInterno;

    /// <summary>
    /// Paired with OnDisable so reopening the screen does not add a second page-change listener.
    /// </summary>
    private void OnEnable()
    {
        botonPaginaSiguiente.onClick.AddListener(SiguientePagina);
        botonPaginaAnterior.onClick.AddListener(PaginaAnterior);
    }

    private void OnDisable()
    {
        // Desvincular eventos
        botonPaginaSiguiente.onClick.RemoveListener(SiguientePagina);
        botonPaginaAnterior.onClick.RemoveListener(PaginaAnterior);
    }

    public void SolicitarDocumentos()
    {
        OnCargaScreen.Raise();
        // Pedimos los documentos filtrados por los tipos 1 y 2
        ApiController.Instance.ObtenerDocumentosPorTipos(DataManager.Instance.sucursalActual.id, new List<int> { 1,2});

    }

    // Método para recargar la lista de documentos desde ApiController
    public void ActualizarListaDocumentos()
    {
        // Se asume que DataManager.Instance.documentos ya ha sido actualizado con los datos filtrados
        documentosActuales = DataManager.Instance.documentos;
        ListarDocumentos();
    }

    public void ListarDocumentos()
    {
        LimpiarLista();
        
        // With no results, pagination is still rebuilt with zero items so the page counters show
        // the empty state.
        if (documentosActuales.Count == 0)
        {
            TituloText.text = $"{documentosActuales.Count} Documentos encontrados.";
            InicializarPaginacion(0);
            ActualizarTextoPaginacion();
            return;
        }

        // A new Paginacion is built for every new list, so the page position does not carry over
        // from the previous list or filter.
        InicializarPaginacion(documentosActuales.Count);
        ActualizarPagina();
    }

    public void ActualizarPagina()
    {
        LimpiarLista();

        // Guards the page buttons too, which call this method directly.
        if (documentosActuales.Count == 0)
        {
            TituloText.text = $"{documentosActuales.Count} Documentos encontradas.";
            return;
        }
        else
        {
            TituloText.text = ".";
        }

        // Habilitar/Deshabilitar botones según la paginación
        botonPaginaAnterior.interactable = !paginacion.EsPrimeraPagina();
        botonPaginaSiguiente.interactable = !paginacion.EsUltimaPagina();

        // The end index is exclusive, as the loop uses i < final.
        int inicio = paginacion.ObtenerIndiceInicio();
        int final = paginacion.ObtenerIndiceFinal();
        Debug.Log("Listar Documentos");
        for (int i = inicio; i < final; i++)
        {
            Documento doci = documentosActuales[i];
            FilaDocumento fd = Instantiate(filaDocumento, ColumnTransform);
            // One-based global row number: i = 0 gives position 1.
            int position = i + 1;
            PopularDatosVoucher(position, fd, doci);
            // Parity uses the zero-based global index, so i = 0, 2, 4 (rows 1, 3, 5 on screen) get
            // evenColor. With 50 items per page, every page starts with the same color.
            if (i % 2 == 0)
            {
                fd.Background.color = evenColor;  // Color para filas impares
            }
            else
            {
                fd.Background.color = oddColor;   // Color para filas pares
            }
        }
        ActualizarTextoPaginacion();
    }

    private void PopularDatosVoucher(int pos, FilaDocumento f, Documento o)
    {

        f.Numero.text = o.NumeroDocumento.ToString();
        // Ids not listed in TipoDocumentoParser are shown as "Desconocido".
        f.Tipo.text = TipoDocumentoParser.ObtenerNombreTipoDocumento(o.IdTipoDocumento);
        // FechaEmision.Value throws if the date is null, so every listed document must have an
        // issue date.
        f.Fecha.text = o.FechaEmision.Value.ToString("dd-MM-yyyy HH:mm");
        f.RutCliente.text = o.RutReceptor;
        f.NombreCliente.text = o.NombreReceptor;
        f.Vendedor.text = o.NombreVendedor;
        // "N0" with es-ES groups thousands with a period and shows no decimals: 1234567 becomes
        // "1.234.567".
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
        // Child 0 is always kept; only children from index 1 on are removed. Destroy is deferred
        // until the end of the frame, so childCount does not shrink during the loop and every
        // index stays valid.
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

    // Retrocede a la página anterior
    public void PaginaAnterior()
    {
        paginacion.PaginaAnterior();
        ActualizarPagina();
    }

    // Inicializa la paginación con el total de documentos
    public void InicializarPaginacion(int total)
    {
        paginacion = new Paginacion(total, elementosPorPagina, 1);
        totalElementosText.text = total.ToString();
    }

    // Aplica los filtros de búsqueda (nombre, número de documento, RUT y código interno) a la lista actual
    public void AplicarFiltrosVoucher()
    {
        // Convertir inputs a minúscula para búsquedas case-insensitive
        string filtroNombre = searchNombre.text.Trim().ToLower();
        // Not lowered because it is compared with the document number as digits. The match is a
        // substring: "12" matches 112 and 1203.
        string filtroNDocumento = searchNDocumento.text.Trim();
        string filtroNRut = searchNRut.text.Trim().ToLower();
        string filtroCodInterno = searchCodInterno.text.Trim().ToLower();
        
        // Filtrar la lista actual según los criterios:
        var resultado = DataManager.Instance.documentos
            .Where(doc =>
                // Si se ingresó filtroNombre, buscar en doc.NombreEmisor o doc.NombreReceptor
                (string.IsNullOrEmpty(filtroNombre) ||
                 (doc.NombreEmisor != null && doc.NombreEmisor.ToLower().Contains(filtroNombre)) ||
                 (doc.NombreReceptor != null && doc.NombreReceptor.ToLower().Contains(filtroNombre))
                ) &&
                // Si se ingresó filtroNDocumento, comprobar doc.NumeroDocumento contenga ese valor
                (string.IsNullOrEmpty(filtroNDocumento) ||
                 doc.NumeroDocumento.ToString().Contains(filtroNDocumento)
                ) &&
                // Si se ingresó filtroNRut, comprobar en doc.RutEmisor o doc.RutReceptor
                (string.IsNullOrEmpty(filtroNRut) ||
                 (doc.RutEmisor != null && doc.RutEmisor.ToLower().Contains(filtroNRut)) ||
                 (doc.RutReceptor != null && doc.RutReceptor.ToLower().Contains(filtroNRut))
                ) &&
                
                (string.IsNullOrEmpty(filtroCodInterno) ||
                (doc.ListaItem.Items != null && 
                doc.ListaItem.Items.Any(i => 
                !string.IsNullOrEmpty(i.CodigoInterno) && 
                i.CodigoInterno.ToLower().Contains(filtroCodInterno)
                ))))
            .ToList();
            
        // Actualizar la lista que se muestra en la UI
        documentosActuales = resultado;
        
        // Refrescar la UI
        ListarDocumentos();
    }
    
    // Método para limpiar filtros de búsqueda y restaurar la lista original
    public void LimpiarFiltrosVoucher()
    {
        // Limpiar campos de texto
        searchNombre.text = "";
        searchNDocumento.text = "";
        searchNRut.text = "";
        searchCodInterno.text = "";
        
        // Restaurar lista original
        documentosActuales = DataManager.Instance.documentos;
        
        // Refrescar la UI
        ListarDocumentos();
    }
    
    /// <summary>
    /// Nested inside DocumentosHandler, so outside code refers to it as
    /// DocumentosHandler.TipoDocumentoParser.
    /// </summary>
    public static class TipoDocumentoParser
    {
        public static string ObtenerNombreTipoDocumento(int idTipoDocumento)
        {
            // Ids 9 to 12, and any id not listed, return "Desconocido".
            switch (idTipoDocumento)
            {
                case 1: return "Factura";
                case 2: return "Boleta";
                case 3: return "Guía de despacho";
                case 4: return "Cotización";
                case 5: return "Voucher - Venta de Sala";
                case 6: return "Comprobante de pago";
                case 7: return "Factura de Compra Guardada";
                case 8: return "Factura de Compra Ingresada";
                case 13: return "Voucher - Orden de trabajo";
                case 14: return "Nota de Credito";
                case 15: return "Reserva de Stock";
                case 16: return "Voucher Anulado";
                default: return "Desconocido";
            }
        }
    }
}
