/*
 * Tests of the work-order screen. OTHandler holds the order header and state, ClienteOTHandler and
 * VehiculoHandler hold the client and vehicle fields, CarroOTHandler holds products and services,
 * and ServicioOperadorHandler pairs each service unit with an operator. An order is either built
 * field by field through the commands in OTNueva or loaded from the server with SolicitarOTPorId.
 * Saving, closing and voucher creation all go through OTHandler, and their results are checked
 * both on screen and in DataManager.Instance. GuardarOT validates in a fixed order, and the
 * missing-parts test follows that order one field at a time.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Xunit;

// Órdenes de trabajo de la tablet: OTHandler, CarroOTHandler y sus ayudantes.
public class OTTests
{
    /// <summary>
    /// Commands that fill every part of a new order except the operator assignment; they are
    /// grouped in the order GuardarOT checks them, so longer prefixes of the array pass one check
    /// after another.
    /// </summary>
    private static readonly string[] OTNueva =
    {
        "OTHandler.Solicitante_field.Contenido.text = Ana Pérez", "OTHandler.Comentario_field.Contenido.text = Cambio de aceite",
        "ClienteOTHandler.RutCliente.text = 12.345.678-5", "ClienteOTHandler.NombreCliente.text = Ana Pérez González",
        "VehiculoHandler.Patente.text = kxlt45", "VehiculoHandler.Kilometraje.text = 61000",
        "CarroOTHandler.AgregarItemProducto 101 1", "CarroOTHandler.AgregarItemServicio 201",
    };

    [Fact]
    public void NuevaOTTieneElFormularioLimpioYAlUsuarioComoSupervisor()
    {
        using var h = new Anfitrion();
        h.Ejecutar(OTNueva);
        // NuevaOTE clears the filled form, puts the current user in upper case as supervisor,
        // marks the title as unsaved and sets the state to Abierta.
        Assert.Equal("CARLA MUÑOZ ROJAS\n\n\nCAMBIOS SIN GUARDAR\nAbierta", h.Ejecutar("OTHandler.NuevaOTE", "OTHandler.Supervisor_Text", "OTHandler.Solicitante_field.Contenido", "VehiculoHandler.Patente", "OTHandler.TituloText", "OTHandler.EstadoOT"));
        // Both carts and the operator list are emptied as well.
        Assert.Equal("", h.Ejecutar("CarroOTHandler.ItemsTransform", "CarroOTHandler.ItemsTransformServicios", "ServicioOperadorHandler.OperadoresText"));
    }

    [Fact]
    public void CadaParteFaltanteDeLaOTSeRechazaConSuModal()
    {
        using var h = new Anfitrion();
        // Local helper, so each step shows only the modal that its own save attempt produced.
        string Guardar() => h.Ejecutar("OTHandler.GuardarOT");
        Assert.Equal("Modal: Revisar los siguientes valores :  Debe el ingresar Solicitante y Guardar OT.", Guardar());
        h.Ejecutar(OTNueva[0]);
        Assert.Equal("Modal: Revisar los siguientes valores :  Debe el ingresar Comentario o motivo del Ingreso y Guardar OT.", Guardar());
        h.Ejecutar(OTNueva[1]);
        Assert.Equal("Modal: Revisar los siguientes valores :  Debe ingresar datos del cliente, y Guardar OT.", Guardar());
        h.Ejecutar(OTNueva[2], OTNueva[3]);
        Assert.Equal("Modal: Revisar los siguientes valores :  Debe ingresar datos del Vehiculo y Guardar OT.", Guardar());
        h.Ejecutar(OTNueva.Skip(4).ToArray());
        // With every field filled in, the last check requires an operator on the service.
        Assert.Equal("Modal: Revisar los siguientes valores :  debe asociar Operadores a servicios y Guardar OT.", Guardar());
    }

    [Fact]
    public void OTNuevaSeGuardaConSuNumeroYSeRecargaCompleta()
    {
        using var h = new Anfitrion();
        h.Ejecutar(OTNueva);
        // Un cliente nuevo queda registrado con los datos de la OT.
        h.Ejecutar("ClienteOTHandler.RutCliente.text = 11.111.111-1", "ClienteOTHandler.ComunaCliente.text = Maipú", "ClienteOTHandler.CiudadCliente.text = Santiago", "ServicioOperadorHandler.AsignarOperador 201 9", "OTHandler.GuardarOT");
        // The saved order gets number 1004, the unsaved mark clears, the print button becomes
        // active and the plate is stored in upper case.
        Assert.Equal("1004\n\nactivo\nKXLT45\nAna Pérez González\nMaipú\nSantiago", h.Ejecutar("OTHandler.NumeroText", "OTHandler.TituloText", "OTHandler.BotonImprimirOT", "VehiculoHandler.Patente", "ClienteOTHandler.NombreCliente", "ClienteOTHandler.ComunaCliente", "ClienteOTHandler.CiudadCliente"));
        Assert.Equal("Cambio de aceite : Pedro Salas Vera", h.Ejecutar("ServicioOperadorHandler.OperadoresText"));
        // The estimated time comes from the single assigned service: 45.
        Assert.Equal(45, DataManager.Instance.OTActual.TiempoEstimado);
        // A first save creates version 1 of both the order and its cart.
        Assert.Equal((1, 1), (DataManager.Instance.ordenConsultada.VersionOrdenTrabajo, DataManager.Instance.ordenConsultada.Carro.Version));

        // Guardada de nuevo: se actualiza la misma OT y suben sus versiones.
        h.Ejecutar("CarroOTHandler.ItemsTransform.1.botonIncrementar.onClick.Invoke", "OTHandler.GuardarOT");
        // Saving again keeps number 1004, and the product line shows 2 × 35.700 = 71.400.
        Assert.Equal("1004\n71.400", h.Ejecutar("OTHandler.NumeroText", "CarroOTHandler.ItemsTransform.1.Valor"));
        // The update raises both versions to 2.
        Assert.Equal((2, 2), (DataManager.Instance.ordenConsultada.VersionOrdenTrabajo, DataManager.Instance.ordenConsultada.Carro.Version));
    }

    [Fact]
    public void OTConsultadaLlenaTodasSusPartesYQuedaListaParaImprimir()
    {
        using var h = new Anfitrion();
        h.Ejecutar("OTHandler.SolicitarOTPorId 2");
        // Loading order 2 fills the header and state and enables printing.
        Assert.Equal("1002\nLuis Tapia\nRuido en frenos\nJORGE FUENTES SOTO\nAbierta\nactivo",
            h.Ejecutar("OTHandler.NumeroText", "OTHandler.Solicitante_field.Contenido", "OTHandler.Comentario_field.Contenido", "OTHandler.Supervisor_Text", "OTHandler.EstadoOT", "OTHandler.BotonImprimirOT"));
        // The vehicle and client panels are filled from the same loaded order.
        Assert.Equal("HGTR12\n150300\nTransportes del Maule Ltda.\nEmpresa\nflota@tmaule.cl", h.Ejecutar("VehiculoHandler.Patente", "VehiculoHandler.Kilometraje", "ClienteOTHandler.NombreCliente", "ClienteOTHandler.TipoCliente", "ClienteOTHandler.EmailCliente"));
        Assert.Equal("S | 203 | Alineación y balanceo | 23.800 | 1 | 23.800 | 0 | 0\nAlineación : Jorge Fuentes Soto", h.Ejecutar("CarroOTHandler.ItemsTransformServicios", "ServicioOperadorHandler.OperadoresText"));
        // An unknown id ends in the not-found modal.
        Assert.Equal("Modal: Orden de trabajo no encontrada.", h.Ejecutar("OTHandler.SolicitarOTPorId 99"));
    }

    [Fact]
    public void OTCerradaQuedaBloqueadaYSePideAdminParaEditarla()
    {
        using var h = new Anfitrion();
        h.Ejecutar("OTHandler.SolicitarOTPorId 3");
        // A closed order shows Editar, hides Guardar, makes the form read-only and locks the
        // remove buttons of its service rows.
        Assert.Equal("Cerrada\nactivo\ninactivo\nFalse\nFalse\nbloqueado", h.Ejecutar("OTHandler.EstadoOT", "OTHandler.BotonEditarOT", "OTHandler.BotonGuardarOT", "VehiculoHandler.Patente.interactable", "OTHandler.Solicitante_field.Contenido.interactable", "CarroOTHandler.ItemsTransformServicios.1.botonRemover"));
        Assert.Equal("Modal: No es posible modificar la los items de una OT Cerrada.", h.Ejecutar("CarroOTHandler.AgregarItemServicio 201"));
        // Editing a locked order needs an admin, requested through the admin modal event.
        Assert.Equal("Evento: ModalAdmin (OTHandler)", h.Ejecutar("OTHandler.SolicitarAdminParaEditarOTBloqueda"));
    }

    [Fact]
    public void CerrarLaOTRevisaLosKilometrosYLaGuardaCerrada()
    {
        using var h = new Anfitrion();
        h.Ejecutar("OTHandler.SolicitarOTPorId 1");
        // An exit mileage of 60000 is rejected when the state is switched to closed, and the
        // dropdown falls back to "En proceso".
        Assert.Equal("Modal: Revisar los siguientes valores :  Revise el kilometraje de salida y luego Guarde OT.\nEn proceso",
            h.Ejecutar("VehiculoHandler.KilometrajeSalida.text = 60000", "OTHandler.EstadoOT.value = 2", "OTHandler.EstadoOT"));
        // With 60150, the same switch succeeds.
        h.Ejecutar("VehiculoHandler.KilometrajeSalida.text = 60150", "OTHandler.EstadoOT.value = 2");
        // Once the order is closed, the voucher button appears and the cart rows are locked.
        Assert.Equal("Cerrada\nactivo\nbloqueado", h.Ejecutar("OTHandler.EstadoOT", "OTHandler.BotonCrearVoucher", "CarroOTHandler.ItemsTransform.1.botonIncrementar"));
        // Dropdown value 2 is stored as state id 3 together with the exit mileage, and an exit
        // date is set.
        Assert.Equal((3, 60150), (DataManager.Instance.ordenConsultada.IdEstadoOT, DataManager.Instance.ordenConsultada.KilometrajeSalida));
        Assert.NotNull(DataManager.Instance.ordenConsultada.FechaSalida);
    }

    [Fact]
    public void CerrarUnaOTSinItemsSeRechaza()
    {
        using var h = new Anfitrion();
        // Removing the only service of order 2 leaves the cart empty, so the removal itself
        // already warns about the empty cart.
        h.Ejecutar("OTHandler.SolicitarOTPorId 2", "CarroOTHandler.ItemsTransformServicios.1.botonRemover.onClick.Invoke", "VehiculoHandler.KilometrajeSalida.text = 150400");
        // Closing then fails on the empty cart, and the state falls back.
        Assert.Equal("Modal: Debe haber al menos un item en el carro.\nModal: Revisar los siguientes valores :  Debe ingresar Productos o Servicios y Guardar OT.\nEn proceso",
            h.Ejecutar("OTHandler.EstadoOT.value = 2", "OTHandler.EstadoOT"));
    }

    [Fact]
    public void CarroDeLaOTSeparaProductosYServiciosYAvisaAlPanelDeOperadores()
    {
        using var h = new Anfitrion();
        h.Ejecutar("CarroOTHandler.AgregarItemProducto 101 1", "CarroOTHandler.AgregarItemServicio 201", "CarroOTHandler.AgregarItemExtraNoRegistrado 5000 Retiro",
            "ServicioOperadorHandler.AsignarOperador 201 9");
        // Products and the extra charge go to ItemsTransform, while the service goes to
        // ItemsTransformServicios; the total is 35.700 + 15.000 + 5.000 = 55.700, and the net is
        // 55.700 / 1.19 ≈ 46.807.
        Assert.Equal("P | ACE-5W30-4L | Aceite sintético 5W30 bidón 4  | 35.700 | 1 | 35.700 | 0 | 0\nE |  | Retiro | 5.000 | 1 | 5.000 | 0 | 0\n2\n55.700\n46.807",
            h.Ejecutar("CarroOTHandler.ItemsTransform", "CarroOTHandler.totalElementosTextServiciosYProductos", "CarroOTHandler.TotalText", "CarroOTHandler.NetoText"));
        h.Ejecutar("CarroOTHandler.ItemsTransformServicios.1.botonIncrementar.onClick.Invoke");
        // Raising the service quantity to 2 adds a second operator line with the operator already
        // assigned.
        Assert.Equal("Cambio de aceite : Pedro Salas Vera\nCambio de aceite : Pedro Salas Vera", h.Ejecutar("ServicioOperadorHandler.OperadoresText"));
        // The estimated total is 45 per unit × 2 units = 90.
        Assert.Equal(90, h.Escena.Componente<ServicioOperadorHandler>().GetTotalEstimado());
        h.Ejecutar("CarroOTHandler.ItemsTransformServicios.1.botonDecrementar.onClick.Invoke");
        // Lowering the quantity again removes the extra line.
        Assert.Equal("Cambio de aceite : Pedro Salas Vera", h.Ejecutar("ServicioOperadorHandler.OperadoresText"));
        h.Ejecutar("DataManager.servicioParaDescuento = {\"Id\":201}", "CarroOTHandler.AplicarDescuentoServicio 2");
        // Discount 2 on service 201 takes 15.000 down to 12.000.
        Assert.Equal("12.000", h.Ejecutar("CarroOTHandler.ItemsTransformServicios.1.Valor"));
        h.Ejecutar("CarroOTHandler.ItemsTransformServicios.1.botonRemover.onClick.Invoke");
        // Removing the service also clears its operators, and the total falls to 35.700 + 5.000 =
        // 40.700.
        Assert.Equal("\n\n40.700", "\n" + h.Ejecutar("ServicioOperadorHandler.OperadoresText", "CarroOTHandler.TotalText"));

        // El servicio 101 tiene el mismo código que el producto 101: cada descuento se aplica y se quita solo en su tipo.
        string Valores() => h.Ejecutar("CarroOTHandler.ItemsTransform.1.Valor", "CarroOTHandler.ItemsTransformServicios.1.Valor");
        h.Ejecutar("CarroOTHandler.AgregarItemServicio 101", "DataManager.productoParaDescuento = {\"Id\":101}", "CarroOTHandler.AplicarDescuentoProducto 1",
            "DataManager.servicioParaDescuento = {\"Id\":101}", "CarroOTHandler.AplicarDescuentoServicio 2");
        // Product discount 1 takes 35.700 to 32.130, and service discount 2 takes 20.000 to
        // 16.000.
        Assert.Equal("32.130\n16.000", Valores());
        // Removing the product discount restores only the product line.
        Assert.Equal("35.700\n16.000", h.Ejecutar("CarroOTHandler.QuitarDescuentoProducto") + Valores());
        // Removing the service discount restores only the service line.
        Assert.Equal("32.130\n20.000", h.Ejecutar("CarroOTHandler.AplicarDescuentoProducto 1", "CarroOTHandler.QuitarDescuentoServicio") + Valores());
    }

    [Fact]
    public void VoucherDeOTCerradaSeCreaEnElServidorYSeInscribeEnLaOT()
    {
        using var h = new Anfitrion();
        h.Ejecutar("OTHandler.SolicitarOTPorId 1");
        // A voucher requires the order to be saved as closed first.
        Assert.Equal("Modal: Debe cambiar el estado de OT a Cerrado y guardar cambios antes generar voucher.", h.Ejecutar("OTHandler.GenerarVoucher"));
        h.Ejecutar("VehiculoHandler.KilometrajeSalida.text = 60150", "OTHandler.EstadoOT.value = 2", "OTHandler.GenerarVoucher");
        var voucher = DataManager.Instance.documentoConsultado;
        // The voucher is created as document type 13 with the order total, the client rut and the
        // supervisor as seller.
        Assert.Equal((13, 50700m, "12.345.678-5", "Carla Muñoz Rojas"), (voucher.IdTipoDocumento, voucher.Total, voucher.RutReceptor, voucher.NombreVendedor));
        // The order stores the new voucher's id in its document number field.
        Assert.Equal(voucher.Id, DataManager.Instance.ordenConsultada.NumeroDocumento);
        // The view button becomes active and raises the VerDocumento event with the voucher id.
        Assert.Equal("activo\nEvento: VerDocumento " + voucher.Id, h.Ejecutar("OTHandler.verDocumento", "OTHandler.VerDocumentoButton"));
    }

    [Fact]
    public void PageUpYPageDownRecorrenLasOTConsultadas()
    {
        using var h = new Anfitrion();
        var datos = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText("datos.json"));
        // Loads the orders from datos.json into the consulted list, so paging has three orders to
        // step through.
        h.Ejecutar("DataManager.ordenesConsultadas = " + datos["ordenes"].ToString(Formatting.None), "OTHandler.SolicitarOTPorId 1");
        Assert.Equal("1002\nHGTR12", h.Ejecutar("tecla PageDown", "OTHandler.NumeroText", "VehiculoHandler.Patente"));
        // At the last order, the next button is hidden and the previous button is shown.
        Assert.Equal("1003\nactivo\ninactivo", h.Ejecutar("tecla PageDown", "OTHandler.NumeroText", "OTHandler.BotonAnteriorOT", "OTHandler.BotonSiguienteOT"));
        // PageDown at the last order stays on it.
        Assert.Equal("1003", h.Ejecutar("tecla PageDown", "OTHandler.NumeroText"));
        Assert.Equal("1002", h.Ejecutar("tecla PageUp", "OTHandler.NumeroText"));
    }

    [Fact]
    public void TabPasaAlSiguienteInputDelFormulario()
    {
        using var h = new Anfitrion();
        // Tab from the requester field moves focus to the comment field.
        h.Ejecutar("OTHandler.Solicitante_field.Contenido.ActivateInputField", "tecla Tab");
        Assert.Equal("True", h.Ejecutar("OTHandler.Comentario_field.Contenido.isFocused"));
        h.Ejecutar("OTHandler.Comentario_Salida_field.Contenido.ActivateInputField", "tecla Tab");
        // Tab from the exit comment field jumps to the rut field in the client panel.
        Assert.Equal("True", h.Ejecutar("ClienteOTHandler.RutCliente.isFocused"));
        h.Ejecutar("VehiculoHandler.ProximoServicio.ActivateInputField", "tecla Tab");
        // Tab from the last vehicle field wraps back to the first field of the order.
        Assert.Equal("True", h.Ejecutar("OTHandler.Solicitante_field.Contenido.isFocused"));
    }
}
