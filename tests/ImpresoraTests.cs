/*
 * Tests of the printing panel against a PDF printer. Each action that prints is wrapped in
 * Anfitrion.EsperarPdf, which returns the path of the PDF produced. That PDF is then checked with
 * command-line tools for its text, page size or barcode. Actions that build HTML or CSV report the
 * file through an "OpenURL: " line in their output, and Archivo turns that line into a path and
 * reads the file. The printer choice test runs two hosts over one data folder to check that the
 * choice survives a restart.
 */
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

// Panel de impresión (PrinterSelector) con la impresora PDF de CUPS.
public class ImpresoraTests
{
    /// <summary>
    /// Extracts the PDF text with its layout kept; the trailing "-" sends the text to standard
    /// output, where Proceso captures it.
    /// </summary>
    private static string Texto(string pdf) => Proceso("pdftotext", $"-layout \"{pdf}\" -");

    /// <summary>
    /// Starts a program, waits for it to end and returns everything it wrote to standard output.
    /// </summary>
    private static string Proceso(string programa, string argumentos)
    {
        var p = Process.Start(new ProcessStartInfo(programa, argumentos) { RedirectStandardOutput = true, UseShellExecute = false });
        // Standard output is read to the end before waiting, because a child blocked on a full
        // output pipe would never exit.
        string salida = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return salida;
    }

    // El código de barras de la etiqueta, leído de la página.
    private static string LeerCodigo(string pdf)
    {
        // Output base path in the temp folder, named after the PDF; with -singlefile, pdftoppm
        // adds the ".png" extension itself.
        string png = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(pdf));
        // Renders the page as a single PNG at 300 dpi.
        Proceso("pdftoppm", $"-r 300 -singlefile -png \"{pdf}\" \"{png}\"");
        using var imagen = new Bitmap(png + ".png");
        // Looks only for Code 39 and uses the slower, more thorough search; returns null when no
        // barcode is found.
        return new ZXing.BarcodeReader { Options = { PossibleFormats = new[] { ZXing.BarcodeFormat.CODE_39 }, TryHarder = true } }.Decode(imagen)?.Text;
    }

    private static string Archivo(string salida, string prefijo) =>
        File.ReadAllText(salida.Split('\n').Last(l => l.StartsWith("OpenURL: ")).Substring(prefijo.Length + "OpenURL: ".Length));

    [Fact]
    public void ImpresoraElegidaSeRecuerdaAlReabrirYTrasReiniciar()
    {
        string datos, otra;
        using (var h = new Anfitrion())
        {
            datos = h.Datos;
            // The dropdown options come back as JSON objects, one per printer, each with a "text"
            // field.
            string opciones = h.Ejecutar("PrinterSelector.printerDropdown.options");
            Assert.Contains("{\"text\":\"PDF\"}", opciones);
            // La impresora que no es la primera, que el panel elige por omisión.
            otra = h.Ejecutar("PrinterSelector.GetSelectedPrinter") == "PDF" ? "Etiquetas" : "PDF";
            // Splitting the options on '}' gives one piece per option, in order, so the index of
            // the piece that holds the target name is its dropdown index.
            h.Ejecutar($"PrinterSelector.printerDropdown.value = {opciones.Split('}').ToList().FindIndex(o => o.Contains($"\"{otra}\""))}");
            // Hiding and showing the panel again must keep the chosen printer, both in the
            // dropdown and in GetSelectedPrinter.
            Assert.Equal(otra + "\n" + otra, h.Ejecutar("PrinterSelector.gameObject.SetActive false", "PrinterSelector.gameObject.SetActive true", "PrinterSelector.printerDropdown", "PrinterSelector.GetSelectedPrinter"));
        }
        // A second host over the same data folder must restore the choice, so the choice has to be
        // kept in that folder.
        using (var h = new Anfitrion(datos: datos))
            Assert.Equal(otra, h.Ejecutar("PrinterSelector.GetSelectedPrinter"));
    }

    [Fact]
    public void EtiquetasDeDocumentoYDeProductoLlevanSuCodigo()
    {
        using var h = new Anfitrion();
        h.Ejecutar("CotizacionesHandler.SolicitarCotizaciones", "CotizacionesHandler.ColumnTransform.1.Seleccionar");
        // The voucher label for the selected quotation 301 must carry a Code 39 barcode that reads
        // back as "301".
        Assert.Equal("301", LeerCodigo(Anfitrion.EsperarPdf(() => h.Ejecutar("PrinterSelector.ImprimirVoucherEnCodigo"))));
        // The product label form for product 102 shows its code and description and enables its
        // print button.
        Assert.Equal("Cod: FIL-ACE-0451 , Desc: Filtro de aceite Bosch 0451\nactivo", h.Ejecutar("PrinterSelector.FormularioFlejeProducto 102", "PrinterSelector.Output_Text", "PrinterSelector.BotonImprimirFlejeProducto"));
        Assert.Equal("FIL-ACE-0451", LeerCodigo(Anfitrion.EsperarPdf(() => h.Ejecutar("PrinterSelector.ImprimirFlejeProducto"))));
    }

    [Fact]
    public void BoletaLlegaALaImpresoraYSuHtmlTieneElDocumento()
    {
        using var h = new Anfitrion();
        h.Ejecutar("CotizacionesHandler.SolicitarCotizaciones", "CotizacionesHandler.ColumnTransform.1.Seleccionar");
        Anfitrion.EsperarPdf(() => h.Ejecutar("PrinterSelector.PrintDocument"));
        // The log line names the printer that received the document.
        Assert.Contains("Log: Documento enviado a la impresora: PDF", h.Registro);
        // The HTML file must contain the document title and number, the issuer, the client rut, an
        // item description and the total.
        string html = Archivo(h.Ejecutar("PrinterSelector.GenerarHTMLDocumentoYAbrir"), "file:///");
        foreach (var parte in new[] { "Cotización <br /> Nº 301", "Taltevan Repuestos SpA", "12.345.678-5", "Filtro de aceite Bosch 0451", "$44.030" })
            Assert.Contains(parte, html);
    }

    [Fact]
    public void RetiroDeBodegaYRetiroDeEfectivoLleganALaImpresora()
    {
        using var h = new Anfitrion();
        h.Ejecutar("CotizacionesHandler.SolicitarCotizaciones", "CotizacionesHandler.ColumnTransform.1.Seleccionar");
        Anfitrion.EsperarPdf(() => h.Ejecutar("PrinterSelector.PrintRetiroDeBodega"));
        h.Ejecutar("DataManager.retiroIngresado = {\"Fecha\":\"2026-12-10T13:00:00\",\"Monto\":50000,\"NombreCajero\":\"Carla Muñoz\",\"Receptor\":\"Jorge Fuentes\"}");
        // Once a withdrawal is set, the withdrawal form shows its heading and its print button is
        // active.
        Assert.Equal(" Retiro de Efectivo \nactivo", h.Ejecutar("PrinterSelector.FormularioImprimirRetiro", "PrinterSelector.Output_Text", "PrinterSelector.BotonImprimirRetiro"));
        Anfitrion.EsperarPdf(() => h.Ejecutar("PrinterSelector.ImprimirRetiroEfectivo"));
        // Both prints must finish without any log entry that starts with "Error".
        Assert.DoesNotContain(h.Registro, r => r.StartsWith("Error"));
    }

    [Fact]
    public void OTSeImprimeEnA4YEnHtml()
    {
        using var h = new Anfitrion();
        h.Ejecutar("OTHandler.SolicitarOTPorId 1");
        Assert.Equal(" N° OT : 1001", h.Ejecutar("PrinterSelector.FormularioImprimirOT", "PrinterSelector.Output_Text"));
        string pdf = Anfitrion.EsperarPdf(() => h.Ejecutar("PrinterSelector.PrintOT"));
        // pdfinfo reports the page size in points, and the expected width and height match A4.
        Assert.Contains("595 x 841", Proceso("pdfinfo", $"\"{pdf}\""));
        string texto = Texto(pdf);
        foreach (var parte in new[] { "Orden de Trabajo - N° 1001", "KXLT45", "Toyota", "Carla Muñoz Rojas", "Cambio de aceite" })
            Assert.Contains(parte, texto);
        string html = Archivo(h.Ejecutar("PrinterSelector.PrintOTHTML"), "file:///");
        foreach (var parte in new[] { "KXLT45", "Pedro Salas Vera", "<strong>TOTAL GENERAL:</strong> $50.700" })
            Assert.Contains(parte, html.Replace(",", "."));
    }

    [Fact]
    public void CierreDeCajaImpresoYEnHtmlConSusTotales()
    {
        using var h = new Anfitrion();
        // Two payments of the day, one in cash and one by debit card, plus one cash withdrawal.
        h.Ejecutar("DataManager.importesDelDia = [{\"FechaHoraPago\":\"2026-12-10T10:05:00\",\"NumerosComprobante\":\"B-8802\",\"Efectivo\":11900,\"TotalPagado\":11900},{\"FechaHoraPago\":\"2026-12-10T11:30:00\",\"NumerosComprobante\":\"F-1501\",\"TarjetaDebito\":35700,\"TotalPagado\":35700}]",
            "DataManager.retirosDelDia = [{\"Fecha\":\"2026-12-10T13:00:00\",\"Monto\":5000,\"NombreCajero\":\"Carla Muñoz\"}]");
        Assert.Equal("Imprimir Cierre de Caja Caja 1 Centro", h.Ejecutar("PrinterSelector.FormularioCierreDeCaja", "PrinterSelector.Output_Text"));
        Anfitrion.EsperarPdf(() => h.Ejecutar("PrinterSelector.PrintCierreDeCaja"));
        string html = Archivo(h.Ejecutar("PrinterSelector.PrintCierreDeCajaHTML"), "file:///");
        // Expected totals: sales 11.900 + 35.700 = 47.600; cash 11.900 − 5.000 withdrawn = 6.900;
        // daily total 47.600 − 5.000 = 42.600.
        foreach (var parte in new[] { "B-8802", "Subtotal de Ventas: $47.600", "Total Efectivo - Retiros: $6.900", "Total Retiros: $5.000", "Total Diario: $42.600" })
            Assert.Contains(parte, html.Replace(",", "."));
    }

    [Fact]
    public void ReporteMensualYResumenPorCategoriaEnHtmlYCsv()
    {
        using var h = new Anfitrion();
        h.Ejecutar("DataManager.reporteMensualImpresion = {\"ventas\":[{\"Fecha\":\"2026-12-01\",\"Efectivo\":100000,\"TotalRecaudado\":100000},{\"Fecha\":\"2026-12-02\",\"TarjetaCredito\":50000,\"TotalRecaudado\":50000}],\"totalRetiros\":20000}",
            "DataManager.itemsVendidos = [{\"TipoItem\":1,\"Categoria\":1,\"Cantidad\":2,\"ValorTotal\":71400},{\"TipoItem\":1,\"Categoria\":2,\"Cantidad\":1,\"ValorTotal\":8330},{\"TipoItem\":2,\"Categoria\":1,\"Cantidad\":1,\"ValorTotal\":15000},{\"TipoItem\":3,\"Cantidad\":1,\"ValorTotal\":5000}]");
        // The monthly total is 100.000 + 50.000 = 150.000 collected minus 20.000 withdrawn, which
        // gives 130.000; the inline style is removed so the cell text can be matched.
        Assert.Contains("<td colspan='7'><strong>Total Mensual</strong></td><td>130", Archivo(h.Ejecutar("PrinterSelector.ImprimirReporteMensualHtml"), "file:///").Replace(" style='text-align:left;'", ""));
        // Line endings are normalized to CRLF, so the TOTALES row and the net row match however
        // the CSV ends its lines.
        Assert.Contains("TOTALES,100000,0,50000,0,0,0,150000\r\nTOTAL MENSUAL (menos retiros),,,,,,,130000", Archivo(h.Ejecutar("PrinterSelector.ImprimirReporteMensualExcel"), "file:///").Replace("\r", "").Replace("\n", "\r\n"));
        string html = Archivo(h.Ejecutar("PrinterSelector.GenerarResumenPorCategoriaHTML"), "file:///");
        // Category names are in upper case, "Ó" appears as the entity &#211;, and the general
        // total 71.400 + 8.330 + 15.000 + 5.000 = 99.730 is matched by its leading digits.
        foreach (var parte in new[] { "LUBRICANTES</td><td>2</td><td>71", "MANTENCI&#211;N</td><td>1</td><td>15", "Total General</th><td>99" })
            Assert.Contains(parte, html);
        string csv = Archivo(h.Ejecutar("PrinterSelector.GenerarResumenPorCategoriaExcel"), "file:///");
        // The item without a category is listed last, as "Sin categoría", with its own row number.
        foreach (var parte in new[] { "1,LUBRICANTES,2,71400", "2,FILTROS,1,8330", "3,MANTENCIÓN,1,15000", "4,Sin categoría,1,5000", ",TOTAL GENERAL,,99730" })
            Assert.Contains(parte, csv);
    }

    [Fact]
    public void PruebasDeImpresion()
    {
        using var h = new Anfitrion();
        // Test mode enables the plain-text test button and disables the voucher button.
        Assert.Equal("activo\ninactivo", h.Ejecutar("PrinterSelector.ModoDePrueba", "PrinterSelector.BotonImprimirPruebaTexto", "PrinterSelector.BotonImprimirVoucher"));
        Assert.Contains("PRUEBA DE IMPRESIÓN SEGURA", Texto(Anfitrion.EsperarPdf(() => h.Ejecutar("PrinterSelector.PrintTextoPlanoDefensivo"))));
        h.Ejecutar("PrinterSelector.PrintPruebaBasicaPorNotepad");
        // The basic print is expected to fail here and be logged as an error, but the text file it
        // prints from is still written to the data folder.
        Assert.Contains(h.Registro, r => r.StartsWith("Error: Error en impresión básica:"));
        Assert.True(File.Exists(Path.Combine(h.Datos, "prueba.txt")));
    }

    [Fact]
    public void FormulariosMuestranSuEncabezadoYSusBotones()
    {
        using var h = new Anfitrion();
        h.Ejecutar("CotizacionesHandler.SolicitarCotizaciones", "CotizacionesHandler.ColumnTransform.2.Seleccionar");
        // For a selected quotation, the voucher form shows its title with the number, enables the
        // label and warehouse buttons and disables the quotation button.
        Assert.Equal("Cotización N° Documento : 302\nactivo\nactivo\ninactivo", h.Ejecutar("PrinterSelector.FormularioImprimirVoucher", "PrinterSelector.Output_Text", "PrinterSelector.BotonImprimirVoucherEnCodigo", "PrinterSelector.BotonImprimirRetiroDeBodega", "PrinterSelector.BotonImprimirCotizacion"));
        // The payment receipt form enables its print and HTML buttons and disables the voucher
        // button.
        Assert.Equal("activo\nactivo\ninactivo", h.Ejecutar("PrinterSelector.FormularioImprimirComprobantePago", "PrinterSelector.BotonImprimirComprobantePago", "PrinterSelector.BotonImprimirComprobantePagoHTML", "PrinterSelector.BotonImprimirVoucher"));
        Assert.Equal("activo\nactivo\ninactivo", h.Ejecutar("PrinterSelector.FormularioImprimirReporteMensual", "PrinterSelector.BotonImprimirReporteMensualHTML", "PrinterSelector.BotonImprimirReporteMensualExcel", "PrinterSelector.BotonImprimirComprobantePago"));
    }
}
