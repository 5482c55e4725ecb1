/*
 * Payload for saving a document: emitter, receiver and seller data, comments, totals and the item
 * list. Totals are stored as given; nothing here derives Neto, Iva or Total from the items.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AltaOModificacionDocumentoViewModel
{
    /// <summary>
    /// Nullable, so a payload may go without an id.
    /// </summary>
    public int? Id;
    public DateTime? FechaVencimiento;
    public int IdTipoDocumento;
    public int IdSucursal;
    public int IdTipoCliente;
    public string RutEmisor;
    public string NombreEmisor;
    public string GiroEmisor;
    public string ComunaEmisor;
    public string CiudadEmisor;
    public string DireccionEmisor;
    public string EmailEmisor;
    public string TelefonoEmisor;
    public string RutReceptor;
    public string NombreReceptor;
    public string GiroReceptor;
    public string ComunaReceptor;
    public string CiudadReceptor;
    public string DireccionReceptor;
    public string EmailReceptor;
    public string TelefonoReceptor;
    public int IdVendedor;
    public string NombreVendedor;
    public string Comentarios;
    public decimal TotalDescuentos;
    public decimal Neto;
    public decimal Iva;
    public decimal Total;
    /// <summary>
    /// Starts as an empty list on every new instance.
    /// </summary>
    public ListaItem ListaItem = new ListaItem();
}
