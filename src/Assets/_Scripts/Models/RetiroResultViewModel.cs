/*
 * A serializable withdrawal record: date, amount, cashier name, branch name, recipient and
 * comment.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class RetiroResultViewModel
{
    public DateTime Fecha;
    public decimal Monto;
    public string NombreCajero;
    public string NombreSucursal;
    public string Receptor;
    public string Comentario;
}
