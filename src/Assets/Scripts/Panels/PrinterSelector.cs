/*
 * Lets a Unity panel pick an installed Windows printer and turns the data held in
 * DataManager.Instance into printed or browser-printed documents: barcode labels, sale documents,
 * cash-register closings, warehouse and cash withdrawals, work orders, and monthly or per-category
 * sales reports. Start calls LoadPrinters, which fills the dropdown and restores the printer saved
 * in PlayerPrefs, and each method that builds a PrintDocument first checks that selectedPrinter is
 * set and valid. The Formulario* methods hide all buttons and then show the ones for one kind of
 * document. The spooler methods attach a PrintPage handler that draws one page by hand, moving a
 * running Y cursor down block by block. The HTML and CSV variants write a file under
 * Application.persistentDataPath and hand it to the operating system with Application.OpenURL,
 * while shared helpers wrap text by character count or by measured width, format amounts and map
 * numeric ids to labels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing; // Para ÍMPRIMIR a través del print spooler
using System.Globalization;
using System.IO;              // Para File.WriteAllText, etc.
using System.Linq;
using System.Text;
using TMPro; // <-- TMP Dropdown
using UnityEngine;
using UnityEngine.UI;
using Font = System.Drawing.Font;
using FontStyle = System.Drawing.FontStyle;

public class PrinterSelector : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key under which OnPrinterSelected stores the chosen printer name and
    /// LoadLastSelectedPrinter reads it back; changing the key string makes a previously saved
    /// choice unreachable, and the panel falls back to the first installed printer.
    /// </summary>
    private const string PrinterPrefKey = "LastSelectedPrinter"; // Clave para guardar la impresora seleccionada
    /// <summary>
    /// Its option texts are the printer names themselves. OnPrinterSelected copies the text of the
    /// chosen option into selectedPrinter, so the options must stay equal to
    /// PrinterSettings.InstalledPrinters entries for PrinterSettings.PrinterName to find the
    /// device.
    /// </summary>
    [SerializeField] private TMP_Dropdown printerDropdown; // Selección de impresora - DROPDOWN
    /// <summary>
    /// Status line of the panel: the Formulario* and Set*Header methods write a short summary of
    /// what is about to be printed here, and leave it unchanged when their data is missing.
    /// </summary>
    [SerializeField] private TMP_Text Output_Text;         // Para mostrar el texto HTML o confirmaciones
    
    /// <summary>
    /// Name of the target printer for every PrintDocument job. It is null until LoadPrinters or the
    /// dropdown sets it, and the print methods log an error and return while it is null or empty.
    /// </summary>
    string selectedPrinter; // Almacena la impresora seleccionada

    /// <summary>
    /// Botones holds the buttons that DesactivarBotones hides in bulk; the individual button fields
    /// below are the ones each form switches back on afterwards.
    /// </summary>
    [Header("Botones")]
    [Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonImprimirFlejeProducto;
    [SerializeField] private GameObject BotonImprimirVoucher;
    [SerializeField] private GameObject BotonImprimirVoucherEnCodigo;
    [SerializeField] private GameObject BotonImprimirOT;
    [SerializeField] private GameObject BotonImprimirOTWeb;
    [SerializeField] private GameObject BotonImprimirRetiroDeBodega;
    [SerializeField] private GameObject BotonImprimirPruebaLogo;
    [SerializeField] private GameObject BotonImprimirPruebaTexto;
    [SerializeField] private GameObject BotonImprimirCierreDeCaja;
    [SerializeField] private GameObject BotonImprimirCierreDeCajaWeb;
    [SerializeField] private GameObject BotonImprimirCotizacion;
    [SerializeField] private GameObject BotonImprimirRetiro;
    [SerializeField] private GameObject BotonImprimirComprobantePago;
    [SerializeField] private GameObject BotonImprimirComprobantePagoHTML;
    [SerializeField] private GameObject BotonImprimirVoucherHTML;
    [SerializeField] private GameObject BotonImprimirCotizacionHTML;
    [SerializeField] private GameObject BotonImprimirReporteMensualHTML;
    [SerializeField] private GameObject BotonImprimirReporteMensualExcel;
    /// <summary>
    /// Event channel used to show a message to the user when SetOTHeader or SetRetiroHeader finds
    /// no loaded data.
    /// </summary>
    public GameEventStringSO Modal;
    /// <summary>
    /// Set by FormularioFlejeProducto and read later by ImprimirFlejeProducto, so the label button
    /// prints whichever product was last loaded into the form; it is null when the id lookup found
    /// nothing.
    /// </summary>
    private Producto ProductoSeleccionado;  // Para el Fleje de Producto

    [SerializeField] private string logoPath = "Assets/Resources/Logo.png"; // Ruta del logo

    // Ancho del papel térmico en caracteres (ej. 40, 48, etc. según tu impresora)
    [SerializeField] private int maxCharsPerLine = 40; 

    /// <summary>
    /// Runs once after the first OnEnable, so the printer list is built and the saved printer
    /// restored before any print button can be pressed.
    /// </summary>
    private void Start()
    {
        // Cargar impresoras disponibles
        LoadPrinters();
    }

    /// <summary>
    /// Hides each non-null entry of Botones. Callers turn their buttons on only after this call;
    /// calling it afterwards would hide them again.
    /// </summary>
    public void DesactivarBotones(){
        foreach(GameObject boton in Botones){
            if(boton != null){
                boton.SetActive(false);
            }
        }
    }

    private void OnEnable()
    {
        // Unity calls OnEnable before Start on the first activation, so at that moment the
        // dropdown still holds only its serialized options and the saved printer may not be found;
        // later activations search the list LoadPrinters built. The panel reopens with only the
        // voucher button visible.
        DesactivarBotones();
        BotonImprimirVoucher.SetActive(true);
        // Cargar la última impresora seleccionada si existe
        LoadLastSelectedPrinter();
    }

    /// <summary>
    /// Se llama cuando se cambia la selección en el Dropdown
    /// </summary>
    private void OnPrinterSelected(int index)
    {
        // Stores the option text rather than the index, so the choice still matches after printers
        // are added or removed and the list order changes. Save writes PlayerPrefs to disk at once
        // instead of waiting for the application to quit.
        selectedPrinter = printerDropdown.options[index].text;
        Debug.Log("Impresora seleccionada: " + selectedPrinter);

        // Guardar la selección en PlayerPrefs
        PlayerPrefs.SetString(PrinterPrefKey, selectedPrinter);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Carga la última impresora seleccionada desde PlayerPrefs
    /// </summary>
    private void LoadLastSelectedPrinter()
    {
        // Restores the saved printer only if an option has exactly the same text; otherwise
        // selectedPrinter keeps its current value, for example the first installed printer chosen
        // in LoadPrinters. Setting printerDropdown.value raises onValueChanged when the index
        // changes, which re-saves the same name once the listener is attached.
        if (PlayerPrefs.HasKey(PrinterPrefKey))
        {
            string lastSelectedPrinter = PlayerPrefs.GetString(PrinterPrefKey);

            // Buscar la impresora en la lista del Dropdown
            int index = printerDropdown.options.FindIndex(option => option.text == lastSelectedPrinter);

            if (index != -1)
            {
                printerDropdown.value = index;
                printerDropdown.RefreshShownValue();
                selectedPrinter = lastSelectedPrinter;
                Debug.Log($"Impresora cargada desde PlayerPrefs: {lastSelectedPrinter}");
            }
            else
            {
                Debug.LogWarning("La impresora guardada no está disponible.");
            }
        }
        else
        {
            Debug.Log("No se encontró una impresora guardada.");
        }
    }


    // ----------------------------------------------------------------------
    // Funciones de alto nivel (Productos, OT, etc.)
    // ----------------------------------------------------------------------
    public void PrintOT()
    {
        // 1) Chequeo de datos
        if (DataManager.Instance.OTActual == null)
        {   
            Debug.LogError("Sin datos de OT.");
            return;
        }
        // 2) Llamamos a tu función que arma e imprime TODO
        //    -> PrintAltaOrdenDeTrabajo
        PrintAltaOrdenDeTrabajo(DataManager.Instance.OTActual);
    }

    /// <summary>
    /// Both work-order entry points proceed only when OTActual exists; the order number itself is
    /// read from ordenConsultada inside the HTML and spooler builders.
    /// </summary>
    public void PrintOTHTML()
    {
        // 1) Chequeo de datos
        if (DataManager.Instance.OTActual == null)
        {   
            Debug.LogError("Sin datos de OT.");
            return;
        }
        GenerarHTMLOrdenTrabajoYAbrir(DataManager.Instance.OTActual);
    }

    /// <summary>
    /// Each Formulario* method writes its header first, then hides every button and shows the
    /// options for that document kind; the voucher form offers spooler, barcode, HTML and
    /// warehouse-withdrawal printing.
    /// </summary>
    public void FormularioImprimirVoucher()
    {
        SetDocumentHeader();
        DesactivarBotones();
        BotonImprimirVoucher.SetActive(true);
        BotonImprimirVoucherEnCodigo.SetActive(true);
        BotonImprimirVoucherHTML.SetActive(true);
        BotonImprimirRetiroDeBodega.SetActive(true);
    }

    /// <summary>
    /// Payment receipt form: same header as the voucher, with spooler and HTML printing plus the
    /// warehouse withdrawal slip.
    /// </summary>
    public void FormularioImprimirComprobantePago()
    {
        SetDocumentHeader();
        DesactivarBotones();
        BotonImprimirComprobantePago.SetActive(true);
        BotonImprimirComprobantePagoHTML.SetActive(true);
        BotonImprimirRetiroDeBodega.SetActive(true);
    }
    /// <summary>
    /// Quotation form, with spooler and HTML printing but no warehouse withdrawal option.
    /// </summary>
    public void FormularioImprimirCotizacion()
    {
        SetDocumentHeader();
        DesactivarBotones();
        BotonImprimirCotizacion.SetActive(true);
        BotonImprimirCotizacionHTML.SetActive(true);
    }

    /// <summary>
    /// Work-order form. SetOTHeader raises the Modal message instead of writing the header when no
    /// OT is loaded, but the buttons below are shown either way.
    /// </summary>
    public void FormularioImprimirOT()
    {
        SetOTHeader();
        DesactivarBotones();
        BotonImprimirOT.SetActive(true);
        BotonImprimirOTWeb.SetActive(true);
        BotonImprimirRetiroDeBodega.SetActive(true);
    }
    /// <summary>
    /// The monthly report form writes no header; it only exposes the HTML and CSV exports.
    /// </summary>
    public void FormularioImprimirReporteMensual()
    {
        DesactivarBotones();
        BotonImprimirReporteMensualHTML.SetActive(true);
        BotonImprimirReporteMensualExcel.SetActive(true);
    }
    public void FormularioImprimirRetiro(){
        SetRetiroHeader();
        DesactivarBotones();
        BotonImprimirRetiro.SetActive(true);
    }
    /// <summary>
    /// Writes a fixed caption when a withdrawal is loaded; otherwise raises Modal and leaves the
    /// previous text in Output_Text.
    /// </summary>
    public void SetRetiroHeader(){
        if (DataManager.Instance.retiroIngresado != null){
            Output_Text.text = " Retiro de Efectivo ";
        }else{
            Modal.Raise("Retiro no econtrado");
        }
    }
    /// <summary>
    /// Passes the current withdrawal straight to PrintRetiroDeEfectivo, which reads its fields
    /// while the page is drawn.
    /// </summary>
    public void ImprimirRetiroEfectivo(){
        PrintRetiroDeEfectivo(DataManager.Instance.retiroIngresado);
    }    

    /// <summary>
    /// Shows only the label button, looks the product up by id and previews its code and
    /// description. When the lookup returns null the status text is left unchanged and
    /// ImprimirFlejeProducto later does nothing.
    /// </summary>
    public void FormularioFlejeProducto(int _id)
    {
        DesactivarBotones();
        BotonImprimirFlejeProducto.SetActive(true);
        ProductoSeleccionado = DataManager.Instance.ObtenerProductoPorId(_id);
        if (ProductoSeleccionado != null)
        {
            // Acortar la descripción si es necesario
            string desc = ProductoSeleccionado.DescripcionProducto ?? "";
            // Caps the preview at 50 characters: an 80-character description shows its first 50, a
            // 20-character one is shown whole, and a null description becomes an empty string, so
            // Substring never reads past the end.
            int maxDesc = 50;
            int chars = Math.Min(desc.Length, maxDesc);

            string descCorta = desc.Substring(0, chars);
            Output_Text.text = "Cod: " + ProductoSeleccionado.CodigoInterno + " , Desc: " + descCorta;
        }
    }
    public void ImprimirVoucherEnCodigo()
    {
        // Prints the current document as a barcode label: the title is the document type name and
        // the barcode encodes the document number as text, e.g. type 2 with number 1500 gives the
        // title Boleta and the code 1500. Nothing happens when no document is loaded.
        if (DataManager.Instance.documentoParaImpresion != null)
        {
            string titulo = ParsearIdTipoDocumento(DataManager.Instance.documentoParaImpresion.IdTipoDocumento);
            ImprimirCodigo(titulo, DataManager.Instance.documentoParaImpresion.NumeroDocumento.ToString());
        }
    }

    public void ImprimirFlejeProducto()
    {
        // Uses the product description as the label title and the internal code as the barcode
        // content.
        if (ProductoSeleccionado != null)
        {
            ImprimirCodigo(ProductoSeleccionado.DescripcionProducto, ProductoSeleccionado.CodigoInterno);
        }
    }

    /// <summary>
    /// Función genérica para imprimir un título y un código de barras a través del print spooler
    /// </summary>
  public void ImprimirCodigo(string titulo, string codigoFleje)
    {
        // 1) Verificar que tenemos impresora seleccionada
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        // 2) Crear el PrintDocument con la impresora seleccionada
        PrintDocument printDocument = new PrintDocument();
        // Assigning an unknown printer name does not throw; it only makes the settings invalid,
        // which is why IsValid is checked right after the assignment.
        printDocument.PrinterSettings.PrinterName = selectedPrinter;
        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
            return;
        }

        // Configurar tamaño de papel, márgenes (ajusta según tu impresora)
        var paperSize = new PaperSize("Fleje", 295, 250);
        // PaperSize units are hundredths of an inch, so the label is 2.95 by 2.50 inches; with
        // 5-unit margins on each side the drawable MarginBounds is 285 by 240.
        printDocument.DefaultPageSettings.PaperSize = paperSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5);

        // 3) Manejar evento de impresión
        printDocument.PrintPage += (sender, e) =>
        {   

            // Primera fuente de 12pt (normal)
            Font fontNormal = new Font("Courier New", 12, FontStyle.Bold);
            // Primero usamos 12 pt en el "titulo"
            Font fontIdentificacion = new Font("Courier New", 12, FontStyle.Bold);

            // The title is measured with fontIdentificacion but drawn with fontNormal; both are
            // Courier New 12 bold, so the measured width matches what is drawn and the centering
            // holds.
            Font fontFecha = new Font("Courier New", 10, FontStyle.Bold);

            // 3.1) Medir alturas y anchos NECESARIOS
            SizeF tituloSize = e.Graphics.MeasureString(titulo, fontIdentificacion);

            // Generar el código de barras tipo CODE_39 con dimensiones mayores
            var writer = new ZXing.BarcodeWriter<Bitmap>
            {   
                
                Format = ZXing.BarcodeFormat.CODE_39,
                Options = new ZXing.Common.EncodingOptions
                {
                    Height = 75,
                    Width = 500,  // agregado para aumentar el grosor del código de barras
           
                    Margin = 10
                },
                 Renderer = new MyBitmapRenderer()
            };

       
            // Renders the code with the Code 39 writer through MyBitmapRenderer, one bitmap pixel
            // per matrix cell; the requested 500 by 75 size and the margin option define the
            // bitmap the layout below scales.
            Bitmap barcodeBitmap = writer.Write(codigoFleje);
            
            // Ajusta según necesites
            SizeF textSizeCode = e.Graphics.MeasureString(codigoFleje, fontNormal);

            // Calculamos altura total del bloque
            float totalHeight = tituloSize.Height + 5
                              + barcodeBitmap.Height + 5
                              + textSizeCode.Height;

            // Coordenadas iniciales para centrar verticalmente en el área imprimible
            // (e.MarginBounds es el área disponible dentro de los márgenes)
            float topY = e.MarginBounds.Top
                         + (e.MarginBounds.Height - totalHeight) / 2;

            // Horizontal: centrar título
            float tituloX = e.MarginBounds.Left
                            + (e.MarginBounds.Width - tituloSize.Width) / 2;

            // Dibujar el título centrado
            e.Graphics.DrawString(titulo, fontNormal, Brushes.Black,
                                  tituloX, topY);
            // topY started from a vertical centering: with MarginBounds.Top 5, height 240 and a
            // 150-unit block it is 5 + (240 - 150) / 2 = 50; nothing clamps it, so a block taller
            // than the area starts above the top margin.
            topY += tituloSize.Height + 10; 

            // Dibujar el código de barras centrado
            // Horizontally center the barcode
            int barcodeDesiredWidth = Math.Min(barcodeBitmap.Width, e.MarginBounds.Width);
            // Shrinks the barcode only when it is wider than the margin area and keeps the aspect
            // ratio with integer math: a 500 by 75 bitmap on a 285-wide area becomes 285 by 75 *
            // 285 / 500 = 42; narrower bitmaps keep their own size.
            int barcodeDesiredHeight = barcodeBitmap.Height * barcodeDesiredWidth / barcodeBitmap.Width;
            // MarginBounds is an integer rectangle, so (Width - barcodeDesiredWidth) / 2 is
            // integer division and drops half a unit on odd differences before the barcode is
            // placed.
            float barcodeX = e.MarginBounds.Left + (e.MarginBounds.Width - barcodeDesiredWidth) / 2;
            e.Graphics.DrawImage(barcodeBitmap, new Rectangle((int)barcodeX, (int)topY, barcodeDesiredWidth, barcodeDesiredHeight));
            topY += barcodeDesiredHeight + 10;

            // Dibujar el texto del código también centrado
            float codigoX = e.MarginBounds.Left
                            + (e.MarginBounds.Width - textSizeCode.Width) / 2;
            e.Graphics.DrawString(codigoFleje, fontNormal, Brushes.Black,
                                  codigoX, topY);
            topY += textSizeCode.Height + 10;

            // Dibujar Fecha
            string fechaStr = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            // The date is the moment of printing, not a stored document date, and is centered by
            // measuring the whole 'Fecha : ' string in fontFecha.
            float fechaX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString("Fecha : " + fechaStr, fontFecha).Width) / 2;
            e.Graphics.DrawString("Fecha : " + fechaStr, fontFecha, Brushes.Black, fechaX, topY);

        };

        // 4) Imprimir (usa PrintController por defecto)
        try
        {
            // Print blocks until the PrintPage handler has drawn the page; exceptions from Print
            // are logged and the label is simply not produced.
            printDocument.Print();
            Debug.Log($"Fleje enviado a la impresora: {selectedPrinter}");
        }
        catch (Exception ex)
        {
            Debug.LogError("Error al imprimir fleje: " + ex.Message);
        }
    }

    // Para mostrar textos fijos en el panel
    public void SetDocumentHeader()
    {
        // Shows the type name and number of documentoParaImpresion; the header is written only
        // while documentoConsultado is non-null and left unchanged otherwise.
        if (DataManager.Instance.documentoConsultado != null)
        {
            Output_Text.text = ParsearIdTipoDocumento(DataManager.Instance.documentoParaImpresion.IdTipoDocumento) + " N° Documento : " + DataManager.Instance.documentoParaImpresion.NumeroDocumento.ToString();
        }
    }

    /// <summary>
    /// When OTActual exists the number shown comes from ordenConsultada; otherwise Modal shows a
    /// message asking to save the OT and try again.
    /// </summary>
    public void SetOTHeader()
    {
        if (DataManager.Instance.OTActual != null)
        {
            Output_Text.text = " N° OT : " + DataManager.Instance.ordenConsultada.NumeroOrden.ToString();
        }else{
            Modal.Raise("Documento no econtrado, Guarde OT y intentie imprimir denuevo");
        }
    }


    /// <summary>
    /// Test mode shows only BotonImprimirPruebaTexto.
    /// </summary>
    public void ModoDePrueba(){
        DesactivarBotones();
        BotonImprimirPruebaTexto.SetActive(true);
    }


    // ---------------------------------------------------------------------
    //  Lógica del dropdown (cargar impresoras del sistema)
    // ---------------------------------------------------------------------
    private void LoadPrinters()
    {

        // ClearOptions first, so the dropdown is replaced by the current list of printers known to
        // Windows rather than appended to.
        printerDropdown.ClearOptions();
        List<string> printerNames = new List<string>();

        // Obtener impresoras disponibles y agregarlas a la lista
        foreach (string printer in PrinterSettings.InstalledPrinters)
        {
            printerNames.Add(printer);
        }

        // Verificar que haya impresoras disponibles
        if (printerNames.Count == 0)
        {
            // Opcional: Añadir un mensaje indicando que no hay impresoras
            printerNames.Add("No se encontraron impresoras");
            // With no printers a placeholder option is shown and the dropdown is locked;
            // selectedPrinter stays unset, so every print method stops at its null check.
            printerDropdown.interactable = false; // Desactivar el Dropdown
        }
        else
        {
            printerDropdown.interactable = true; // Asegurarse de que el Dropdown sea interactivo
        }

        // Agregar las impresoras al Dropdown
        printerDropdown.AddOptions(printerNames);

        // Si hay impresoras disponibles, seleccionar la primera por defecto
        if (printerNames.Count > 0 && printerNames[0] != "No se encontraron impresoras")
        {
            // Defaults to the first installed printer; the placeholder text is compared so it can
            // never become a printer name.
            selectedPrinter = printerNames[0];
        }

        // Restores the saved printer before the listener is attached, so moving the dropdown to
        // the saved index does not fire OnPrinterSelected and rewrite PlayerPrefs. The listener is
        // added once here; calling LoadPrinters again would add a second one.
        LoadLastSelectedPrinter();

        // Suscribir al evento onValueChanged del Dropdown
        printerDropdown.onValueChanged.AddListener(OnPrinterSelected);
    }

    /// <summary>
    /// Read-only access to the current printer name for other components; it may be null when no
    /// printer was found or chosen.
    /// </summary>
    public string GetSelectedPrinter()
    {
        return selectedPrinter;
    }

    /// <summary>
    /// Needs CajaActual to be set; the header shows the register name and the spooler and HTML
    /// closing buttons are shown.
    /// </summary>
    public void FormularioCierreDeCaja()
    {
        Output_Text.text = "Imprimir Cierre de Caja " + DataManager.Instance.CajaActual.NombreCaja;
        DesactivarBotones();
        BotonImprimirCierreDeCaja.SetActive(true);
        BotonImprimirCierreDeCajaWeb.SetActive(true);
    }

    public void PrintCierreDeCaja()
    {
        // Prints only when the day has at least one payment; a null or empty list does nothing and
        // logs nothing.
        if (DataManager.Instance.importesDelDia != null && DataManager.Instance.importesDelDia.Count > 0)
        {
            PrintCierreDeCaja(DataManager.Instance.importesDelDia);
        }
    }
    public void PrintCierreDeCajaHTML()
    {
        if (DataManager.Instance.importesDelDia != null && DataManager.Instance.importesDelDia.Count > 0)
        {
            GenerarHTMLCierreDeCajaYAbrir(DataManager.Instance.importesDelDia);
        }
    }

    /// <summary>
    /// Builds a self-contained HTML closing report and opens it with the default handler for .html
    /// files; the page calls window.print() on load, so the browser's print dialog appears.
    /// Payments come from the argument and withdrawals from DataManager.Instance.retirosDelDia.
    /// </summary>
    public void GenerarHTMLCierreDeCajaYAbrir(List<PagosPorCajaYDiaViewModel> importesDelDia)
    {
        string nombreCaja = DataManager.Instance.CajaActual.NombreCaja;
        string nombreSucursal = DataManager.Instance.sucursalActual.Nombre;
        string nombreCajero = DataManager.Instance.Credenciales.nombre;
        // The report date is that of the first payment in list order, falling back to today when
        // the list is empty; it also becomes part of the output file name.
        string fecha = importesDelDia.FirstOrDefault()?.FechaHoraPago.ToString("dd/MM/yyyy") ?? DateTime.Now.ToString("dd/MM/yyyy");
        string fechaEmision = DateTime.Now.ToString("dd/MM/yyyy HH:mm");




        // Each method total sums one column over all payment rows, while totalDia sums
        // TotalPagado, so it equals the method totals only when each row's TotalPagado is the sum
        // of its columns.
        decimal totalEfectivo = importesDelDia.Sum(p => p.Efectivo);
        decimal totalCredito = importesDelDia.Sum(p => p.TarjetaCredito);
        decimal totalDebito = importesDelDia.Sum(p => p.TarjetaDebito);
        decimal totalTransferencia = importesDelDia.Sum(p => p.TransferenciaBancaria);
        decimal totalCheque = importesDelDia.Sum(p => p.Cheque);
        decimal totalCtaCorriente = importesDelDia.Sum(p => p.CuentaCorriente);
        decimal totalDia = importesDelDia.Sum(p => p.TotalPagado);

        // A null withdrawal list counts as none, so totalRetiros is 0 and the net totals equal the
        // sales totals.
        var retiros = DataManager.Instance.retirosDelDia ?? new List<RetiroResultViewModel>();
        decimal totalRetiros = retiros.Sum(r => r.Monto);

        // Withdrawals reduce both the day total and the cash total: with 100.000 sold, 60.000 in
        // cash and 20.000 withdrawn, totalNeto is 80.000 and totalEfectivoNeto is 40.000.
        decimal totalNeto = totalDia - totalRetiros;
        decimal totalEfectivoNeto = totalEfectivo - totalRetiros;

        // --- Cargar logo como Base64 ---
        string base64Logo = "";
        // The logo is embedded as a base64 PNG data URI, so the HTML needs no separate image file;
        // when the 'Logo' resource is missing the image tag is left out entirely.
        Texture2D logoTexture = Resources.Load<Texture2D>("Logo");
        if (logoTexture != null)
        {
            byte[] bytes = logoTexture.EncodeToPNG();
            base64Logo = Convert.ToBase64String(bytes);
        }

        // --- Tabla de pagos ---
        StringBuilder tablaPagos = new StringBuilder();
        foreach (var p in importesDelDia)
        {
            string hora = p.FechaHoraPago.ToString("HH:mm");
            // Row amounts use es-ES grouping with no decimals and N0 rounds, so 12345.6 shows as
            // 12.346; the totals further down use {:N0} with the current culture instead.
            string monto = p.TotalPagado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
            // Free text such as receipt numbers goes through CodificarHtml, so characters like <
            // or & become entities and cannot break the table markup.
            tablaPagos.Append($"<tr><td>{hora}</td><td>{CodificarHtml(p.NumerosComprobante)}</td><td style='text-align:right;'>${monto}</td></tr>");
        }

        // --- Tabla de retiros ---
        StringBuilder tablaRetiros = new StringBuilder();
        foreach (var r in retiros)
        {
            string fechaRetiro = r.Fecha.ToString("dd/MM/yyyy HH:mm");
            string montoRetiro = r.Monto.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
            // Withdrawal rows show date and time, cashier and amount with the same es-ES
            // formatting as the payment rows.
            tablaRetiros.Append($"<tr><td>{fechaRetiro}</td><td>{CodificarHtml(r.NombreCajero)}</td><td style='text-align:right;'>${montoRetiro}</td></tr>");
        }

        // Interpolated verbatim string: CSS braces are doubled ({{ }}) because single braces open
        // interpolation holes, and any CSS rule added here needs the same doubling.
        string html = $@"
    <!DOCTYPE html>
    <html lang='es'>
    <head>
        <meta charset='UTF-8'>
        <title>Cierre de Caja - {CodificarHtml(nombreCaja)}</title>
        <style>
            body {{ font-family: 'Courier New', monospace; font-size: 10pt; margin: 30px; }}
            h1 {{ text-align: center; font-size: 14pt; }}
            table {{ width: 100%; border-collapse: collapse; margin-top: 10px; }}
            th, td {{ border: 1px solid #000; padding: 4px; text-align: left; }}
            .totales td {{ border: none; padding: 2px; }}
            .footer {{ margin-top: 20px; }}
        </style>
    </head>
    <body onload='window.print()'>
        <div style='text-align: center;'>
            {(string.IsNullOrEmpty(base64Logo) ? "" : $"<img src='data:image/png;base64,{base64Logo}' width='120' height='120' />")}
        </div>

        <h1>CIERRE DE CAJA<br />Caja: {CodificarHtml(nombreCaja)}</h1>

        <strong>Sucursal:</strong> {CodificarHtml(nombreSucursal)}<br>
        <strong>Solicitante:</strong> {CodificarHtml(nombreCajero)}<br>
        <strong>Fecha:</strong> {fecha}<br>

        <h2>Pagos del Día</h2>
        <table>
            <thead>
                <tr><th>HORA</th><th>COMPROBANTES</th><th>TOTAL</th></tr>
            </thead>
            <tbody>
                {tablaPagos}
            </tbody>
        </table>

        <h2>Totales de Venta</h2>
        <table class='totales'>
            <tr><td>Efectivo: ${totalEfectivo:N0}</td></tr>
            <tr><td>Crédito: ${totalCredito:N0}</td></tr>
            <tr><td>Débito: ${totalDebito:N0}</td></tr>
            <tr><td>Transferencias: ${totalTransferencia:N0}</td></tr>
            <tr><td>Cheque: ${totalCheque:N0}</td></tr>
            <tr><td>Cta. Corriente: ${totalCtaCorriente:N0}</td></tr>
            <tr><td><strong>Subtotal de Ventas: ${totalDia:N0}</strong></td></tr>
            <tr><td><strong>Total Efectivo - Retiros: ${totalEfectivoNeto:N0}</strong></td></tr>
        </table>

        <h2>Retiros del Día</h2>
        <table>
            <thead>
                <tr><th>FECHA</th><th>CAJERO</th><th>MONTO</th></tr>
            </thead>
            <tbody>
                {tablaRetiros}
            </tbody>
        </table>

        <table class='totales'>
            <tr><td><strong>Total Retiros: ${totalRetiros:N0}</strong></td></tr>
            <tr><td><strong>Total Diario: ${totalNeto:N0}</strong></td></tr>
        </table>

        <div class='footer'>
            <strong>Fecha de Emisión:</strong> {fechaEmision}
        </div>
    </body>
    </html>";

        // The output name is CIERRE_<register>_<dd-MM-yyyy>.html; slashes are replaced because
        // they are path separators, the register name goes into the path unchanged, and a second
        // closing for the same register and day overwrites the first.
        string filePath = Path.Combine(Application.persistentDataPath, "CIERRE_" + nombreCaja + "_" + fecha.Replace("/", "-") + ".html");
        File.WriteAllText(filePath, html);
        Application.OpenURL("file:///" + filePath);
    }
    
    /// <summary>
    /// Imprime el cierre de caja en la impresora seleccionada.
    /// </summary>
    public void PrintCierreDeCaja(List<PagosPorCajaYDiaViewModel> importesDelDia)
    {
        // Spooler version of the closing report; like the other PrintDocument methods it logs and
        // returns when no printer is selected or the name is not valid.
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;

        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
            return;
        }

        // Width 275 hundredths of an inch with height 0; with 5-unit margins MarginBounds is 265
        // units wide. HasMorePages is never set, so everything is drawn into a single page.
        PaperSize paperSize = new PaperSize("Custom75mm", 275, 0);
        printDocument.DefaultPageSettings.PaperSize = paperSize;
        printDocument.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5);

        // These totals are computed once before printing and captured by the PrintPage lambda; the
        // per-method sums inside the handler are recomputed when the page is drawn.
        var retiros = DataManager.Instance.retirosDelDia ?? new List<RetiroResultViewModel>();
        decimal totalDia = importesDelDia.Sum(p => p.TotalPagado);
        decimal totalRetiros = retiros.Sum(r => r.Monto);
        decimal totalNeto = totalDia - totalRetiros;
        decimal totalEfectivo = importesDelDia.Sum(p => p.Efectivo);
        decimal totalEfectivoNeto = totalEfectivo - totalRetiros;

        printDocument.PrintPage += (sender, e) =>
        {
            float startX = e.MarginBounds.Left;
            float startY = e.MarginBounds.Top;
            Font fontBold = new Font("Courier New", 12, FontStyle.Bold);
            Font fontReg = new Font("Courier New", 10, FontStyle.Bold);
            Font fontSmall = new Font("Courier New", 8);
            Font fontVendedor = new Font("Courier New", 10, FontStyle.Bold);
            // Line heights come from the fonts at the printer's resolution, so rows advance by the
            // real font height rather than by a fixed number of units.
            float lineHeightSmall = fontSmall.GetHeight(e.Graphics);
            float lineHeightReg = fontReg.GetHeight(e.Graphics);
            float lineHeightBold = fontBold.GetHeight(e.Graphics);

            // --- Cargar logo desde Resources ---
            Texture2D logoTexture = Resources.Load<Texture2D>("Logo");
            // The logo resource is re-encoded to PNG and loaded as a System.Drawing image; both
            // streams are disposed after DrawImage. Centering uses integer math: a 265-wide area
            // gives (265 - 120) / 2 = 72, so the logo starts at x 77 and the text begins 130 units
            // lower.
            if (logoTexture != null)
            {
                byte[] bytes = logoTexture.EncodeToPNG();
                using (var ms = new MemoryStream(bytes))
                {
                    using (var logoImage = System.Drawing.Image.FromStream(ms))
                    {
                        float imgX = e.MarginBounds.Left + (e.MarginBounds.Width - 120) / 2;
                        float imgY = startY;
                        // Nearest-neighbour interpolation keeps the logo edges hard when the image
                        // is scaled to 120 by 120 instead of blending neighbouring pixels.
                        e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        e.Graphics.DrawImage(logoImage, imgX, imgY, 120, 120);
                        startY += 130;
                    }
                }
            }

            // CajaActual, sucursalActual and Credenciales must all be set before printing, because
            // their names are read here while the page is drawn.
            string cajaInfo = DataManager.Instance.CajaActual.NombreCaja;
            string sucursalInfo = DataManager.Instance.sucursalActual.Nombre;
            string nombreCajero = DataManager.Instance.Credenciales.nombre;
            e.Graphics.DrawString("CIERRE DE CAJA", fontBold, Brushes.Black, startX, startY); startY += lineHeightBold;
            e.Graphics.DrawString("Caja: " + cajaInfo, fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            e.Graphics.DrawString("Sucursal: " + sucursalInfo, fontVendedor, Brushes.Black, startX, startY); startY += lineHeightReg;
            e.Graphics.DrawString("Cajero: " + nombreCajero, fontVendedor, Brushes.Black, startX, startY); startY += lineHeightReg;
            // The date line is printed only when payments exist, and it is taken from the first
            // one.
            if (importesDelDia.Any())
            {
                string fechaStr = importesDelDia.First().FechaHoraPago.ToString("dd/MM/yyyy");
                e.Graphics.DrawString("Fecha: " + fechaStr, fontVendedor, Brushes.Black, startX, startY); startY += lineHeightReg;
            }

            startY += 10;
            e.Graphics.DrawString("PAGOS DEL DÍA", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            e.Graphics.DrawString("HORA TOTAL COMPROBANTES", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            foreach (var p in importesDelDia)
            {
                string horaStr = p.FechaHoraPago.ToString("HH:mm");
                string montoStr = p.TotalPagado.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
                // {horaStr,-6} left-aligns the hour in six characters, so a row reads like '09:30
                // $12.500', with the amount in es-ES grouping.
                e.Graphics.DrawString($"{horaStr,-6} ${montoStr}", fontSmall, Brushes.Black, startX, startY);
                startY += lineHeightSmall;

                // Receipt numbers are wrapped at 240 units, narrower than the 265-unit area, and
                // each wrapped line is indented by three spaces under its hour row; empty receipt
                // text adds no lines.
                var wrapped = WrapTextPorAncho(e.Graphics, p.NumerosComprobante, fontSmall, 240);
                foreach (var line in wrapped)
                {
                    e.Graphics.DrawString("   " + line, fontSmall, Brushes.Black, startX, startY);
                    startY += lineHeightSmall;
                }
            }

            startY += 10;
            // The method totals are summed again here rather than reused from the values computed
            // outside the handler.
            decimal efectivo = importesDelDia.Sum(p => p.Efectivo);
            decimal credito = importesDelDia.Sum(p => p.TarjetaCredito);
            decimal debito = importesDelDia.Sum(p => p.TarjetaDebito);
            decimal transfer = importesDelDia.Sum(p => p.TransferenciaBancaria);
            decimal cheque = importesDelDia.Sum(p => p.Cheque);
            decimal cta = importesDelDia.Sum(p => p.CuentaCorriente);
            e.Graphics.DrawString("TOTALES POR MÉTODO", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            e.Graphics.DrawString($"Efectivo:       ${efectivo:N0}", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            e.Graphics.DrawString($"Crédito:        ${credito:N0}", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            e.Graphics.DrawString($"Débito:         ${debito:N0}", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            e.Graphics.DrawString($"Transferencias: ${transfer:N0}", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            e.Graphics.DrawString($"Cheque:         ${cheque:N0}", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            e.Graphics.DrawString($"Cta. Corriente: ${cta:N0}", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            // The subtotal is TotalPagado summed over all rows; the next line subtracts the
            // withdrawals from the cash total only.
            e.Graphics.DrawString($"Subtotal ventas:    ${totalDia:N0}", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            e.Graphics.DrawString($"Total Efectivo - Retiros:${totalEfectivoNeto:N0}", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;

            startY += 10;
            e.Graphics.DrawString("RETIROS DEL DÍA", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            e.Graphics.DrawString("FECHA     CAJERO      MONTO", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            foreach (var r in retiros)
            {
                string fechaStr = r.Fecha.ToString("dd/MM HH:mm");
                string montoR = r.Monto.ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
                // Cashier names are cut to 10 characters and then padded to 10 by {cajero,-10},
                // keeping the amount column aligned in the monospaced font.
                string cajero = r.NombreCajero.Length > 10 ? r.NombreCajero.Substring(0, 10) : r.NombreCajero;
                e.Graphics.DrawString($"{fechaStr} {cajero,-10} ${montoR}", fontSmall, Brushes.Black, startX, startY);
                startY += lineHeightSmall;
            }

            startY += 5;
            e.Graphics.DrawString($"Total Retiros: ${totalRetiros:N0}", fontReg, Brushes.Black, startX, startY); startY += lineHeightReg;
            // TOTAL DIARIO is totalNeto, the day's sales minus all withdrawals, and the cursor
            // moves an extra 5 units before the emission date.
            e.Graphics.DrawString($"TOTAL DIARIO: ${totalNeto:N0}", fontBold, Brushes.Black, startX, startY); startY += lineHeightBold + 5;

            string fechaEmision = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
            e.Graphics.DrawString("Fecha de Emisión: " + fechaEmision, fontSmall, Brushes.Black, startX, startY);


        };

        try
        {
            printDocument.Print();
            Debug.Log($"Cierre de caja enviado a la impresora: {selectedPrinter}");
        }
        catch (Exception ex)
        {
            Debug.LogError("Error al imprimir: " + ex.Message);
        }
    }

// --------------------------------
     
     public void GenerarHTMLDocumentoYAbrir()
    {
        // Builds the HTML version of documentoParaImpresion with company data from CasaMatriz and
        // the current branch; a document without ListaItem produces an empty item table.
        Documento documento = DataManager.Instance.documentoParaImpresion;
        Empresa empresa = DataManager.Instance.CasaMatriz;
        Sucursal sucursal = DataManager.Instance.sucursalActual;
        List<Item> items = documento.ListaItem?.Items ?? new List<Item>();

        string tituloDocumento = ParsearIdTipoDocumento(documento.IdTipoDocumento);
        string numeroDocumento = documento.NumeroDocumento.ToString();
        // IdTipoPago 0 means no payment type; quotations (type 4) never show the payment line,
        // even when a payment type is set.
        string tipoPago = documento.IdTipoPago == 0 ? "" : ParsearTipoDePago(documento.IdTipoPago.Value);
        string tipoPagoHTML =
            documento.IdTipoDocumento == 4 || string.IsNullOrEmpty(tipoPago)
                ? ""
                : $"<strong>Tipo de Pago:</strong> {tipoPago}<br />";

        // --- Cargar logo como Base64 ---
        string base64Logo = "";
        // This HTML loads the 'Logo_1' resource, while the spooler layouts load 'Logo'.
        Texture2D logoTexture = Resources.Load<Texture2D>("Logo_1"); // Sin extensión
        if (logoTexture != null)
        {
            byte[] bytes = logoTexture.EncodeToPNG();
            base64Logo = Convert.ToBase64String(bytes);
        }


        // --- Generar filas HTML ---
        StringBuilder filasHTML = new StringBuilder();
        foreach (var item in items)
        {
            // Amounts go through FormatearDecimal, which truncates instead of rounding, so a unit
            // price of 12345.99 shows as 12.345.
            string cantidad = FormatearDecimal(item.Cantidad);
            string precio = FormatearDecimal(item.PrecioUnitario);
            // The discount cell is filled only for a positive discount; a null or zero discount
            // leaves it empty.
            string descuento = (item.DescuentoTotal != null && item.DescuentoTotal > 0)
                ? $"-$ {FormatearDecimal(item.DescuentoTotal.Value)}"
                : "";
            string valorTotal = $"${FormatearDecimal(item.ValorTotal)}";
            filasHTML.Append($"<tr><td>{CodificarHtml(item.Descripcion)}</td><td>{cantidad}</td><td>{precio}</td><td>{descuento}</td><td>{valorTotal}</td></tr>");
        }

        // --- Datos del cliente y comentarios ---
        string datosCliente = "";
        // The client line appears when either the name or the RUT is present; with only a RUT it
        // reads 'Cliente:  - RUT: ...'.
        if (!string.IsNullOrWhiteSpace(documento.NombreReceptor) || !string.IsNullOrWhiteSpace(documento.RutReceptor))
        {
            datosCliente += $"<br /><strong>Cliente:</strong> ";
            if (!string.IsNullOrWhiteSpace(documento.NombreReceptor))
                datosCliente += $"{CodificarHtml(documento.NombreReceptor)}";
            if (!string.IsNullOrWhiteSpace(documento.RutReceptor))
                datosCliente += $" - RUT: {CodificarHtml(documento.RutReceptor)}";
        }

        string comentariosHTML = "";
        // Comments are added only when they contain something other than whitespace, and are
        // HTML-encoded like the other free text.
        if (!string.IsNullOrWhiteSpace(documento.Comentarios))
        {
            comentariosHTML = $"<br /><strong>Comentarios:</strong> {CodificarHtml(documento.Comentarios)}";
        }

        // --- Generar el HTML completo ---
        string html = $@"
    <!DOCTYPE html>
    <html lang='es'>
    <head>
        <meta charset='UTF-8'>
        <title>{tituloDocumento} Nº {numeroDocumento}</title>
        <style>
            body {{ font-family: 'Courier New', monospace; font-size: 10pt; margin: 20px; }}
            h1 {{ text-align: center; font-size: 14pt; }}
            table {{ width: 100%; border-collapse: collapse; margin-top: 10px; }}
            th, td {{ border: 1px solid #000; padding: 4px; text-align: left; }}
            .totales td {{ border: none; padding: 2px; text-align: right; }}
        </style>
    </head>
    <body onload='window.print()'>
        <div style='text-align: center;'>
            {(string.IsNullOrEmpty(base64Logo) ? "" : $"<img src='data:image/png;base64,{base64Logo}' width='120' height='120' />")}
        </div>

        <h1>{tituloDocumento} <br /> Nº {numeroDocumento}</h1>

        {tipoPagoHTML}
        <strong>Empresa:</strong> {CodificarHtml(empresa.razon_social)} - RUT: {CodificarHtml(empresa.rut_empresa)}<br />
        <strong>Giro:</strong> {CodificarHtml(empresa.giro)}<br />
        <strong>Dirección:</strong> {CodificarHtml(empresa.direccion.direccion)}, {CodificarHtml(empresa.direccion.comuna)}, {CodificarHtml(empresa.direccion.ciudad)}<br />
        <strong>Teléfono:</strong> {CodificarHtml(empresa.contacto.telefono_principal)}<br />
        {(string.IsNullOrEmpty(empresa.contacto.email) ? "" : $"<strong>Email:</strong> {CodificarHtml(empresa.contacto.email)}<br />")}
        <strong>Sucursal:</strong> {CodificarHtml(sucursal.Nombre)} - {CodificarHtml(sucursal.Direccion?.direccion)}, {CodificarHtml(sucursal.Direccion?.comuna)}, {CodificarHtml(sucursal.Direccion?.ciudad)}<br />
        <strong>Vendedor:</strong> {CodificarHtml(documento.NombreVendedor)}<br />
        {datosCliente}
        {comentariosHTML}

        <table>
            <thead>
                <tr><th>Item</th><th>Cantidad</th><th>V. Unidad</th><th>Desc.</th><th>V. Total</th></tr>
            </thead>
            <tbody>
                {filasHTML}
            </tbody>
        </table>

        <table class='totales'>
            <tr><td>Total Descuentos: ${FormatearDecimal(documento.TotalDescuentos ?? 0)}</td></tr>
            <tr><td>Neto: ${FormatearDecimal(documento.Neto)}</td></tr>
            <tr><td>IVA 19%: ${FormatearDecimal(documento.Iva)}</td></tr>
            <tr><td><strong>TOTAL: ${FormatearDecimal(documento.Total)}</strong></td></tr>
        </table>

        <p style='text-align:center; margin-top:20px;'>Fecha de Emisión: {documento.FechaEmision:dd/MM/yyyy HH:mm}</p>
        {(documento.IdTipoDocumento == 4 ? "<p><em>Esta cotización no genera una reserva de stock, los productos señalados pueden no estar disponibles en el futuro y los precios referidos pueden variar.</em></p>" : "")}
    </body>
    </html>";

        // File name from the type title with spaces turned into underscores and upper-cased: type
        // 5 number 42 gives VOUCHER_-_VENTA_DE_SALA_42.html, so printing the same document again
        // overwrites it.
        string nombreArchivo = tituloDocumento.Replace(" ", "_").ToUpper() + "_" + numeroDocumento + ".html";
        string filePath = Path.Combine(Application.persistentDataPath, nombreArchivo);
        File.WriteAllText(filePath, html);
        Application.OpenURL("file:///" + filePath);
    }
    /// <summary>
    /// Spooler voucher for documentoParaImpresion on a 2.75-inch roll: logo, title and number,
    /// payment type, company and branch blocks, client data, items with right-hand totals, document
    /// totals and emission date, all on one page.
    /// </summary>
    public void PrintDocument()
{
        // 1) Verificar impresora
        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }

        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;
        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
            return;
        }

        // 2) Configurar tamaño de papel
        PaperSize paperSize = new PaperSize("Custom75mm", 275, 0);
        // 275 hundredths of an inch wide with height 0; with 5-unit margins the text area is 265
        // units wide.
        printDocument.DefaultPageSettings.PaperSize = paperSize;
        // Este margen es el "área imprimible" dentro del papel
        printDocument.DefaultPageSettings.Margins = new Margins(5, 5, 5, 5);

        // 3) Manejar evento de impresión
        printDocument.PrintPage += (sender, e) =>
        {
            // Variables para controlar la "altura" acumulada
            float startX = e.MarginBounds.Left;
            // startY is the running cursor; each block draws at it and then moves it down, so
            // reordering blocks only needs the cursor updates kept in step.
            float startY = e.MarginBounds.Top;

            // Fuentes (puedes ajustar el tamaño según tu preferencia)
            Font fontTitle  = new Font("Courier New", 12, FontStyle.Bold);
            // fontTodo (bold 10) is for headings and totals, fontMedida (regular 10) is only used
            // to measure the totals, and fontReg and fontBold (8) are for the body text.
            Font fontTodo   = new Font("Courier New", 10, FontStyle.Bold);
            Font fontMedida = new Font("Courier New", 10, FontStyle.Regular);
            Font fontReg    = new Font("Courier New", 8);
            Font fontBold   = new Font("Courier New", 8, FontStyle.Bold);

            // Altura de línea típica
            float lineHeightSmall = fontReg.GetHeight(e.Graphics);
            // Most rows advance by the 8-point height from lineHeightSmall, including the title
            // and number lines drawn with the 12-point font.
            float lineHeightTitle = fontTodo.GetHeight(e.Graphics);

            // ========= Obtener Datos =========
            Documento documento = DataManager.Instance.documentoParaImpresion;
            // The handler reads DataManager when the page is drawn, not when PrintDocument() was
            // called.
            Empresa empresa     = DataManager.Instance.CasaMatriz;
            string titulo       = ParsearIdTipoDocumento(documento.IdTipoDocumento);
            string numero       = $"N° {documento.NumeroDocumento}";

            // Cargar logo desde Resources
            Texture2D logoTexture = Resources.Load<Texture2D>("Logo"); // Sin extensión
            // When the logo loads, startY jumps to 5 units below the margin top plus 120 for the
            // image and 10 of spacing; without it the title starts at the margin top.
            if (logoTexture != null)
            {
                byte[] bytes = logoTexture.EncodeToPNG();
                using (var ms = new MemoryStream(bytes))
                {
                    using (var logoImage = System.Drawing.Image.FromStream(ms))
                    {
                        float imgX = e.MarginBounds.Left + (e.MarginBounds.Width - 120) / 2;
                        float imgY = e.MarginBounds.Top + 5; // Un pequeño padding superior
                        e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        e.Graphics.DrawImage(logoImage, imgX, imgY, 120, 120); // Ajustar tamaño si es necesario
                        startY = imgY + 120 + 10; // Avanzar el Y después de la imagen
                    }
                }
            }

            // 1) ========== TÍTULO del Documento ==========
            float title_x = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(titulo, fontTitle).Width) / 2;
            // The title and number are each centered by measuring the string in fontTitle; the
            // cursor then moves down by the small line height plus 5.
            e.Graphics.DrawString(titulo, fontTitle, Brushes.Black, title_x, startY);
            startY += lineHeightSmall + 5;
            float number_x = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(numero, fontTitle).Width) / 2;
            e.Graphics.DrawString(numero, fontTitle, Brushes.Black, number_x, startY);
            startY += lineHeightSmall + 5;

            // Tipo de pago (si corresponde)
            startY += 5;
            // Payment type line only for documents that are not quotations and have a non-zero
            // payment id.
            if (documento.IdTipoDocumento != 4 && documento.IdTipoPago != 0)
            {
                string tipoDePago = "Tipo de pago: " + ParsearTipoDePago(documento.IdTipoPago.Value);
                float x = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(tipoDePago, fontTodo).Width) / 2;
                e.Graphics.DrawString(tipoDePago, fontTodo, Brushes.Black, x, startY);
                startY += lineHeightSmall + 5;
            }

            // ========== DATOS EMPRESA (CASA MATRIZ, por ejemplo) ==========
            var lines = new string[]
            {
                "RUT: " + empresa.rut_empresa,
                empresa.razon_social,
                empresa.giro
            };
            foreach (var line in lines)
            {
                // Company lines are wrapped by character count (40), not by measured width,
                // through PrintWrappedText, which returns the cursor below the last line it drew.
                startY = PrintWrappedText(e, line, fontTodo, Brushes.Black,
                        startX, startY, 40, lineHeightSmall);
            }
            startY += 5;
            // 'Casa Matriz' labels the head-office address block that follows it.
            e.Graphics.DrawString("Casa Matriz", fontTodo, Brushes.Black, startX, startY);
            startY += lineHeightTitle;
            startY = PrintWrappedText(e, "Dirección: " + empresa.direccion.direccion, fontReg, Brushes.Black,
                            startX, startY, 40, lineHeightSmall);
            startY = PrintWrappedText(e, $"{empresa.direccion.comuna}, {empresa.direccion.ciudad}", fontReg,
                            Brushes.Black, startX, startY, 40, lineHeightSmall);
            startY = PrintWrappedText(e, "Teléfono: " + empresa.contacto.telefono_principal, fontReg, Brushes.Black,
                            startX, startY, 40, lineHeightSmall);
            if (!string.IsNullOrEmpty(empresa.contacto.email))
            {
                startY = PrintWrappedText(e, "Email: " + empresa.contacto.email, fontReg, Brushes.Black,
                                startX, startY, 40, lineHeightSmall);
            }

            // ========== SUCURSAL ACTUAL ==========
            startY += 5;
            // The branch name is always printed; its address lines only when the branch has a
            // Direccion.
            Sucursal sucursalActual = DataManager.Instance.sucursalActual;
            startY = PrintWrappedText(e, "SUCURSAL: " + sucursalActual.Nombre, fontTodo, Brushes.Black,
                            startX, startY, 40, lineHeightSmall);
            if (sucursalActual.Direccion != null)
            {
                startY = PrintWrappedText(e, sucursalActual.Direccion.direccion, fontReg, Brushes.Black,
                            startX, startY, 40, lineHeightSmall);
                startY = PrintWrappedText(e, $"{sucursalActual.Direccion.comuna}, {sucursalActual.Direccion.ciudad}",
                            fontReg, Brushes.Black, startX, startY, 40, lineHeightSmall);
            }

            // ========== DATOS ADICIONALES ==========
            startY += 5;
            // Client data is printed as one wrapped line when a name or RUT exists, followed by 5
            // units of spacing.
            if (!string.IsNullOrWhiteSpace(documento.NombreReceptor) || !string.IsNullOrWhiteSpace(documento.RutReceptor))
            {
                string clienteInfo = "Cliente: ";
                if (!string.IsNullOrWhiteSpace(documento.NombreReceptor))
                    clienteInfo += documento.NombreReceptor;
                if (!string.IsNullOrWhiteSpace(documento.RutReceptor))
                    clienteInfo += " - RUT: " + documento.RutReceptor;
                startY = PrintWrappedText(e, clienteInfo, fontReg, Brushes.Black,
                        startX, startY, 40, lineHeightSmall);
                startY += 5;
            }
            if (!string.IsNullOrWhiteSpace(documento.Comentarios))
            {
                startY = PrintWrappedText(e, "Comentarios: " + documento.Comentarios, fontReg, Brushes.Black,
                        startX, startY, 40, lineHeightSmall);
                startY += 5;
            }
            // The seller line is printed unconditionally, even when the name is empty.
            startY = PrintWrappedText(e, "Vendedor: " + documento.NombreVendedor, fontReg, Brushes.Black,
                        startX, startY, 40, lineHeightSmall);
            startY += 5;

            // ========== ENCABEZADO DE ÍTEMS ==========
            // "Nombre . Cant x V. Unidad . Desc. . V. Total"
            startY = PrintWrappedText(e, "Item.Cantidad.V.Unidad.Desc. V.Total", fontBold, Brushes.Black,
                        startX, startY, 40, lineHeightSmall);
            startY += 5;

            // ========== LISTADO DE ÍTEMS ==========
            var listaItems = documento.ListaItem?.Items ?? new List<Item>();

            // For each item, description, quantity, unit price and optional discount are joined
            // into one string and word-wrapped into the space left of the item total, which is
            // right-aligned on the first line only.
            foreach (var item in listaItems)
            {
                string cantidad     = FormatearDecimal(item.Cantidad);
                string precioUnit   = FormatearDecimal(item.PrecioUnitario);
                // The non-breaking spaces keep '-', '$' and the amount in one token, because
                // WrapTextPorAncho splits only on ordinary spaces and would otherwise let a
                // discount break across lines.
                string descuento    = (item.DescuentoTotal != null && item.DescuentoTotal > 0)
                        ? "-\u00A0$" + FormatearDecimal(item.DescuentoTotal.Value)
                        : "";
                string valorTotalItem  = "\u00A0$" + FormatearDecimal(item.ValorTotal);

             // Se crea la cadena “descripcion principal + x Cant + v.unit + desc”
                string descripcionPrincipal = $"{item.Descripcion} x {cantidad} ${precioUnit} {descuento}".Trim();

                // Medimos el ancho del valorTotalItem
                // Indicar el area de ancho maximo en la que cabe el string

            // Ancho del área imprimible
            float areaDeImprimirWidth = e.MarginBounds.Width; // Ancho completo del área imprimible

            // Medir el ancho del valorTotalItem (para mantenerlo ajustado a la derecha)
            float precioTotalSize = e.Graphics.MeasureString(valorTotalItem, fontReg).Width;


            // El ancho máximo para wrappear la descripción
            float wrapWidth = areaDeImprimirWidth - precioTotalSize - 10; // 10 px de margen entre la descripción y el valor total

            // Se llama a la función de WrapTextPorAncho
            List<string> lineasDeDescripcion = WrapTextPorAncho(e.Graphics, descripcionPrincipal, fontReg, wrapWidth);

            // --- Imprimir la primera línea de la descripción ---
            e.Graphics.DrawString(
                lineasDeDescripcion[0],
                fontReg,
                Brushes.Black,
                startX,    // X del lado izquierdo
                startY     // Y actual
            );

            // Dibujar valorTotalItem justo a la derecha de la misma línea
            e.Graphics.DrawString(
                valorTotalItem,
                fontReg,
                Brushes.Black,
                e.MarginBounds.Right - precioTotalSize - 5, // Ajusta -5 o según tu margen
                startY
            );

            // --- Si la descripción tiene más de una línea, se imprimen en las siguientes filas ---
            for (int i = 1; i < lineasDeDescripcion.Count; i++)
            {
                // Continuation lines go down one small line each and start at the left edge; the
                // item total is not repeated on them.
                startY += lineHeightSmall * 1;
                e.Graphics.DrawString(
                    lineasDeDescripcion[i],
                    fontReg,
                    Brushes.Black,
                    startX,
                    startY
                );
                // No repetimos el precioTotalItem en las líneas extra
            }

            // Luego de imprimir todas las líneas de este ítem, avanzamos un poco más
            startY += lineHeightSmall*1.5f;
            }


            // ========== TOTALES ==========
            startY += 10;
            // Esta operación dibuja los totales debajo de los items.
            // Medir el ancho de los valores para posicionarlos a la derecha
           
            string totalDescuentoStr = "Total Descuentos: $" + FormatearDecimal(documento.TotalDescuentos ?? 0);
            // Totals are placed with the width measured in fontMedida and drawn in fontTodo; x is
            // MarginBounds.Right minus that measured width.
            SizeF totalDescuentoSize = e.Graphics.MeasureString(totalDescuentoStr, fontMedida);
            float  totalDescuentoX   = e.MarginBounds.Right - totalDescuentoSize.Width;
            e.Graphics.DrawString(totalDescuentoStr, fontTodo, Brushes.Black, totalDescuentoX, startY);
            startY += lineHeightSmall;

            string netoStr = "Neto: $" + FormatearDecimal(documento.Neto);
            SizeF netoSize = e.Graphics.MeasureString(netoStr, fontMedida);
            float netoX = e.MarginBounds.Right - netoSize.Width;
            e.Graphics.DrawString(netoStr, fontTodo, Brushes.Black, netoX, startY);
            startY += lineHeightSmall;

            string ivaStr = "IVA 19%: $" + FormatearDecimal(documento.Iva);
            SizeF  ivaSize   = e.Graphics.MeasureString(ivaStr, fontMedida);
            float  ivaX      = e.MarginBounds.Right - ivaSize.Width;
            e.Graphics.DrawString(ivaStr, fontTodo, Brushes.Black, ivaX, startY);
            startY += lineHeightSmall;

            // TOTAL is measured and drawn in the same font, fontTodo.
            string totalStr = "TOTAL: $" + FormatearDecimal(documento.Total);
            SizeF totalSize = e.Graphics.MeasureString(totalStr, fontTodo);
            float totalX    = e.MarginBounds.Right - totalSize.Width;
            e.Graphics.DrawString(totalStr, fontTodo, Brushes.Black, totalX, startY);
            startY += lineHeightSmall + 10;

            // ========== FECHA / HORA EMISIÓN ==========
            string fechaEmision = $"Fecha de Emisión: {documento.FechaEmision:dd/MM/yyyy HH:mm}";

             // Medir su ancho para centrarlo
             // Calculamos la X para que quede centrado dentro del área imprimible


            float fecha_X = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(fechaEmision, fontReg).Width) / 2;
            e.Graphics.DrawString(fechaEmision, fontReg, Brushes.Black, fecha_X, startY);
            // Only 10 units follow the date line, less than a full line height.
            startY += 10;

            // ========== Cotizacion no tiene reserva de stock ==========
            if(documento.IdTipoDocumento == 4)
            {
                // Quotations (type 4) end with a note that no stock is reserved, wrapped at 40
                // characters in the bold 8-point font.
                string doc = "Esta cotizacion no genera una reserva de stock, los productos señalados pueden no estar disponibles en el futuro y los precios referidos pueden variar.";
                startY = PrintWrappedText(e, doc, fontBold, Brushes.Black, startX, startY, 40, lineHeightSmall);
                startY += 10;
            }
            // startY ahora queda donde terminó la impresión.

        };

        // 4) Lanzar la impresión
        try
        {
            printDocument.Print();
            Debug.Log("Documento enviado a la impresora: " + selectedPrinter);
        }
        catch (Exception ex)
        {
            Debug.LogError("Error al imprimir: " + ex.Message);
        }
    }

    /// <summary>
    /// Greedy word wrap by measured width: words are added while the measured candidate line fits
    /// maxWidth, and a word that overflows starts the next line. With room for about 10 characters,
    /// 'Aceite motor sintetico' yields 'Aceite', 'motor' and 'sintetico'. A word wider than
    /// maxWidth is never split; if it is the first word, an empty line is emitted before it.
    /// </summary>
    private List<string> WrapTextPorAncho(System.Drawing.Graphics graphics, string text, Font font, float maxWidth)
{
    List<string> lines = new List<string>();
    var words = text.Split(' ');
    StringBuilder sb = new StringBuilder();

    foreach (var word in words)
    {
        // sb + " " + word builds the candidate through sb.ToString(), and it is measured before
        // anything is committed to sb.
        string testLine = (sb.Length == 0) ? word : sb + " " + word;
        SizeF stringSize = graphics.MeasureString(testLine, font);

        if (stringSize.Width > maxWidth)
        {
            // Salto de línea
            lines.Add(sb.ToString());
            // Clear returns the builder, so the overflowing word becomes the first word of the new
            // line in one step.
            sb.Clear().Append(word);
        }
        else
        {
            sb.Append((sb.Length == 0 ? "" : " ") + word);
        }
    }

    // Agregar la última línea pendiente
    if (sb.Length > 0)
        lines.Add(sb.ToString());

    // Empty text yields an empty list; PrintDocument indexes [0] directly, which works there
    // because its description string always contains ' x '.
    return lines;
}




/// <summary>
/// Prints a warehouse withdrawal slip for documentoParaImpresion: a title, the branch, then each
/// product item in two columns, code and description on the left and quantity with stock location
/// on the right, ending with the emission date.
/// </summary>
public void PrintRetiroDeBodega()
{
    // Verificar impresora
    if (string.IsNullOrEmpty(selectedPrinter))
    {
        Debug.LogError("No se ha seleccionado ninguna impresora.");
        return;
    }

    PrintDocument printDocument = new PrintDocument();
    printDocument.PrinterSettings.PrinterName = selectedPrinter;
    if (!printDocument.PrinterSettings.IsValid)
    {
        Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
        return;
    }

    // Configurar papel y márgenes
    PaperSize paperSize = new PaperSize("Custom75mm", 295, 0);
    // 295 hundredths of an inch wide with height 0; Margins(left 5, right 7, top 5, bottom 7)
    // leave a 283-unit-wide area.
    printDocument.DefaultPageSettings.PaperSize = paperSize;
    printDocument.DefaultPageSettings.Margins = new Margins(5, 7, 5, 7);

    printDocument.PrintPage += (sender, e) =>
    {
        // --- Posición y fuentes iniciales ---
        float startX     = e.MarginBounds.Left;
            float startY     = e.MarginBounds.Top;

            // Fuentes (puedes ajustar el tamaño según tu preferencia)
            Font fontTitle  = new Font("Courier New", 14, FontStyle.Bold);
            Font fontTodo   = new Font("Courier New", 10, FontStyle.Bold);
            Font fontReg    = new Font("Courier New", 8);

            // Altura de línea típica
            float lineHeightEncabezado = fontTitle.GetHeight(e.Graphics);
            float lineHeightTitle = fontTodo.GetHeight(e.Graphics);
            // Three line heights match the three fonts, so each row advances by the height of the
            // font it was drawn with.
            float lineHeightSmall = fontReg.GetHeight(e.Graphics);


        // --- Obtener datos de la Guía/Documento ---
        Documento documento = DataManager.Instance.documentoParaImpresion;
        Sucursal sucursal = DataManager.Instance.sucursalActual;

        // --- Encabezado de la página ---
        string tituloPagina = "Retiro de Bodega";
        float tituloX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(tituloPagina, fontTitle).Width) / 2;
        e.Graphics.DrawString(tituloPagina, fontTitle, Brushes.Black, tituloX, startY);
        // The 14-point title is centered and the cursor moves by its own height plus 5.
        startY += lineHeightEncabezado + 5;

        // --- Datos de la sucursal ---
        startY = PrintWrappedText(e, "SUCURSAL: " + sucursal.Nombre, fontTodo, 
                                     Brushes.Black, startX, startY, maxCharsPerLine, lineHeightTitle);

            // Branch lines wrap at the maxCharsPerLine field (40 by default, editable in the
            // Inspector), while the empty-list notice below passes a literal 40.
            if (sucursal.Direccion != null)
            {
                startY = PrintWrappedText(e, sucursal.Direccion.direccion, fontReg, Brushes.Black,
                            startX, startY, maxCharsPerLine, lineHeightSmall);
                startY = PrintWrappedText(e, $"{sucursal.Direccion.comuna}, {sucursal.Direccion.ciudad}",
                            fontReg, Brushes.Black, startX, startY, maxCharsPerLine, lineHeightSmall);
            }
        
        startY += 5; // Espacio extra

        // --- Mostrar que tipo de items se retiro ---
        // Encabezado de la tabla
        string headerLinea = "Código. Descrip. Cant. Ubicación";
        // The column header is a single bold line; the cursor then moves down one bold line
        // height.
        e.Graphics.DrawString(headerLinea, fontTodo, Brushes.Black, startX, startY);
        startY += lineHeightTitle; // salto de línea tras el encabezado

        // --- Filtrar los items con IdTipoItem == 1 (Productos) ---
        var listaItems = documento.ListaItem?.Items
            ?.FindAll(i => i.IdTipoItem == 1) // Filtra por IdTipoItem = 1 (Productos)
            ?? new List<Item>();

        // Only items with IdTipoItem 1 are listed; services and other item kinds are left out, and
        // a document with none of them prints a notice instead.
        if (listaItems.Count == 0)
        {
            startY = PrintWrappedText(e, "No hay productos disponibles.", fontReg, Brushes.Black,
                                        startX, startY, 40, lineHeightSmall);
        }
        else
        {
            // --- Se recorre cada producto y se imprime ---
            foreach (var item in listaItems)
            {
                // Definimos el ancho máximo por columna (ej. 50% del ancho imprimible para cada columna)
                float columnaWidth = e.MarginBounds.Width * 0.50f; 
                // Two half-width columns: the left holds code plus description and the right
                // quantity and stock location, each word-wrapped on its own.
                float columnaUbicacion = e.MarginBounds.Width * 0.50f; 

                // Dividimos la descripción y la cantidad en varias líneas si es necesario
                var descripcionLines = WrapTextPorAncho(e.Graphics, item.CodigoInterno + " " + item.Descripcion, fontReg, columnaWidth);
                // The location name comes from DataManager by IdUbicacionStock, using 0 when the
                // item has none.
                var BuscarUbicacion = DataManager.Instance.ObtenerNombreUbicacionPorId(item.IdUbicacionStock ?? 0);
                // N0 prints the quantity without decimal places, followed by a bar and the
                // location name.
                var cantUbicacion = $"x {item.Cantidad:N0} | {BuscarUbicacion}";
                var cantidadLines = WrapTextPorAncho(e.Graphics, cantUbicacion, fontReg, columnaUbicacion);

                // Determinamos el número de líneas que tendrá este ítem (el máximo entre descripción y cantidad)
                int maxLines = Math.Max(descripcionLines.Count, cantidadLines.Count);

                // Rows are drawn until the longer column runs out: a 3-line description next to a
                // 1-line quantity takes 3 rows with the right cell only on the first, then half a
                // line of spacing follows.
                for (int k = 0; k < maxLines; k++)
                {
                    if (k < descripcionLines.Count)
                    {
                        e.Graphics.DrawString(
                            descripcionLines[k],
                            fontReg,
                            Brushes.Black,
                            startX,   
                            startY
                        );
                    }

                    if (k < cantidadLines.Count)
                    {
                        // The right column starts one unit past the halfway point: with a 283-unit
                        // area, 141.5 + 1 units from startX.
                        float cantidadX = startX + columnaWidth + 1;
                        e.Graphics.DrawString(
                            cantidadLines[k],
                            fontReg,
                            Brushes.Black,
                            cantidadX,
                            startY
                        );
                    }

                    startY += lineHeightSmall;
                }

                startY += lineHeightSmall * 0.5f; // espaciado extra o separador
            }
        }

        // --- Fecha de Emisión ---
        startY += 10;
        // The emission date is the stored document date, centered in fontTodo.
        string fechaEmision = $"Fecha de Emisión: {documento.FechaEmision:dd/MM/yyyy HH:mm}";
        float fechaEmisionX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(fechaEmision, fontTodo).Width) / 2;
        e.Graphics.DrawString(fechaEmision, fontTodo, Brushes.Black, fechaEmisionX, startY);

        // Fin de la impresión
    };

    try
    {
        printDocument.Print();
        Debug.Log("Guía de despacho enviada a la impresora: " + selectedPrinter);
    }
    catch (Exception ex)
    {
        Debug.LogError("Error al imprimir: " + ex.Message);
    }
}


    /*
    *******************************************
    * IMPRIMIR RETIROS DE EFECTIVO             
    *******************************************
    */
    public void PrintRetiroDeEfectivo(RetiroResultViewModel retiro)
{
    // 1) Verificación de impresora seleccionada
    if (string.IsNullOrEmpty(selectedPrinter))
    {
        Debug.LogError("No se ha seleccionado ninguna impresora.");
        return;
    }

    // Prints a withdrawal receipt for the given retiro: logo, title, date, branch, amount,
    // cashier, receiver, optional comment and a signature line, on the same 295-wide roll and
    // margins as the warehouse slip.
    PrintDocument printDocument = new PrintDocument();
    printDocument.PrinterSettings.PrinterName = selectedPrinter;
    if (!printDocument.PrinterSettings.IsValid)
    {
        Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
        return;
    }

    // Configurar el tamaño de papel
    PaperSize paperSize = new PaperSize("Custom75mm", 295, 0);
    printDocument.DefaultPageSettings.PaperSize = paperSize;
    printDocument.DefaultPageSettings.Margins = new Margins(5, 7, 5, 7);

    printDocument.PrintPage += (sender, e) =>
    {
        float startX = e.MarginBounds.Left;
        float startY = e.MarginBounds.Top;
        // Cargar logo desde Resources
            Texture2D logoTexture = Resources.Load<Texture2D>("Logo"); // Sin extensión
            // A missing logo is logged here and the layout then starts at the margin top; with the
            // logo the text starts 135 units below it.
            if (logoTexture != null)
            {
                byte[] bytes = logoTexture.EncodeToPNG();
                using (var ms = new MemoryStream(bytes))
                {
                    using (var logoImage = System.Drawing.Image.FromStream(ms))
                    {
                        float imgX = e.MarginBounds.Left + (e.MarginBounds.Width - 120) / 2;
                        float imgY = e.MarginBounds.Top + 5; // Un pequeño padding superior
                        e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                        e.Graphics.DrawImage(logoImage, imgX, imgY, 120, 120); // Ajustar tamaño si es necesario
                        startY = imgY + 120 + 10; // Avanzar el Y después de la imagen
                    }
                }
            }
            else
            {
                Debug.LogWarning("No se pudo cargar el logo desde Resources.");
                // Continuar sin logo.
            }

        // The title font is bold 12 and the info font regular 10; both are created when the page
        // is drawn.
        Font fontTitle = new Font("Courier New", 12, FontStyle.Bold);
        Font fontInfo = new Font("Courier New", 10);



        // 2) Encabezado
        string titulo = "COMPROBANTE RETIRO DE EFECTIVO";
        float headerX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(titulo, fontTitle).Width) / 2;
        e.Graphics.DrawString(titulo, fontTitle, Brushes.Black, headerX, startY);
        // The title is centered and each following info line advances by the info font height plus
        // 3 units.
        startY += fontTitle.GetHeight(e.Graphics) + 5;
        

        // 3) Información del retiro
        // Fecha del retiro
        string fechaEmision = $"Fecha: {retiro.Fecha:dd/MM/yyyy HH:mm}";
        e.Graphics.DrawString(fechaEmision, fontInfo, Brushes.Black, startX, startY);
        startY += fontInfo.GetHeight(e.Graphics) + 3;

        // Sucursal
        e.Graphics.DrawString("Sucursal : " + retiro.NombreSucursal, fontInfo, Brushes.Black, startX, startY);
        startY += fontInfo.GetHeight(e.Graphics) + 3;
        
        // Monto del retiro (formateado, por ejemplo, en pesos chilenos)
        string montoRetiro = "Monto: $" + retiro.Monto.ToString("N0");
        // The amount on the previous line uses N0 in the current culture, not the es-ES formatting
        // of the closing report, so the thousands separator follows the machine's regional
        // settings.
        e.Graphics.DrawString(montoRetiro, fontInfo, Brushes.Black, startX, startY);
        startY += fontInfo.GetHeight(e.Graphics) + 3;
        
        // Receptor del dinero
        e.Graphics.DrawString("Cajero: " + retiro.NombreCajero, fontInfo, Brushes.Black, startX, startY);
        
        startY += fontInfo.GetHeight(e.Graphics) + 3;
        // Cashier and receiver are printed on separate lines, the cashier first, each as stored in
        // the withdrawal.
        e.Graphics.DrawString("Receptor: " + retiro.Receptor, fontInfo, Brushes.Black, startX, startY);
        
        startY += fontInfo.GetHeight(e.Graphics) + 3;
        
        // Comentario (si lo hay)
        if (!string.IsNullOrEmpty(retiro.Comentario))
        {
            // The comment is drawn as one line without wrapping and only when it is non-empty.
            e.Graphics.DrawString("Comentario: " + retiro.Comentario, fontInfo, Brushes.Black, startX, startY);
            startY += fontInfo.GetHeight(e.Graphics) + 3;
        }
        
        // 4) Cuadro para la firma del cajero


        startY += 100; // Espacio para la firma

        // (A) Dibuja una línea horizontal
        e.Graphics.DrawLine(
            Pens.Black,
            startX,                    // X inicial
            startY,                    // Y inicial
            e.MarginBounds.Right,      // X final (ancho total del área imprimible)
            startY                     // Y final (misma altura)
        );
        // The signature line spans the full printable width 100 units below the last field, and
        // its caption sits 5 units under it.
        startY += 5;
        e.Graphics.DrawString("Firma:", fontInfo, Brushes.Black, startX, startY);
       
    };

    // 5) Lanzar la impresión
    try
    {
        printDocument.Print();
        Debug.Log("Comprobante Retiro de Efectivo enviado a la impresora: " + selectedPrinter);
    }
    catch (Exception ex)
    {
        Debug.LogError("Error al imprimir comprobante: " + ex.Message);
    }
}

/// <summary>
/// Genera un archivo HTML con la Orden de Trabajo y lo abre en el navegador predeterminado.
/// </summary>
public void GenerarHTMLOrdenTrabajoYAbrir(AltaOrdenDeTrabajoViewModel ot)
{
    // The heading number comes from DataManager.Instance.ordenConsultada while every other field
    // comes from the ot argument, so both must describe the same order.
    int numeroOT = DataManager.Instance.ordenConsultada.NumeroOrden;
    // The HTML is built by concatenating strings section by section; MostrarValor fills empty
    // fields with underscores so the printed form leaves room to write by hand.
    string html = $@"
            <!DOCTYPE html>
            <html lang='es'>
            <head>
                <meta charset='UTF-8'>
                <title>Orden de Trabajo N° {numeroOT}</title>
                <style>
                    body {{
                        font-family: 'Courier New', monospace;
                        font-size: 10pt;
                        margin: 30px;
                        line-height: 1.2;
                    }}
                    h1 {{
                        text-align: center;
                        font-size: 14pt;
                    }}
                    .seccion {{
                        margin-top: 20px;
                    }}
                    .datos {{
                        display: flex;
                        justify-content: space-between;
                    }}
                    .columna {{
                        width: 48%;
                    }}
                    .tabla {{
                        width: 100%;
                        border-collapse: collapse;
                        margin-top: 10px;
                    }}
                    .tabla th, .tabla td {{
                        border: 1px solid #000;
                        padding: 4px;
                        text-align: left;
                    }}
                    .subrayado {{
                        display: block;
                        margin-top: 4px;
                        font-family: monospace;
                    }}
                </style>
            </head>
            <body onload='window.print()'>
                <h1>Orden de Trabajo - N° {numeroOT}</h1>
                <div class='datos'>
                    <div class='columna'>
                        <strong>Fecha Entrada:</strong> {ot.FechaEntrada:dd/MM/yyyy HH:mm}<br>
                        <strong>Estado:</strong> {ConvertirEstadoOT(ot.IdEstadoOT)}<br>
                        <strong>Solicitante:</strong> {MostrarValor(ot.Solicitante)}<br>
                        <strong>Supervisor:</strong> {CodificarHtml(DataManager.Instance.ObtenerNombreColaboradorPorId(ot.IdSupervisor))}
                    </div>
                    <div class='columna'>
                        <strong>Fecha Salida:</strong> {(ot.FechaSalida?.ToString("dd/MM/yyyy HH:mm") ?? "_________")}<br>
                        <strong>Cliente:</strong> {MostrarValor(ot.NombreCliente)} ({MostrarValor(ot.RutCliente)})<br>
                        <strong>Dirección:</strong> {MostrarValor(ot.DireccionCliente)}<br>
                        <strong>Teléfono:</strong> {MostrarValor(ot.TelefonoCliente)}<br>
                        <strong>Email:</strong> {MostrarValor(ot.EmailCliente)}
                    </div>
                </div>

                <div class='seccion'>
                    <strong>Vehículo:</strong><br>
                    Patente: {MostrarValor(ot.PatenteVehiculo)} Marca: {MostrarValor(ot.Marca)} Modelo: {MostrarValor(ot.Modelo)} Año: {MostrarValor(ot.Year?.ToString())}<br>
                    Kilometraje Entrada: {MostrarValor(ot.Kilometraje?.ToString())} Salida: {MostrarValor(ot.KilometrajeSalida?.ToString())}<br>
                    Chasis: {MostrarValor(ot.Chassis)} Motor: {MostrarValor(ot.Motor)}<br>
                    Aire: {MostrarValor(ot.Faire)} Aceite: {MostrarValor(ot.Faceite)} Comb.: {MostrarValor(ot.Fcomb)}<br>
                    Color: {MostrarValor(ot.Color)} Trasera: {MostrarValor(ot.Trasera)} Delantera: {MostrarValor(ot.Delantera)}<br>
                    Próximo Servicio: {MostrarValor(ot.ProximoServicio.HasValue ? ot.ProximoServicio + " km" : null)}
                </div>

                <div class='seccion'>
                    <strong>Comentarios de Entrada:</strong><br>
                    {FormatearComentarioConLineas(ot.Comentario)}
                </div>

                <div class='seccion'>
                    <strong>Comentarios de Salida:</strong><br>
                    {FormatearComentarioConLineas(ot.ComentarioSalida ?? "Sin comentarios de salida")}
                </div>
                <div class='seccion'>
                    <strong>Ítems - Productos</strong>
                    <table class='tabla'>
                        <tr><th>Código</th><th>Descripción</th><th>Cantidad</th><th>Total</th></tr>";
    // Items with IdTipoItem 2 are treated as services and everything else goes into the products
    // table; quantities use the default ToString and totals N0.
    foreach (var item in ot.ListaItem.Items.Where(i => i.IdTipoItem != 2))
    {
        html += $"<tr><td>{CodificarHtml(item.CodigoInterno)}</td><td>{CodificarHtml(item.Descripcion)}</td><td>{item.Cantidad}</td><td>${item.ValorTotal:N0}</td></tr>";
    }

    html += @"
                    </table>
                </div>

                <div class='seccion'>
                    <strong>Ítems - Servicios</strong>
                    <table class='tabla'>
                        <tr><th>Código</th><th>Descripción</th><th>Cantidad</th><th>Total</th></tr>";
    foreach (var item in ot.ListaItem.Items.Where(i => i.IdTipoItem == 2))
    {
        html += $"<tr><td>{CodificarHtml(item.CodigoInterno)}</td><td>{CodificarHtml(item.Descripcion)}</td><td>{item.Cantidad}</td><td>${item.ValorTotal:N0}</td></tr>";
    }

    html += @"
                    </table>
                </div>

                <div class='seccion'>
                    <strong>Mecánicos</strong>
                    <table class='tabla'>
                        <tr><th>Servicio</th><th>Mecánico</th><th>Precio</th></tr>";
    // Mechanic rows come from OperadoresServicios; the price is the catalogue price of the service
    // from DataManager, not an item total, and 0 when the service is unknown.
    foreach (var opServ in ot.OperadoresServicios)
    {
        string nombreServicio = DataManager.Instance.ObtenerServicioPorId(opServ.IdServicio)?.Nombre ?? "No disponible";
        // A null IdOperador is looked up as id 0, and a null name shows as 'No disponible'.
        string mecanico = DataManager.Instance.ObtenerNombreColaboradorPorId(opServ.IdOperador ?? 0) ?? "No disponible";
        decimal precio = DataManager.Instance.ObtenerServicioPorId(opServ.IdServicio)?.Precio ?? 0;
        html += $"<tr><td>{CodificarHtml(nombreServicio)}</td><td>{CodificarHtml(mecanico)}</td><td>${precio:N0}</td></tr>";
    }

    // The totals repeat the product/service split used by the tables, so the general total is the
    // sum of every item ValorTotal.
    decimal totalProductos = ot.ListaItem.Items.Where(i => i.IdTipoItem != 2).Sum(i => i.ValorTotal);
    decimal totalServicios = ot.ListaItem.Items.Where(i => i.IdTipoItem == 2).Sum(i => i.ValorTotal);
    decimal total = totalProductos + totalServicios;
    html += $@"
                    </table>
                </div>

                <div class='seccion'>
                    <strong>Total Productos:</strong> ${totalProductos:N0}<br>
                    <strong>Total Servicios:</strong> ${totalServicios:N0}<br>
                    <strong>TOTAL GENERAL:</strong> ${total:N0}
                </div>

                <div class='seccion'>
                    Esta OT no representa una boleta o voucher de pago, los valores señalados pueden variar.
                </div>

                <div class='seccion'>
                    Firma Cliente recibe conforme __________________________
                </div>

            </body>
            </html>";

    // The file name depends only on the OT number, so regenerating the same order overwrites its
    // previous HTML.
    string filePath = Path.Combine(Application.persistentDataPath, $"OT_{numeroOT}.html");
    File.WriteAllText(filePath, html);
    Application.OpenURL("file:///" + filePath);
}

/// <summary>
/// Returns a blank of underscores for null or empty values and the HTML-encoded text otherwise, so
/// unfilled fields print as fill-in blanks.
/// </summary>
private string MostrarValor(string valor)
{
    return string.IsNullOrEmpty(valor) ? "__________" : CodificarHtml(valor);
}

/// <summary>
/// Encodes the ToString of any value for HTML text; null becomes an empty string, so it can be
/// interpolated without checks.
/// </summary>
private static string CodificarHtml(object valor)
{
    return System.Net.WebUtility.HtmlEncode(valor?.ToString() ?? "");
}

private string FormatearComentarioConLineas(string comentario)
{
    // Splits on '\n' and pads the list with single spaces up to 5 lines, so the section always
    // shows at least five ruled lines while longer comments keep all of theirs.
    var lineas = (comentario ?? "").Split('\n').ToList();
    while (lineas.Count < 5) lineas.Add(" ");

    StringBuilder sb = new StringBuilder();
    foreach (var linea in lineas)
    {
        // PadRight(90, '_') fills each line with underscores up to 90 characters before encoding:
        // 'Frenos' gains 84 underscores, and a line already 90 or longer is unchanged. A '\r' left
        // by Windows line endings counts toward the 90.
        sb.Append("<div class='subrayado'>" + CodificarHtml(linea.PadRight(90, '_')) + "</div>");
    }

    return sb.ToString();
}


    /// <summary>
    /// A4 spooler version of the work order, drawn on one page with fixed x offsets sized for the
    /// 787-unit-wide area: header, dates, state and client columns, vehicle grid, ruled comment
    /// areas, item and mechanic tables, totals and signature.
    /// </summary>
    public void PrintAltaOrdenDeTrabajo(AltaOrdenDeTrabajoViewModel ot)
    {

     

        if (string.IsNullOrEmpty(selectedPrinter))
        {
            Debug.LogError("No se ha seleccionado ninguna impresora.");
            return;
        }
        // 1) Asignar número de OT
        int NumeroOT = DataManager.Instance.ordenConsultada.NumeroOrden;
        // As in the HTML version, the printed number comes from ordenConsultada, not from ot.
        PrintDocument printDocument = new PrintDocument();
        printDocument.PrinterSettings.PrinterName = selectedPrinter;
        
        if (!printDocument.PrinterSettings.IsValid)
        {
            Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
            return;
        }


        // 2) Configurar tamaño de papel (A4)
        PaperSize A4 = new PaperSize("A4", 827, 1169);
        // 827 by 1169 hundredths of an inch is A4; 20-unit margins place MarginBounds at x 20, 787
        // wide by 1129 high.
        printDocument.DefaultPageSettings.PaperSize = A4;
        printDocument.DefaultPageSettings.Margins = new Margins(20, 20, 20, 20);

        // 2.1) Establecer el nombre de documento que aparece en la cola de impresión
        if (ot != null)
        {
            // Ejemplo: "OT_133_21-2-2025"
            string numeroOT = NumeroOT.ToString() ?? "SinNumero";
            string fechaHoy = DateTime.Now.ToString("dd-MM-yyyy");
            // DocumentName is the name shown in the Windows print queue, e.g. OT_133_<dd-MM-yyyy>
            // with today's date.
            printDocument.DocumentName = $"OT_{numeroOT}_{fechaHoy}";
        }
        else
        {
            // Caso en que no haya OT (o no desees cambiar el nombre)
            printDocument.DocumentName = "OT_SinDatos";
        }

        printDocument.PrintPage += (sender, e) =>
        {
           // Obtenemos posición inicial con base en el área imprimible
            float startX = e.MarginBounds.Left;
            float startY = e.MarginBounds.Top;

            // Definimos fuentes
            Font titleFont    = new Font("Arial", 14, FontStyle.Bold);
            Font normalFont   = new Font("Arial", 10);
            // The work order uses Arial rather than the Courier New of the roll receipts, so its
            // fixed column offsets assume proportional text.
            Font boldFont     = new Font("Arial", 10, FontStyle.Bold);

            float lineHeight = normalFont.GetHeight(e.Graphics);
            // lineHeight, the 10-point height, drives almost every row; titleHeight is used only
            // after the heading.
            float titleHeight = titleFont.GetHeight(e.Graphics);

            // ========== Encabezado: Título y Número de OT ==========
            string tituloOT = $"Orden de Trabajo - N° {NumeroOT}";
            float tituloX = e.MarginBounds.Left + (e.MarginBounds.Width - e.Graphics.MeasureString(tituloOT, titleFont).Width) / 2;
            e.Graphics.DrawString(tituloOT, titleFont, Brushes.Black, tituloX, startY);
            startY += titleHeight + 5;

            // === Datos de la OT  ===
            e.Graphics.DrawString("Fecha Entrada:", boldFont, Brushes.Black, startX, startY);
            // Label and value pairs use fixed offsets: the value sits 150 units after its label,
            // and the second pair starts 400 units in with its value at 550.
            e.Graphics.DrawString(ot.FechaEntrada?.ToString("dd/MM/yyyy HH:mm") ?? "_________",
                                     normalFont, Brushes.Black, startX + 150, startY);

            e.Graphics.DrawString("Fecha Salida:", boldFont, Brushes.Black, startX + 400, startY);
            e.Graphics.DrawString(ot.FechaSalida?.ToString("dd/MM/yyyy HH:mm") ?? "_________",
                                     normalFont, Brushes.Black, startX + 550, startY);
            startY += lineHeight + 5;

            
            // ========== Datos del Cliente (derecha) ==========
            // Partimos dos columnas para dividir mejor el espacio
            float leftColumnX  = startX;                      // Lado izquierdo
            // Two columns below the dates: the left at the margin and the right half the width in,
            // 393 of 787 by integer division, each with its own cursor.
            float rightColumnX = startX + (e.MarginBounds.Width / 2);  // Lado derecho
            float leftStartY   = startY;
            float rightStartY  = startY;

            // Columna izquierda (Estado, Solicitante, Supervisor)
            e.Graphics.DrawString("Estado:", boldFont, Brushes.Black, leftColumnX, leftStartY);
            e.Graphics.DrawString(ConvertirEstadoOT(ot.IdEstadoOT), normalFont, Brushes.Black, leftColumnX + 100, leftStartY);
            // Only the Estado row adds the extra 5 units; the rows below it advance by exactly one
            // line.
            leftStartY += lineHeight + 5;

            e.Graphics.DrawString("Solicitante:", boldFont, Brushes.Black, leftColumnX, leftStartY);
            e.Graphics.DrawString(ot.Solicitante ?? "_________", normalFont, Brushes.Black, leftColumnX + 100, leftStartY);
            leftStartY += lineHeight;

            e.Graphics.DrawString("Supervisor:", boldFont, Brushes.Black, leftColumnX, leftStartY);
            // The supervisor name is looked up by id when the page is drawn.
            string nombreColaborador = DataManager.Instance.ObtenerNombreColaboradorPorId(ot.IdSupervisor);
            e.Graphics.DrawString(nombreColaborador, normalFont, Brushes.Black, leftColumnX + 100, leftStartY); // Dejar espacio para Nombre
            leftStartY += lineHeight;

            // Columna derecha (Cliente y datos asociados)
            e.Graphics.DrawString("Cliente:", boldFont, Brushes.Black, rightColumnX, rightStartY);
            // Client name and RUT wrap inside the right column, whose text starts 100 units in and
            // may use half the width minus 100 (293 units); the call returns the cursor below its
            // last line.
            rightStartY = PrintWrappedTextWithMaxWidth( // rightStartY
                e, $"{ot.NombreCliente} ({ot.RutCliente})",
                normalFont,
                Brushes.Black,
                rightColumnX + 100,    // Dibujar dentro de la columna derecha
                rightStartY,           // Dibujar en la misma altura que las etiquetas, ya corregido
                e.MarginBounds.Width / 2 - 100, // Hasta la mitad de la página
                lineHeight
            );

            // Datos de Cliente
            if (!string.IsNullOrEmpty(ot.DireccionCliente))
            {
                e.Graphics.DrawString("Dirección:", boldFont, Brushes.Black, rightColumnX, rightStartY);
                rightStartY = PrintWrappedTextWithMaxWidth(
                    e,
                    ot.DireccionCliente,
                    normalFont,
                    Brushes.Black,
                    rightColumnX + 100,
                    rightStartY,
                    e.MarginBounds.Width / 2 - 100,
                    lineHeight
                );
            }
            // Phone and email are printed only when present, without wrapping, each advancing the
            // right column by one line.
            if (!string.IsNullOrEmpty(ot.TelefonoCliente))
            {
                e.Graphics.DrawString("Teléfono:", boldFont, Brushes.Black, rightColumnX, rightStartY);
                e.Graphics.DrawString(ot.TelefonoCliente, normalFont, Brushes.Black,
                                      rightColumnX + 100, rightStartY);
                rightStartY += lineHeight;
            }
            if (!string.IsNullOrEmpty(ot.EmailCliente))
{
                e.Graphics.DrawString("Email:", boldFont, Brushes.Black, rightColumnX, rightStartY);
                e.Graphics.DrawString(ot.EmailCliente, normalFont, Brushes.Black, rightColumnX + 100, rightStartY);
                rightStartY += lineHeight;
            }


            // Ajustamos startY para la siguiente sección, según la columna más “alta”
            startY = Math.Max(leftStartY, rightStartY);
            // The vehicle section starts below whichever column ended lower, plus 5 units.
            startY += 5; // Separación vertical

            // ========== Datos del Vehículo ==========
            // Títulos para la sección
            e.Graphics.DrawString("Vehículo:", boldFont, Brushes.Black, startX, startY);
            startY += lineHeight;

            // Crear un arreglo de pares [ {Label, Valor}, ... ]
            //    para iterar y dibujar en columnas.
            string[][] vehicleData = new string[][]
            {
                new string[] { 
                    "Patente:", 
                    !string.IsNullOrEmpty(ot.PatenteVehiculo) ? ot.PatenteVehiculo : "__________"
                },
                new string[] { 
                    "Marca:", 
                    !string.IsNullOrEmpty(ot.Marca) ? ot.Marca : "__________"
                },
                new string[] { 
                    "Modelo:", 
                    !string.IsNullOrEmpty(ot.Modelo) ? ot.Modelo : "__________"
                },
                new string[] { 
                    "Año:", 
                    ot.Year.HasValue 
                        ? $"{ot.Year}" 
                        : "__________" 
                },

                new string[] { 
                    "Kilometraje Entrada:", 
                    ot.Kilometraje.HasValue 
                        ? $"{ot.Kilometraje}" 
                        : "__________" 
                },

                new string[] { 
                    "Kilometraje Salida:", 
                    ot.KilometrajeSalida.HasValue 
                        ? $"{ot.KilometrajeSalida}" 
                        : "__________" 
                },

                new string[] { 
                    "Chasis:", 
                    !string.IsNullOrEmpty(ot.Chassis) ? ot.Chassis : "__________"
                },
                new string[] { 
                    "Versión:", 
                    !string.IsNullOrEmpty(ot.Version) ? ot.Version : "__________"
                },
                new string[] { 
                    "Motor:", 
                    !string.IsNullOrEmpty(ot.Motor) ? ot.Motor : "__________"
                },
                new string[] { 
                    "Filt.Aire:", 
                    !string.IsNullOrEmpty(ot.Faire) ? ot.Faire : "__________"
                },
                new string[] { 
                    "Filt.Aceite:", 
                    !string.IsNullOrEmpty(ot.Faceite) ? ot.Faceite : "__________"
                },
                new string[] { 
                    "Filt.Comb:", 
                    !string.IsNullOrEmpty(ot.Fcomb) ? ot.Fcomb : "__________"
                },
                new string[] { 
                    "Color:", 
                    !string.IsNullOrEmpty(ot.Color) ? ot.Color : "__________"
                },
                new string[] { 
                    "Trasera:", 
                    !string.IsNullOrEmpty(ot.Trasera) ? ot.Trasera : "__________"
                },
                new string[] { 
                    "Delantera:", 
                    !string.IsNullOrEmpty(ot.Delantera) ? ot.Delantera : "__________"
                },
                new string[] { 
                    "Próximo Servicio:", 
                    ot.ProximoServicio.HasValue 
                        ? $"{ot.ProximoServicio} km" 
                        : "__________" 
                }
            };

            // Dibujo en columnas dentro de la sección del Vehículo
            float columnWidthVeh = e.MarginBounds.Width / 4; // ancho / 4 por cada label+valor
            // Vehicle fields go four per row: MarginBounds.Width / 4 is integer division, 787 / 4
            // = 196, giving columns at x 20, 216, 412 and 608. After the fourth, 804 + 196 exceeds
            // the right edge 807, so the next field wraps; the 16 entries fill four rows.
            float colLabelX      = startX;                   // Columna lado izquierdo
            float currentVeh_Y   = startY;
            for (int i = 0; i < vehicleData.Length; i++)
            {
                var pair   = vehicleData[i];
                var label  = pair[0];
                var value  = pair[1];

                // Dibujar label en la columna actual
                e.Graphics.DrawString(label, normalFont, Brushes.Black, colLabelX, currentVeh_Y);

                // Dibujar valor un poco a la derecha del label
                e.Graphics.DrawString(value, normalFont, Brushes.Black, colLabelX + e.Graphics.MeasureString(label, normalFont).Width + 5, currentVeh_Y);

                // Avanzar a la siguiente columna de la misma fila.
                colLabelX += columnWidthVeh;

                // Si ya nos excedemos del margen, pasamos a la siguiente fila
                if (colLabelX + columnWidthVeh > e.MarginBounds.Right)
                {
                    colLabelX = startX;
                    // Wrapping resets x to the left margin and moves down one line; because the
                    // sixteenth entry also wraps, currentVeh_Y ends one line below the last row.
                    currentVeh_Y += lineHeight;
                }
            }

            // Saltar una línea adicional tras dibujar la sección de Vehículo
            startY = currentVeh_Y + lineHeight; // Reducir el espacio adicional
            // startY was set one line past currentVeh_Y, which already sits below the grid, so a
            // blank line plus 5 units separates the vehicle data from the comments.
            startY += 5; // Reducir el espacio vertical entre secciones

            // ========== Comentario de Entrada ==========
            e.Graphics.DrawString("Comentarios de Entrada:", boldFont, Brushes.Black, startX, startY);
            startY += lineHeight;
            var comentarioEntrada = !string.IsNullOrEmpty(ot.Comentario) ? ot.Comentario : "Sin comentarios de Entrada";
            // The entry comment wraps across the full width; a missing comment prints a
            // placeholder sentence instead.
            startY = PrintWrappedTextWithMaxWidth(
                    e,
                    comentarioEntrada,
                    normalFont,
                    Brushes.Black,
                    startX,
                    startY,
                    e.MarginBounds.Width,
                    lineHeight
                );

            // Steps back one line so the 13 underscore lines start on the last comment line,
            // underlining it, and the rest leave space to write by hand.
            startY -= lineHeight;
            for (int i = 0; i < 13; i++)
            {
                // Each ruled line is 100 underscores in Arial 10 drawn without clipping, so its
                // length depends on the font rather than on MarginBounds.
                e.Graphics.DrawString(new string('_', 100), normalFont, Brushes.Black, startX, startY);
                startY += lineHeight;
            }

            startY += 5;
            // ========== Comentario de Salida ==========
            e.Graphics.DrawString("Comentarios de Salida:", boldFont, Brushes.Black, startX, startY);
            startY += lineHeight;
            // The exit comment follows the same pattern: wrapped text or a placeholder, then a
            // step back and 13 ruled lines.
            var comentarioSalida = !string.IsNullOrEmpty(ot.ComentarioSalida) ? ot.ComentarioSalida : "Sin comentarios de salida";
            startY = PrintWrappedTextWithMaxWidth(
                    e,
                    comentarioSalida,
                    normalFont,
                    Brushes.Black,
                    startX,
                    startY,
                    e.MarginBounds.Width,
                    lineHeight
                );

            startY -= lineHeight;
            for (int i = 0; i < 13; i++)
            {
                e.Graphics.DrawString(new string('_', 100), normalFont, Brushes.Black, startX, startY);
                startY += lineHeight;
            }

            // A full blank line precedes the tables; items are split as in the HTML, IdTipoItem 2
            // as a service and anything else as a product.
            startY += lineHeight;
            // ========== Ítems - Productos (Items productos y servicios por separado) ==========
            
            // Sección Ítems - Productos
            if (ot.ListaItem.Items.Any(i => i.IdTipoItem != 2))
            {
                e.Graphics.DrawString("Ítems - Productos", boldFont, Brushes.Black, startX, startY);
                startY += lineHeight + 3;

                string[] productosHeaders = { "Código Interno", "Descripción", "Cantidad", "Valor Total" };
                // The fixed widths 150 + 400 + 80 + 150 = 780 fit inside the 787-unit area;
                // DrawRow does not clip, so TruncateText first shortens code and description to
                // their columns.
                float[] productosColumnWidths = { 150, 400, 80, 150 };
                DrawRow(e, productosHeaders, boldFont, Brushes.Black, startX, startY, productosColumnWidths);
                startY += lineHeight;

                foreach (var item in ot.ListaItem.Items.Where(i => i.IdTipoItem != 2))
                {
                    string[] productosValues = {
                        TruncateText(item.CodigoInterno, e, productosColumnWidths[0], normalFont),
                        TruncateText(item.Descripcion, e, productosColumnWidths[1], normalFont),
                        item.Cantidad.ToString(),
                        "$" + item.ValorTotal.ToString("N0")
                    };
                    // Quantity and total are not truncated, relying on the 80- and 150-unit
                    // columns being wide enough.
                    DrawRow(e, productosValues, normalFont, Brushes.Black, startX, startY, productosColumnWidths);
                    startY += lineHeight;
                }
            }
            else
            {
                e.Graphics.DrawString("No hay productos en esta OT.", normalFont, Brushes.Black, startX, startY);
                startY += lineHeight;
            }

            startY += 5; // Separación extra antes de los servicios

            // Sección Ítems - Servicios
            if (ot.ListaItem.Items.Any(i => i.IdTipoItem == 2))
            {
                e.Graphics.DrawString("Ítems - Servicios", boldFont, Brushes.Black, startX, startY);
                startY += lineHeight + 3;

                // Encabezado: Usar anchos dinámicos
                string[] serviciosHeaders = { "Código Interno", "Descripción", "Cantidad", "Valor Total" };
                float[] serviciosColumnWidths = { 150, 400, 80, 150 };
                DrawRow(e, serviciosHeaders, boldFont, Brushes.Black, startX, startY, serviciosColumnWidths);
                startY += lineHeight;

                // Filas: Ajustar texto dinámicamente
                foreach (var item in ot.ListaItem.Items.Where(i => i.IdTipoItem == 2))
                {
                    string[] serviciosValues = {
                        TruncateText(item.CodigoInterno, e, serviciosColumnWidths[0], normalFont),
                        TruncateText(item.Descripcion, e, serviciosColumnWidths[1], normalFont),
                        item.Cantidad.ToString(),
                        "$" + item.ValorTotal.ToString("N0")
                    };
                    DrawRow(e, serviciosValues, normalFont, Brushes.Black, startX, startY, serviciosColumnWidths);
                    startY += lineHeight;
                }
            }
            else
            {
                e.Graphics.DrawString("No hay servicios en esta OT.", normalFont, Brushes.Black, startX, startY);
                startY += lineHeight;
            }
            

            // ========== Ítems - Servicios y Mecanicos realizados (Separados) ==========
            startY += 5;
            // ========== Ítems - Servicios y Mecanicos realizados ==========
            // Nuevo bloque para mostrar los mecánicos asociados a los servicios
            if (ot.OperadoresServicios.Any())
            {
                e.Graphics.DrawString("Mecanicos", boldFont, Brushes.Black, startX, startY);
                startY += lineHeight + 3;

                // Encabezado para los mecánicos
                string[] mecanicosHeaders = { "Nombre Servicio", "Mecanico", "Precio" };
                // Mechanic columns total 750 units: service name, mechanic name and price.
                float[] mecanicosColumnWidths = { 300, 300, 150 };
                DrawRow(e, mecanicosHeaders, boldFont, Brushes.Black, startX, startY, mecanicosColumnWidths);
                startY += lineHeight;

                // Filas con datos de cada mecánico
                foreach (var opServ in ot.OperadoresServicios)
                {
                    var servicio = DataManager.Instance.ObtenerServicioPorId(opServ.IdServicio);
                    var mecanico = DataManager.Instance.ObtenerNombreColaboradorPorId(opServ.IdOperador ?? 0);
                    // When the service is unknown the Precio part is null and the price cell shows
                    // only '$'.
                    string[] mecanicosValues = {
                        TruncateText(servicio?.Nombre ?? "No disponible", e, mecanicosColumnWidths[0], normalFont),
                        TruncateText(mecanico ?? "No disponible", e, mecanicosColumnWidths[1], normalFont),
                        "$" + (servicio?.Precio.ToString("N0"))
                    };
                    DrawRow(e, mecanicosValues, normalFont, Brushes.Black, startX, startY, mecanicosColumnWidths);
                    startY += lineHeight;
                }
            }
            else
            {
                e.Graphics.DrawString("No hay Mecanicos asignados en esta OT.", normalFont, Brushes.Black, startX, startY);
                startY += lineHeight;
            }
            
            // ========== Totales ==========
            startY += 5;
            // Totals repeat the product/service split of the tables, so TOTAL GENERAL covers every
            // item in ListaItem.
            var itemsProductos = ot.ListaItem.Items.Where(item => item.IdTipoItem != 2).ToList();
            var itemsServicios = ot.ListaItem.Items.Where(item => item.IdTipoItem == 2).ToList();
            decimal totalProductos = itemsProductos.Sum(item => item.ValorTotal);
            decimal totalServicios = itemsServicios.Sum(item => item.ValorTotal);
            decimal total = totalProductos + totalServicios;

            e.Graphics.DrawString($"Total Productos: ${totalProductos.ToString("N0")}", boldFont, Brushes.Black, startX, startY);
            startY += lineHeight;
            e.Graphics.DrawString($"Total Servicios: ${totalServicios.ToString("N0")}", boldFont, Brushes.Black, startX, startY);
            startY += lineHeight;
            // TOTAL GENERAL uses the 14-point title font, but the cursor then moves down two
            // 10-point lines.
            e.Graphics.DrawString($"TOTAL GENERAL: ${total.ToString("N0")}", titleFont, Brushes.Black, startX, startY);
            startY += lineHeight * 2;
            e.Graphics.DrawString($"Esta OT no representa una boleta o voucher de pago, los valores señalados pueden variar.", normalFont, Brushes.Black, startX, startY);
            // Saltar línea para separar del final

            // se necesitan 3 saltos de línea para que se vea bien
            startY += lineHeight * 3;
            // ========== Firma ==========
            e.Graphics.DrawString("Firma Cliente recibe conforme __________________________", boldFont, Brushes.Black, startX, startY);

        };

        // 4) Lanzar impresión
        try
        {
            printDocument.Print();
            Debug.Log($"OT enviada a la impresora: {selectedPrinter}");
        }
        catch (Exception ex)
        {
            Debug.LogError("Error al imprimir OT: " + ex.Message);
        }
    }
    public void ImprimirReporteMensualExcel()
    {

      // Both monthly exports read reporteMensualImpresion, which must be loaded before either
      // button is pressed.
      GenerarExcelReporteMensual(DataManager.Instance.reporteMensualImpresion.ventas, DataManager.Instance.reporteMensualImpresion.totalRetiros);
    }
    public void ImprimirReporteMensualHtml()
    {   
        GenerarHTMLReporteMensualYAbrir(DataManager.Instance.reporteMensualImpresion.ventas, DataManager.Instance.reporteMensualImpresion.totalRetiros);
    }
     /// <summary>
     /// Writes the monthly sales table as HTML: one row per day with the amount of each payment
     /// method, a totals row, the month's withdrawals and the net total, then opens it for
     /// printing.
     /// </summary>
     public void  GenerarHTMLReporteMensualYAbrir(
    List<TotalesRecaudadosPorDiaViewModel> ventas,
    decimal totalRetiros)
    {
        // Obtener datos de contexto
        string nombreSucursal = DataManager.Instance.sucursalActual.Nombre;
        string nombreSolicita = DataManager.Instance.Credenciales.nombre;
        string fechaEmision = DateTime.Now.ToString("dd/MM/yyyy");
        string fechaHoraEmision = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
        // The month title comes from the first row's date with Spanish month names, such as
        // 'marzo' followed by the year; an empty list gives an empty title.
        string mesNombre = ventas.FirstOrDefault()?.Fecha.ToString("MMMM yyyy", new CultureInfo("es-ES")) ?? "";

        // Calcular totales por método
        decimal totalEfectivo = ventas.Sum(v => v.Efectivo);
        decimal totalDebito = ventas.Sum(v => v.TarjetaDebito);
        decimal totalCredito = ventas.Sum(v => v.TarjetaCredito);
        decimal totalTransfer = ventas.Sum(v => v.TransferenciaBancaria);
        decimal totalCheque = ventas.Sum(v => v.Cheque);
        decimal totalCuentaCorriente = ventas.Sum(v => v.CuentaCorriente);
        // totalVenta sums TotalRecaudado, and the net total is that minus the totalRetiros passed
        // in.
        decimal totalVenta = ventas.Sum(v => v.TotalRecaudado);

        // Calcular total neto (ventas - retiros)
        decimal totalNeto = totalVenta - totalRetiros;

        // Generar HTML
        StringBuilder html = new StringBuilder();
        html.AppendLine("<html><head><meta charset='UTF-8'><style>");
        // Style rules and the body open tag; onload='window.print()' opens the print dialog when
        // the page loads.
        html.AppendLine("body { font-family: 'Courier New'; font-size: 10pt; margin: 20px; } table { border-collapse: collapse; width: 100%; } th, td { border: 1px solid black; padding: 4px; text-align: right; } th { background-color: #ddd; }</style></head><body onload='window.print()'>");

        html.AppendLine($"<h2>Reporte Mensual de Ventas - {CodificarHtml(mesNombre)}</h2><p><strong>Sucursal:</strong> {CodificarHtml(nombreSucursal)}<br/><strong>Solicita reporte:</strong> {CodificarHtml(nombreSolicita)}<br/><strong>Fecha de generación:</strong> {fechaHoraEmision}</p>");
        html.AppendLine("<table><thead><tr><th style='text-align:left;'>Fecha</th><th>Efectivo</th><th>Débito</th><th>Crédito</th><th>Transferencia</th><th>Cheque</th><th>Cta. Corriente</th><th>Total</th></tr></thead><tbody>");

        // One row per day in list order, with amounts formatted with N0 in the current culture.
        foreach (var v in ventas)
        {
            html.AppendLine($"<tr><td style='text-align:left;'>{v.Fecha:dd/MM/yyyy}</td><td>{v.Efectivo:N0}</td><td>{v.TarjetaDebito:N0}</td><td>{v.TarjetaCredito:N0}</td><td>{v.TransferenciaBancaria:N0}</td><td>{v.Cheque:N0}</td><td>{v.CuentaCorriente:N0}</td><td>{v.TotalRecaudado:N0}</td></tr>");
        }

        html.AppendLine($"<tr><th style='text-align:left;'>TOTALES</th><th>{totalEfectivo:N0}</th><th>{totalDebito:N0}</th><th>{totalCredito:N0}</th><th>{totalTransfer:N0}</th><th>{totalCheque:N0}</th><th>{totalCuentaCorriente:N0}</th><th>{totalVenta:N0}</th></tr>");
        // colspan='7' spans the date and six method columns, so the withdrawal and net figures
        // fall under the Total column.
        html.AppendLine($"<tr><td style='text-align:left;' colspan='7'><strong>Retiros del mes</strong></td><td>{totalRetiros:N0}</td></tr>");
        html.AppendLine($"<tr><td style='text-align:left;' colspan='7'><strong>Total Mensual</strong></td><td>{totalNeto:N0}</td></tr>");

        html.AppendLine("</tbody></table></body></html>");

        // The file is named after today's date, so reports generated on the same day overwrite
        // each other.
        string filePath = Path.Combine(Application.persistentDataPath, $"Reporte_Mensual_{fechaEmision.Replace("/", "-")}.html");
        File.WriteAllText(filePath, html.ToString());
        Application.OpenURL("file:///" + filePath);
    }

    /// <summary>
    /// Writes the monthly figures as comma-separated text to ReporteMensual.csv, overwritten on
    /// each run, and opens it with the default handler for .csv files.
    /// </summary>
    public void GenerarExcelReporteMensual(
    List<TotalesRecaudadosPorDiaViewModel> ventas,
    decimal totalRetiros)
    {
        StringBuilder csv = new StringBuilder();
        csv.AppendLine("Fecha,Efectivo,Debito,Credito,Transferencia,Cheque,CtaCorriente,Total");

        foreach (var v in ventas)
        {
            // Amounts use the plain decimal ToString of the current culture, without quoting or
            // grouping, unlike the N0 used in the HTML.
            csv.AppendLine($"{v.Fecha:dd/MM/yyyy},{v.Efectivo},{v.TarjetaDebito},{v.TarjetaCredito},{v.TransferenciaBancaria},{v.Cheque},{v.CuentaCorriente},{v.TotalRecaudado}");
        }

        decimal totalVenta = ventas.Sum(v => v.TotalRecaudado);
        decimal totalNeto = totalVenta - totalRetiros;

        csv.AppendLine($"TOTALES,{ventas.Sum(v => v.Efectivo)},{ventas.Sum(v => v.TarjetaDebito)},{ventas.Sum(v => v.TarjetaCredito)},{ventas.Sum(v => v.TransferenciaBancaria)},{ventas.Sum(v => v.Cheque)},{ventas.Sum(v => v.CuentaCorriente)},{totalVenta}");
        // Seven empty fields put the net total under the Total column of the header row.
        csv.AppendLine($"TOTAL MENSUAL (menos retiros),,,,,,,{totalNeto}");

        string filePath = Path.Combine(Application.persistentDataPath, $"ReporteMensual.csv");
        File.WriteAllText(filePath, csv.ToString());
        Application.OpenURL("file:///" + filePath);
    }


    // ============================================
    // Resumen de ventas por categoría
    // ============================================

    public void GenerarResumenPorCategoriaHTML()
    {
        GenerarHTMLResumenPorCategoriaYAbrir(DataManager.Instance.itemsVendidos);
    }

    public void GenerarResumenPorCategoriaExcel()
    {
        // Both category exports read DataManager.Instance.itemsVendidos as currently loaded.
        GenerarExcelResumenPorCategoria(DataManager.Instance.itemsVendidos);
    }
    
    // Agrupar productos/servicios por categoría, mostrando cantidad y valor total por categoría
    public void GenerarHTMLResumenPorCategoriaYAbrir(List<ItemVendidoViewModel> ventasActuales)
    {
        // Groups sold items by the category or service-type name from ObtenerNombreCategoria and
        // lists quantity and value per group, followed by totals per item kind and the overall
        // total.
        string sucursal = DataManager.Instance.sucursalActual.Nombre;
        string usuario = DataManager.Instance.Credenciales.nombre;
        string fecha = DateTime.Now.ToString("dd/MM/yyyy HH:mm");

        // Agrupar por categoría
        var gruposPorCategoria = ventasActuales
    .GroupBy(item => ObtenerNombreCategoria(item)); // Aquí obtenemos el nombre de la categoría


        // Calcular totales por tipo (Producto, Servicio, Otros)
        decimal totalProducto = ventasActuales.Where(i => i.TipoItem == 1).Sum(i => i.ValorTotal);
        // Items whose TipoItem is neither 1 nor 2 are reported as extra charges in totalOtro.
        decimal totalServicio = ventasActuales.Where(i => i.TipoItem == 2).Sum(i => i.ValorTotal);
        decimal totalOtro = ventasActuales.Where(i => i.TipoItem != 1 && i.TipoItem != 2).Sum(i => i.ValorTotal);

        // Calcular el valor total general
        decimal totalGeneral = ventasActuales.Sum(i => i.ValorTotal);

        StringBuilder html = new StringBuilder();
        html.AppendLine("<html><head><meta charset='UTF-8'><style>");
        html.AppendLine("body { font-family: 'Courier New'; font-size: 10pt; margin: 20px; }");
        html.AppendLine("table { border-collapse: collapse; width: 100%; }");
        html.AppendLine("th, td { border: 1px solid black; padding: 4px; text-align: right; }");
        html.AppendLine("th { background-color: #ddd; }</style></head><body onload='window.print()'>");

        html.AppendLine($"<h2>Resumen de Ventas por Categoría</h2><p><strong>Sucursal:</strong> {CodificarHtml(sucursal)}<br/><strong>Solicita reporte:</strong> {CodificarHtml(usuario)}<br/><strong>Fecha de generación:</strong> {fecha}</p>");
        html.AppendLine("<table><thead><tr><th style='text-align:left;'>#</th><th style='text-align:left;'>Categoría</th><th>Cantidad</th><th>Total</th></tr></thead><tbody>");

        int index = 1;
        // Groups appear in the order their first item appears in ventasActuales, because GroupBy
        // keeps first-occurrence order; index numbers them from 1.
        foreach (var grupo in gruposPorCategoria)
        {
            string nombreCategoria = grupo.Key;
            // Quantities are summed as int per group and values as decimal.
            int cantidadTotal = grupo.Sum(i => i.Cantidad);
            decimal valorTotal = grupo.Sum(i => i.ValorTotal);

            html.AppendLine($"<tr><td>{index}</td><td style='text-align:left;'>{CodificarHtml(nombreCategoria)}</td><td>{cantidadTotal}</td><td>{valorTotal:N0}</td></tr>");
            index++;
        }

        // Fila de subtotales
        html.AppendLine($"<tr><th colspan='3' style='text-align:left;'>Total Productos</th><td>{totalProducto:N0}</td></tr>");
        html.AppendLine($"<tr><th colspan='3' style='text-align:left;'>Total Servicios</th><td>{totalServicio:N0}</td></tr>");
        html.AppendLine($"<tr><th colspan='3' style='text-align:left;'>Total Cargos Extra</th><td>{totalOtro:N0}</td></tr>");
        html.AppendLine($"<tr><th colspan='3' style='text-align:left;'>Total General</th><td>{totalGeneral:N0}</td></tr>");

        html.AppendLine("</tbody></table></body></html>");

        // The file name carries a timestamp down to the minute, so exports in different minutes do
        // not overwrite each other.
        string filePath = Path.Combine(Application.persistentDataPath, $"Resumen_Ventas_Categorias_{DateTime.Now:yyyyMMdd_HHmm}.html");
        File.WriteAllText(filePath, html.ToString());
        Application.OpenURL("file:///" + filePath);
    }

    
    /// <summary>
    /// CSV counterpart of the category summary with the same grouping and totals, written without
    /// HTML encoding.
    /// </summary>
    public void GenerarExcelResumenPorCategoria(List<ItemVendidoViewModel> ventasActuales)
    {
        // Agrupar por categoría con cantidad y total
        var gruposPorCategoria = ventasActuales
            .GroupBy(item => ObtenerNombreCategoria(item));

        // Calcular valores por tipo
        decimal totalProducto = ventasActuales.Where(i => i.TipoItem == 1).Sum(i => i.ValorTotal);
        decimal totalServicio = ventasActuales.Where(i => i.TipoItem == 2).Sum(i => i.ValorTotal);
        decimal totalOtro = ventasActuales.Where(i => i.TipoItem != 1 && i.TipoItem != 2).Sum(i => i.ValorTotal);
        decimal totalGeneral = ventasActuales.Sum(i => i.ValorTotal);

        StringBuilder csv = new StringBuilder();
        // Header columns: row number, category, total quantity and total value.
        csv.AppendLine("N°,Categoría,Cantidad Total,Valor Total");

        int index = 1;
        foreach (var grupo in gruposPorCategoria)
        {
            string nombreCategoria = grupo.Key;
            int cantidadTotal = grupo.Sum(i => i.Cantidad);
            decimal valorTotal = grupo.Sum(i => i.ValorTotal);

            csv.AppendLine($"{index},{nombreCategoria},{cantidadTotal},{valorTotal}");
            index++;
        }

        // ',,,' writes a row of four empty columns between the groups and the totals.
        csv.AppendLine($",,,"); // Línea en blanco
        csv.AppendLine($",Total Productos,,{totalProducto}");
        csv.AppendLine($",Total Servicios,,{totalServicio}");
        csv.AppendLine($",Total Cargos Extra,,{totalOtro}");
        csv.AppendLine($",TOTAL GENERAL,,{totalGeneral}");

        // Same timestamped naming as the HTML export, with a .csv extension.
        string filePath = Path.Combine(Application.persistentDataPath, $"Resumen_Ventas_Categorias_{DateTime.Now:yyyyMMdd_HHmm}.csv");
        File.WriteAllText(filePath, csv.ToString());
        Application.OpenURL("file:///" + filePath);
    }

    /// <summary>
    /// Products (1) use category names and services (2) service-type names, both upper-cased, so a
    /// product category and a service type with the same name merge into one group; items with no
    /// category or of another kind all fall into 'Sin categoría'.
    /// </summary>
    private string ObtenerNombreCategoria(ItemVendidoViewModel item)
{
    // Si es un producto, obtener el nombre de la categoría desde DataManager
    if (item.TipoItem == 1 && item.Categoria != null)
    {
        return DataManager.Instance.ObtenerNombreCategoriaPorId(item.Categoria.Value).ToUpper();
    }

    // Si es un servicio, obtener el nombre del tipo de servicio
    if (item.TipoItem == 2 && item.Categoria != null)
    {
        return DataManager.Instance.ObtenerNombreTipoServicioPorId(item.Categoria.Value).ToUpper();
    }

    // Si es otro tipo de item o no tiene categoría, devolver un valor genérico
    return "Sin categoría";
}

    // Función para dibujar una fila en la página con múltiples columnas
    private void DrawRow(PrintPageEventArgs e, string[] values, Font font, Brush brush, float x, float y, float[] columnWidths)
    {
        // Draws values side by side from x, moving right by each column width; columnWidths needs
        // at least as many entries as values, and text is not clipped to its column.
        float currentX = x;
        for (int i = 0; i < values.Length; i++)
        {
            e.Graphics.DrawString(values[i], font, brush, currentX, y);
            currentX += columnWidths[i];
        }
    }

    // Función para truncar texto dinámicamente si no cabe en la columna
    private string TruncateText(string text, PrintPageEventArgs e, float maxWidth, Font font)
    {
        // Keeps text that fits; otherwise removes characters from the end until the text plus
        // '...' fits. A description measuring 500 in a 400-unit column loses one character per
        // pass until the string with '...' measures 400 or less; if even '...' alone is too wide,
        // the loop stops on an empty string and '...' is returned.
        if (e.Graphics.MeasureString(text, font).Width <= maxWidth)
        {
            return text;
        }
        while (e.Graphics.MeasureString(text + "...", font).Width > maxWidth && text.Length > 0)
        {
            text = text.Substring(0, text.Length - 1); // Reducir texto carácter por carácter
        }
        return text + "..."; // Indicar texto truncado con "..."
    }

    // Función para imprimir líneas de texto automáticamente con salto de línea
    private float PrintWrappedTextWithMaxWidth(
        PrintPageEventArgs e,
        string text,
        Font font,
        Brush brush,
        float x,
        float y,
        float maxWidth,
        float lineHeight)
    {
        // Separar por espacios para envolver palabras
        var words = text.Split(' ');
        // Word wrap by measured width that draws as it goes and returns the Y below the last line;
        // each kept word carries a trailing space, which is included in the measurement.
        string lineText = "";

        foreach (var word in words)
        {
            // Probar agregar la palabra al texto actual
            string testLine = lineText + word + " ";
            SizeF stringSize = e.Graphics.MeasureString(testLine, font);

            // A word whose addition overflows flushes the current line and starts the next; when
            // the first word alone is too wide, an empty line is drawn and y advances before it.
            if (stringSize.Width > maxWidth)
            {
                // Dibujar la línea parcial y salto de línea
                e.Graphics.DrawString(lineText, font, brush, x, y);
                y += lineHeight;
                lineText = word + " "; // Empieza una nueva línea con la última palabra
            }
            else
            {
                lineText = testLine;
            }
        }

        // Dibujar el último tramo de texto que haya quedado
        if (!string.IsNullOrEmpty(lineText))
        {
            // The last partial line is always drawn, because even empty text leaves a single space
            // in lineText, so the result is at least one lineHeight below the starting y.
            e.Graphics.DrawString(lineText, font, brush, x, y);
            y += lineHeight;
        }

        return y;
    }

    /// <summary>
    /// Maps work-order state ids 1 to 4 to labels; any other id prints as 'Desconocido'.
    /// </summary>
    private string ConvertirEstadoOT(int idEstado)
    {
        switch (idEstado)
        {
            case 1:
                return "Sin Iniciar";
            case 2:
                return "Iniciado";
            case 3:
                return "Cerrado";
            case 4:
                return "Cancelado";
            default:
                return "Desconocido";
        }
    }
    

    // --------------------- Helpers ---------------------

    /// <summary>
    /// Imprime texto que excede maxCharsPerLine, 
    /// haciendo salto de línea y devolviendo la nueva 'y'.
    /// </summary>
    private float PrintWrappedText(PrintPageEventArgs e, 
                                   string text, 
                                   Font font, 
                                   Brush brush, 
                                   float x, 
                                   float y, 
                                   int maxCharsPerLine, 
                                   float lineHeight)
    {
        // Draws the WrapText lines one lineHeight apart and returns the next Y; the
        // maxCharsPerLine parameter hides the field of the same name, so the value the caller
        // passes is the one used.
        var lines = WrapText(text, maxCharsPerLine);
        foreach (var line in lines)
        {
            e.Graphics.DrawString(line, font, brush, x, y);
            y += lineHeight;
        }
        return y; // Retorna la posición Y acumulada
    }

    /// <summary>
    /// Formatea un decimal a string sin decimales y con separador de miles.
    /// </summary>
    private string FormatearDecimal(decimal value)
    {
        // Math.Truncate drops the fraction before N0 could round it: 12345.99 prints as 12.345
        // rather than 12.346, and -7.8 as -7.
        return Math.Truncate(value).ToString("N0", CultureInfo.GetCultureInfo("es-ES"));
    }

    /// <summary>
    /// Trabaja un texto y lo corta en pedazos de no más de 'maxCharsPerLine'.
    /// </summary>
    private List<string> WrapText(string text, int maxCharsPerLine)
    {
        // Wraps by character count: with a limit of 10, 'Hola mundo grande' becomes 'Hola mundo'
        // and 'grande'.
        var lines = new List<string>();
        var words = text.Split(' ');
        var currentLine = "";

        foreach (var word in words)
        {
            // The length check leaves out the trailing space, so 'Hola mundo' is exactly 10
            // characters and still fits a 10-character limit.
            if ((currentLine + word).Length > maxCharsPerLine)
            {
                // Long words are never split; a first word longer than the limit adds an empty
                // line before it.
                lines.Add(currentLine.TrimEnd());
                currentLine = word + " ";
            }
            else
            {
                currentLine += word + " ";
            }
        }
        // Trailing spaces are trimmed from each emitted line, so centering or measuring a line
        // sees only its words.
        if (!string.IsNullOrEmpty(currentLine))
            lines.Add(currentLine.TrimEnd());

        return lines;
    }

    
    // --------------------- Parseo de IDs ---------------------
    private string ParsearIdTipoDocumento(int idTipoDocumento)
    {
        // Document type ids to titles; unlisted ids such as 9 to 12 print as 'Documento
        // Desconocido'. These titles also become part of HTML file names.
        switch (idTipoDocumento)
        {
            case 1:  return "Factura";
            case 2:  return "Boleta";
            case 3:  return "Guía de despacho";
            case 4:  return "Cotización";
            case 5:  return "Voucher - Venta de Sala";
            case 6:  return "Comprobante de pago";
            case 7:  return "Factura de Compra";
            case 8:  return "Factura de Compra Ingresada";
            case 13: return "Voucher - Orden de trabajo";
            case 14: return "Nota de Credito";
            case 15: return "Reserva de Stock";
            default: return "Documento Desconocido";
        }
    }

    /// <summary>
    /// Payment type ids 1 to 7 to labels; any other id prints as 'Tipo de Pago Desconocido'.
    /// </summary>
    private string ParsearTipoDePago(int idTipoPago)
    {
        switch (idTipoPago)
        {
            case 1: return "Efectivo";
            case 2: return "Tarjeta de Crédito";
            case 3: return "Tarjeta de Débito";
            case 4: return "Transferencia Bancaria";
            case 5: return "Cheque";
            case 6: return "Cuenta Corriente";
            case 7: return "Exenta";
            default: return "Tipo de Pago Desconocido";
        }
    }

    // -------------------------------
    // IMPRIMIR PAGINA DE PRUEBA
    // -------------------------------
    
   public void PrintTextoPlanoDefensivo()
{
    // Minimal test page for the selected printer: two lines of text at a fixed position, with
    // errors logged at each stage instead of propagated.
    if (string.IsNullOrEmpty(selectedPrinter))
    {
        Debug.LogError("No se ha seleccionado ninguna impresora.");
        return;
    }

    PrintDocument printDocument = new PrintDocument();
    printDocument.PrinterSettings.PrinterName = selectedPrinter;

    if (!printDocument.PrinterSettings.IsValid)
    {
        Debug.LogError($"La impresora seleccionada no es válida: {selectedPrinter}");
        return;
    }

    // Usar tamaño de papel estándar "A4" si está disponible
    PaperSize paper = printDocument.PrinterSettings.PaperSizes
        .Cast<PaperSize>()
        .FirstOrDefault(p => p.Kind == PaperKind.A4);
    // Uses A4 only when the printer reports it among its paper sizes; otherwise the printer's
    // default paper stays in place.
    if (paper != null)
    {
        printDocument.DefaultPageSettings.PaperSize = paper;
    }

    // Márgenes mínimos
    printDocument.DefaultPageSettings.Margins = new Margins(20, 20, 20, 20);

    // Manejar impresión
    printDocument.PrintPage += (sender, e) =>
    {
        // Exceptions inside the handler are logged here instead of propagating out of PrintPage.
        try
        {
            Font fontToUse;
            try
            {
                fontToUse = new Font("Arial", 12f);
            }
            catch
            {
                // Falls back to the generic sans-serif family if creating the Arial font throws.
                fontToUse = new Font(FontFamily.GenericSansSerif, 12f);
            }

            // The '\n' splits the test text into two lines, since DrawString honours newlines
            // within a string.
            var textToPrint = "PRUEBA DE IMPRESIÓN SEGURA\n" +
                              $"Fecha: {DateTime.Now:dd/MM/yyyy HH:mm:ss}";

            // The fixed point (50, 50) does not depend on MarginBounds, so the text position stays
            // the same whatever margins the printer reports.
            try
            {
                // Usar posición fija para garantizar visibilidad
                e.Graphics.DrawString(textToPrint, fontToUse, Brushes.Black, new PointF(50, 50));
            }
            catch (Exception inner)
            {
                Debug.LogError("Error al usar e.Graphics: " + inner.Message);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("Error general en PrintPage: " + ex.Message);
        }
    };

    try
    {
        printDocument.Print();
        Debug.Log($"Impresión de prueba enviada a: {selectedPrinter}");
    }
    catch (Exception ex)
    {
        Debug.LogError("Error al intentar imprimir: " + ex.Message);
    }
}


    /// <summary>
    /// Writes prueba.txt and runs Notepad with /p, which prints the file to the Windows default
    /// printer; selectedPrinter is not used here. With UseShellExecute false, notepad.exe is
    /// started directly, and any failure is logged.
    /// </summary>
    public void PrintPruebaBasicaPorNotepad()
{
    try
    {
        string contenido = "TEST DE IMPRESIÓN BÁSICA\n" +
                           $"Fecha: {DateTime.Now:dd/MM/yyyy HH:mm:ss}";

        string filePath = Path.Combine(Application.persistentDataPath, "prueba.txt");
        File.WriteAllText(filePath, contenido);

        Debug.Log("Archivo de prueba creado en: " + filePath);

        // The file path is quoted in the arguments so paths containing spaces reach Notepad as a
        // single argument.
        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = "notepad.exe",
            Arguments = $"/p \"{filePath}\"",
            CreateNoWindow = true,
            UseShellExecute = false
        });

        Debug.Log("Impresión básica enviada mediante Notepad.");
    }
    catch (Exception ex)
    {
        Debug.LogError("Error en impresión básica: " + ex.Message);
    }
}

/// <summary>
/// Renders a ZXing bit matrix to a System.Drawing bitmap with one pixel per matrix cell, black for
/// set bits and white otherwise; the size comes from the matrix alone and the options are not read.
/// </summary>
public class MyBitmapRenderer : ZXing.Rendering.IBarcodeRenderer<Bitmap>
{
    public Bitmap Render(ZXing.Common.BitMatrix matrix, ZXing.BarcodeFormat format, string content, ZXing.Common.EncodingOptions options)
    {
        int width = matrix.Width;
        int height = matrix.Height;
        Bitmap bmp = new Bitmap(width, height);
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                // SetPixel is called per pixel, so a 500 by 75 matrix takes 37,500 calls; the
                // loops run column by column.
                bmp.SetPixel(x, y, matrix[x, y] ? System.Drawing.Color.Black : System.Drawing.Color.White);
            }
        }
        return bmp;
    }

    /// <summary>
    /// The overload without options delegates to the four-argument version with null, which never
    /// reads its options.
    /// </summary>
    public Bitmap Render(ZXing.Common.BitMatrix matrix, ZXing.BarcodeFormat format, string content)
    {
        // Invocar el método existente pasándole null como opciones
        return Render(matrix, format, content, null);
    }
}

}
