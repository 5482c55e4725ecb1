/*
 * Integration tests for the quotation list, the document list and voiding. Each test builds a
 * fresh Anfitrion whose Ejecutar runs named commands; the assertions expect it to return their
 * outputs joined with newlines. Quotations are loaded with SolicitarCotizaciones before any
 * filtering, paging or selection, because those commands work on the list held in DataManager.
 * Some tests read or overwrite DataManager.Instance between commands, for example the consulted
 * document, the credentials or the server address.
 */
using System.Linq;
using Newtonsoft.Json;
using Xunit;

// Cotizaciones, documentos y anulación, contra el servidor de la empresa.
public class DocumentosTests
{
    /// <summary>
    /// Expected row text of quotation 301: number, an empty type column, date, rut, client, seller,
    /// and the total with thousands separators.
    /// </summary>
    private const string Cotizacion301 = "301 |  | 03-12-2026 09:05 | 12.345.678-5 | Ana Pérez González | Carla Muñoz | 44.030";
    private const string Cotizacion302 = "302 |  | 04-12-2026 16:20 | 77.888.999-0 | Transportes del Maule Ltda. | Jorge Fuentes | 23.800";

    [Fact]
    public void CotizacionesDeLaSucursalEnPaginasConColoresAlternados()
    {
        // Each test builds its own host and disposes it at the end, so state from one test does
        // not reach the next.
        using var h = new Anfitrion();
        Assert.Equal(Cotizacion301 + "\n" + Cotizacion302, h.Ejecutar("CotizacionesHandler.SolicitarCotizaciones", "CotizacionesHandler.ColumnTransform"));
        // Rows 1 and 2 must differ in background color, which checks the alternation without
        // fixing the actual colors.
        Assert.NotEqual(h.Ejecutar("CotizacionesHandler.ColumnTransform.1.Background.color"), h.Ejecutar("CotizacionesHandler.ColumnTransform.2.Background.color"));
        h.Ejecutar("CotizacionesHandler.elementosPorPagina = 1", "CotizacionesHandler.ListarCotizaciones");
        // With one item per page and two quotations, the list shows only 301, on page 1 of 2.
        Assert.Equal(Cotizacion301 + "\n1\n2", h.Ejecutar("CotizacionesHandler.ColumnTransform", "CotizacionesHandler.paginaActualText", "CotizacionesHandler.TotalPaginasText"));
        // Calling SiguientePagina twice still lands on 302, so a step past the last page keeps the
        // page at 2.
        Assert.Equal(Cotizacion302, h.Ejecutar("CotizacionesHandler.SiguientePagina", "CotizacionesHandler.SiguientePagina", "CotizacionesHandler.ColumnTransform"));
        // In the same way, two steps back stop at page 1.
        Assert.Equal(Cotizacion301, h.Ejecutar("CotizacionesHandler.PaginaAnterior", "CotizacionesHandler.PaginaAnterior", "CotizacionesHandler.ColumnTransform"));
    }

    [Fact]
    public void FiltrosDeCotizacionesPorNombreNumeroYRut()
    {
        using var h = new Anfitrion();
        h.Ejecutar("CotizacionesHandler.SolicitarCotizaciones");
        // The name filter matches "MAULE" against a mixed-case client name, so the comparison
        // ignores case.
        Assert.Equal(Cotizacion302, h.Ejecutar("CotizacionesHandler.searchNombre.text = MAULE", "CotizacionesHandler.AplicarFiltrosVoucher", "CotizacionesHandler.ColumnTransform"));
        // The number filter adds to the name filter that is still set, and no quotation satisfies
        // both, so the title reports zero results.
        Assert.Equal("0 Cotizaciones encontrados.", h.Ejecutar("CotizacionesHandler.searchNDocumento.text = 301", "CotizacionesHandler.AplicarFiltrosVoucher", "CotizacionesHandler.TituloText"));
        // Clearing the name and entering a rut prefix leaves only the quotation whose rut starts
        // with it.
        Assert.Equal(Cotizacion301, h.Ejecutar("CotizacionesHandler.searchNombre.text = ", "CotizacionesHandler.searchNRut.text = 12.345", "CotizacionesHandler.AplicarFiltrosVoucher", "CotizacionesHandler.ColumnTransform"));
        Assert.Equal(Cotizacion301 + "\n" + Cotizacion302 + "\n", h.Ejecutar("CotizacionesHandler.LimpiarFiltrosVoucher", "CotizacionesHandler.ColumnTransform", "CotizacionesHandler.searchNRut") + "\n");
    }

    [Fact]
    public void CotizacionElegidaSeCargaEnLaCaja()
    {
        using var h = new Anfitrion();
        h.Ejecutar("CotizacionesHandler.SolicitarCotizaciones", "CotizacionesHandler.ColumnTransform.2.Seleccionar");
        Assert.Equal("N. Documento : 302\nRut : 77.888.999-0\nCliente : Transportes del Maule Ltda.", h.Ejecutar("CotizacionesHandler.NumeroDocumentoText", "CotizacionesHandler.Rut_Text", "CotizacionesHandler.NombreCliente_Text"));
        // Selecting a quotation loads its single service line, its comment and its total into the
        // cash register cart.
        Assert.Equal("S | 203 | Alineación y balanceo | 23.800 | 1 | 23.800 | 0 | 0\nFlota\n23.800", h.Ejecutar("PosHandler.ItemsTransform", "PosHandler.ComentarioLista", "PosHandler.TotalText"));
        Assert.Equal(302, DataManager.Instance.documentoParaImpresion.NumeroDocumento);
    }

    [Fact]
    public void VoucherModificadoSeGuardaYUnaCopiaViejaSeRechaza()
    {
        using var h = new Anfitrion();
        h.Ejecutar("CotizacionesHandler.SolicitarCotizaciones", "CotizacionesHandler.ColumnTransform.1.Seleccionar");
        // Snapshot of the consulted document before saving; it is restored later to act as a
        // second register holding an outdated copy.
        string copiaVieja = JsonConvert.SerializeObject(DataManager.Instance.documentoConsultado);
        h.Ejecutar("PosHandler.ItemsTransform.2.botonIncrementar.onClick.Invoke", "PosHandler.ModificarVoucher");
        // Raising the quantity of item 2 and saving makes the reloaded first row end in 52.360
        // instead of 44.030.
        Assert.EndsWith("| 52.360", h.Ejecutar("CotizacionesHandler.SolicitarCotizaciones", "CotizacionesHandler.ColumnTransform").Split('\n')[0]);
        // The saved item list goes to version 2, and the later stale-copy check depends on that
        // version number.
        Assert.Equal(2, DataManager.Instance.documentos.First(d => d.NumeroDocumento == 301).ListaItem.Version);

        // Otra caja que cargó la cotización antes del guardado.
        h.Ejecutar("DataManager.documentoConsultado = " + copiaVieja);
        // Saving with the restored copy is refused with a modal, because its version no longer
        // matches the stored one.
        Assert.Equal("Modal: El carro fue modificado por otro usuario. Vuelva a cargarlo.", h.Ejecutar("PosHandler.ModificarVoucher"));
    }

    [Fact]
    public void VoucherAnuladoQuedaConTipo16()
    {
        using var h = new Anfitrion();
        h.Ejecutar("CotizacionesHandler.SolicitarCotizaciones", "CotizacionesHandler.ColumnTransform.2.Seleccionar", "PosHandler.AnularVoucher");
        // Voiding keeps the document number and changes the document type to 16.
        Assert.Equal((302, 16), (DataManager.Instance.documentoConsultado.NumeroDocumento, DataManager.Instance.documentoConsultado.IdTipoDocumento));
        // A voided quotation no longer appears in the quotation list, which leaves only 301.
        Assert.Equal(Cotizacion301, h.Ejecutar("CotizacionesHandler.SolicitarCotizaciones", "CotizacionesHandler.ColumnTransform"));
    }

    [Fact]
    public void DocumentosConSuTipoFiltrosPaginasYSeleccion()
    {
        using var h = new Anfitrion();
        const string factura = "1501 | Factura | 01-12-2026 10:15 | 77.888.999-0 | Transportes del Maule Ltda. | Carla Muñoz | 35.700";
        const string boleta = "8802 | Boleta | 02-12-2026 12:40 | 12.345.678-5 | Ana Pérez González | Jorge Fuentes | 11.900";
        Assert.Equal(factura + "\n" + boleta, h.Ejecutar("DocumentosHandler.SolicitarDocumentos", "DocumentosHandler.ColumnTransform"));
        // The internal-code filter "ace-5w" picks the invoice, whose items carry that code in
        // upper case.
        Assert.Equal(factura, h.Ejecutar("DocumentosHandler.searchCodInterno.text = ace-5w", "DocumentosHandler.AplicarFiltrosVoucher", "DocumentosHandler.ColumnTransform"));
        Assert.Equal(boleta, h.Ejecutar("DocumentosHandler.searchCodInterno.text = ", "DocumentosHandler.searchNDocumento.text = 880", "DocumentosHandler.AplicarFiltrosVoucher", "DocumentosHandler.ColumnTransform"));
        // Selecting the only visible row raises the row selection event with argument 2.
        Assert.Equal("Evento: FilaDocumento.SeleccionarVoucher 2", h.Ejecutar("DocumentosHandler.ColumnTransform.1.Seleccionar"));
        h.Ejecutar("DocumentosHandler.elementosPorPagina = 1", "DocumentosHandler.LimpiarFiltrosVoucher");
        // With the filters cleared and one item per page, clicking the next-page button goes to
        // page 2, which holds the ticket.
        Assert.Equal(boleta + "\n2", h.Ejecutar("DocumentosHandler.botonPaginaSiguiente.onClick.Invoke", "DocumentosHandler.ColumnTransform", "DocumentosHandler.paginaActualText"));
    }

    [Fact]
    public void AnulacionPideCredencialesYMotivoYAnulaElPago()
    {
        using var h = new Anfitrion();
        // Sets the consulted document from JSON that has only the fields the voiding panel shows.
        h.Ejecutar("DataManager.documentoConsultado = {\"Id\":1,\"NumeroDocumento\":1501,\"NombreReceptor\":\"Transportes del Maule Ltda.\"}");
        Assert.Equal("Carla Muñoz\nTransportes del Maule Ltda.\n1501", h.Ejecutar("Anulacion.PopularAnulacion", "Anulacion.NombreCajero", "Anulacion.Cliente", "Anulacion.NDocumento"));
        // Requesting a void without a reason stops at validation, before any admin step.
        Assert.Equal("Modal: Revisar los siguientes valores :  Debe ingresar el motivo de la Anulacion.", h.Ejecutar("Anulacion.SolicitarAnulacion"));
        Assert.Equal("Evento: ModalAdmin (Anulacion)", h.Ejecutar("Anulacion.MotivoAnulacion_field.Contenido.text = Monto errado", "Anulacion.SolicitarAnulacion"));
        Assert.Equal("Evento: OnPagoAnulado", h.Ejecutar("Anulacion.AnularPago"));
        // A second attempt to void the same payment is refused.
        Assert.Equal("Modal: El pago ya fue anulado.", h.Ejecutar("Anulacion.AnularPago"));
        // With the credentials cleared, populating the panel shows the credentials modal.
        Assert.Equal("Modal: Debe contar con credenciales para solicitar anulacion.", h.Ejecutar("DataManager.Credenciales = null", "Anulacion.PopularAnulacion"));
    }

    [Fact]
    public void ServidorCaidoMuestraElModal()
    {
        using var h = new Anfitrion();
        // Port 1 on the loopback address is not expected to accept connections, so the request
        // fails and the connection modal appears.
        h.Ejecutar("ApiController.urlServidor = http://127.0.0.1:1/");
        Assert.StartsWith("Modal: No fue posible conectar con el servidor", h.Ejecutar("CotizacionesHandler.SolicitarCotizaciones"));
    }
}
