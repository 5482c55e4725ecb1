/*
 * Tests of the cash register cart, the confirmation modal, the persistent log and DocumentoMapper.
 * Items enter through the Agregar commands, and the tests read back total, net, VAT and discounts
 * as text after each change. The expected amounts follow net = total / 1.19 and VAT = total − net.
 * The last tests check that the confirmation modal runs its callbacks, that errors and exceptions
 * reach crash_log.txt in the host's data folder, and what the mapper copies.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Caja (PosHandler), modal de confirmación, log persistente y DocumentoMapper.
public class PosTests
{
    [Fact]
    public void CargoExtraMuestraTotalNetoEIvaYSuFila()
    {
        using var h = new Anfitrion();
        string salida = h.Ejecutar("PosHandler.AgregarItemExtraNoRegistrado 11900 Lavado", "PosHandler.TotalText", "PosHandler.NetoText", "PosHandler.IVAText", "PosHandler.ItemsTransform");
        // 11.900 / 1.19 = 10.000 net and 11.900 − 10.000 = 1.900 VAT; the extra charge row has
        // type E and no code.
        Assert.Equal("11.900\n10.000\n1.900\nE |  | Lavado | 11.900 | 1 | 11.900 | 0 | 0", salida);
    }

    [Fact]
    public void CarroConProductoYServicioSeEditaDesdeSusFilas()
    {
        using var h = new Anfitrion();
        // Adding the same service code a second time raises the existing row's quantity to 2
        // instead of adding a new row.
        h.Ejecutar("PosHandler.AgregarItemProducto 102 1", "PosHandler.AgregarItemServicio 201", "PosHandler.AgregarItemServicio 201");
        Assert.Equal("P | FIL-ACE-0451 | Filtro de aceite Bosch 0451 | 8.330 | 1 | 8.330 | 0 | 0\nS | 201 | Cambio de aceite y filtro | 15.000 | 2 | 30.000 | 0 | 0",
            h.Ejecutar("PosHandler.ItemsTransform"));
        // + no pasa del stock (3) y - no baja de 1.
        for (int i = 0; i < 4; i++) h.Ejecutar("PosHandler.ItemsTransform.1.botonIncrementar.onClick.Invoke");
        Assert.Equal("3", h.Ejecutar("PosHandler.ItemsTransform.1.cantidad"));
        for (int i = 0; i < 3; i++) h.Ejecutar("PosHandler.ItemsTransform.1.botonDecrementar.onClick.Invoke");
        Assert.Equal("1", h.Ejecutar("PosHandler.ItemsTransform.1.cantidad"));
        h.Ejecutar("PosHandler.ItemsTransform.2.botonRemover.onClick.Invoke");
        // After the service is removed, only the 8.330 product remains: net 8.330 / 1.19 = 7.000
        // and VAT 1.330.
        Assert.Equal("8.330\n7.000\n1.330", h.Ejecutar("PosHandler.TotalText", "PosHandler.NetoText", "PosHandler.IVAText"));
    }

    [Fact]
    public void ProductosQueNoSePuedenAgregarMuestranSuModal()
    {
        using var h = new Anfitrion();
        // Product 104 has price 0 and product 101 is refused by the transit rule; neither adds a
        // row.
        Assert.Equal("Modal: No se puden agregar productos con Precio 0", h.Ejecutar("PosHandler.AgregarItemProducto 104 1"));
        Assert.Equal("Modal: No se puden agregar productos en TRANSITO", h.Ejecutar("PosHandler.AgregarItemProducto 101 3"));
        Assert.Equal("", h.Ejecutar("PosHandler.AgregarItemProducto 103 2"));
        // A second request for 2 units of product 103 exceeds its stock.
        Assert.Equal("Modal: Stock Insuficiente", h.Ejecutar("PosHandler.AgregarItemProducto 103 2"));
        // Only the accepted row for product 103 remains.
        Assert.Single(h.Ejecutar("PosHandler.ItemsTransform").Split('\n'));
    }

    [Fact]
    public void ExentoRestaLosDescuentosDelNeto()
    {
        using var h = new Anfitrion();
        h.Ejecutar("PosHandler.AgregarItemProducto 101 1", "DataManager.productoParaDescuento = {\"Id\":101}", "PosHandler.AplicarDescuentoProducto 1", "PosHandler.AgregarDescuentoExtraEnValor 1000");
        // Afecto: neto + IVA = total, ya con el descuento extra.
        Assert.Equal("31.130\n26.160\n4.970\n4.570", h.Ejecutar("PosHandler.TotalText", "PosHandler.NetoText", "PosHandler.IVAText", "PosHandler.TotalDescuentosText"));
        // Exento: sin IVA, y el descuento del producto, ya en su valor, no se resta otra vez.
        Assert.Equal("26.000\n26.000\n0", h.Ejecutar("PosHandler.TipoAfecto.value = 1", "PosHandler.TotalText", "PosHandler.NetoText", "PosHandler.IVAText"));
    }

    [Fact]
    public void MasDeCincuentaItemsSePaginan()
    {
        using var h = new Anfitrion();
        // Adds 51 extra charges with amounts 1 to 51.
        h.Ejecutar(Enumerable.Range(1, 51).Select(i => $"PosHandler.AgregarItemExtraNoRegistrado {i} Cargo {i}").ToArray());
        // At 50 rows per page, 51 items need 2 pages.
        Assert.Equal("51\n2", h.Ejecutar("PosHandler.totalElementosText", "PosHandler.TotalPaginasText"));
        Assert.Equal(50, h.Ejecutar("PosHandler.ItemsTransform").Split('\n').Length);
        Assert.Equal("E |  | Cargo 51 | 51 | 1 | 51 | 0 | 0", h.Ejecutar("PosHandler.botonPaginaSiguiente.onClick.Invoke", "PosHandler.ItemsTransform"));
        // Another click past the last page produces an error output.
        Assert.StartsWith("Error", h.Ejecutar("PosHandler.botonPaginaSiguiente.onClick.Invoke"));
    }

    [Fact]
    public void SucursalPlazaYColorDeLaSucursal()
    {
        // Hosts built with 18 and with 20 get different header colors; the first also shows its
        // SUCURSAL and PLAZA texts.
        using (var h = new Anfitrion(18))
            Assert.Equal("SUCURSAL : Taltevan Centro\nPLAZA : Talca\n{\"r\":0.2,\"g\":0.5,\"b\":0.9,\"a\":1.0}", h.Ejecutar("PosHandler.SucursalActual", "PosHandler.PlazaActual", "PosHandler.imagen.color"));
        using (var h = new Anfitrion(20))
            Assert.Equal("{\"r\":0.9,\"g\":0.5,\"b\":0.2,\"a\":1.0}", h.Ejecutar("PosHandler.imagen.color"));
    }

    [Fact]
    public void DescuentosActivosAdicionalYEnValorSeAplicanYQuitan()
    {
        using var h = new Anfitrion();
        // El servicio 101 tiene el mismo código que el producto 101: cada descuento se aplica y se quita solo en su tipo.
        string Valores() => h.Ejecutar("PosHandler.ItemsTransform.1.Valor", "PosHandler.ItemsTransform.2.Valor");
        h.Ejecutar("PosHandler.AgregarItemProducto 101 1", "PosHandler.AgregarItemServicio 101",
            "DataManager.productoParaDescuento = {\"Id\":101}", "PosHandler.AplicarDescuentoProducto 1",
            "DataManager.servicioParaDescuento = {\"Id\":101}", "PosHandler.AplicarDescuentoServicio 2");
        // Total 32.130 + 16.000 = 48.130; discounts 3.570 + 4.000 = 7.570.
        Assert.Equal("48.130\n7.570\n32.130\n16.000", h.Ejecutar("PosHandler.TotalText", "PosHandler.TotalDescuentosText") + "\n" + Valores());
        Assert.Equal("35.700\n16.000", h.Ejecutar("PosHandler.QuitarDescuentoProducto") + Valores());
        Assert.Equal("32.130\n20.000", h.Ejecutar("PosHandler.AplicarDescuentoProducto 1", "PosHandler.QuitarDescuentoServicio") + Valores());
        h.Ejecutar("PosHandler.QuitarDescuentoProducto", "PosHandler.AgregarDescuentoAdicional 10");
        // Without the product discount the cart is 55.700, and a 10% additional discount takes
        // 5.570 off, leaving 50.130.
        Assert.Equal("50.130\n5.570", h.Ejecutar("PosHandler.TotalText", "PosHandler.TotalDescuentosText"));
        Assert.Equal("55.700\n0", h.Ejecutar("PosHandler.QuitarDescuentoAdicional", "PosHandler.TotalText", "PosHandler.TotalDescuentosText"));
        // An unknown discount id returns the not-found message.
        Assert.Contains("El descuento no se encontró", h.Ejecutar("PosHandler.AplicarDescuentoProducto 99"));
    }

    [Fact]
    public void GenerarDocumentoExigeItemsYGuardaElCarro()
    {
        using var h = new Anfitrion();
        // Both document types refuse an empty cart.
        Assert.Equal("Modal: Debe haber al menos un item en el carro.", h.Ejecutar("PosHandler.GenerarVoucher"));
        Assert.Equal("Modal: Debe haber al menos un item en el carro.", h.Ejecutar("PosHandler.GenerarCotizacion"));
        Assert.Equal("Evento: ModalAltaCotizacionCarro", h.Ejecutar("PosHandler.AgregarItemServicio 202", "PosHandler.ComentarioLista.text = Urgente", "PosHandler.GenerarCotizacion"));
        Assert.Equal("Evento: ModalAltaVoucherCarro", h.Ejecutar("PosHandler.GenerarVoucher"));
        // Generating a document stores the cart's comment and items in DataManager.CarroActual.
        Assert.Equal("Urgente", DataManager.Instance.CarroActual.Comentario);
        Assert.Equal(202, DataManager.Instance.CarroActual.Items.Single().Codigo);
    }

    [Fact]
    public void VaciarYLimpiarCarroDejanTodoEnBlanco()
    {
        using var h = new Anfitrion();
        foreach (var metodo in new[] { "VaciarCarro", "LimpiarCarro" })
        {
            // Each method runs the same sequence and must clear the rows, totals, comment and the
            // list.
            h.Ejecutar("PosHandler.AgregarItemServicio 202", "PosHandler.ComentarioLista.text = x", "PosHandler." + metodo);
            Assert.Equal("", h.Ejecutar("PosHandler.ItemsTransform", "PosHandler.TotalText", "PosHandler.ComentarioLista"));
            Assert.Empty(h.Escena.Componente<PosHandler>().ListaActual);
        }
    }

    [Fact]
    public void ModalDeConfirmacionCorreLaAccionYSeCierra()
    {
        using var h = new Anfitrion();
        // Opened without any setup, the modal shows its default question.
        Assert.Equal("¿Estás seguro que deseas continuar?", h.Ejecutar("ModalConfirmacionUI.gameObject.SetActive true", "ModalConfirmacionUI.mensajeTexto"));
        // Accepting runs the accept action and hides the modal; cancelling does the same with the
        // cancel action.
        Assert.Equal("Confirmado\ninactivo", h.Ejecutar("ModalConfirmacionUI.botonAceptar.onClick.Invoke", "ModalConfirmacionUI.gameObject"));
        Assert.Equal("Cancelado\ninactivo", h.Ejecutar("ModalConfirmacionUI.gameObject.SetActive true", "ModalConfirmacionUI.botonCancelar.onClick.Invoke", "ModalConfirmacionUI.gameObject"));
    }

    [Fact]
    public void LogPersistenteGuardaErroresYExcepciones()
    {
        using var h = new Anfitrion();
        // The log file must hold the session header, this error and the exception raised by the
        // unknown discount, but not the plain info message.
        Debug.LogError("falla de prueba");
        Debug.Log("solo informativo");
        h.Ejecutar("PosHandler.AplicarDescuentoServicio 99");
        string log = File.ReadAllText(Path.Combine(h.Datos, "crash_log.txt"));
        Assert.Contains("== INICIO DE SESIÓN", log);
        Assert.Contains("Error: falla de prueba", log);
        Assert.Contains("Exception: System.Exception: El descuento no se encontró.", log);
        Assert.DoesNotContain("solo informativo", log);
    }

    [Fact]
    public void MapperCopiaElDocumentoParaModificarlo()
    {
        using var h = new Anfitrion();
        h.Ejecutar("CotizacionesHandler.SolicitarCotizaciones");
        var doc = DataManager.Instance.documentos.First();
        doc.TotalDescuentos = null;
        // TotalDescuentos is set to null first, so the mapper's handling of a missing value shows
        // up as 0.
        var vm = DocumentoMapper.ConvertirADocumentoViewModel(doc);
        Assert.Equal((doc.Id, doc.RutReceptor, doc.NombreVendedor, doc.Total, doc.IdTipoDocumento, 0m), (vm.Id, vm.RutReceptor, vm.NombreVendedor, vm.Total, vm.IdTipoDocumento, vm.TotalDescuentos));
        // The item list is shared by reference rather than copied.
        Assert.Same(doc.ListaItem, vm.ListaItem);
    }
}
