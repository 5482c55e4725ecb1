/*
 * One line of an item list: quantity, unit price, optional discounts and total, all stored as
 * given. Id, code and stock location are nullable.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Item
{
    public int? Id;
    public int IdTipoItem;
    public int? Codigo;
    public string CodigoInterno;
    public string Descripcion;
    public int Cantidad;
    public decimal PrecioUnitario;
    public decimal? DescuentoUnitario;
    public decimal? DescuentoTotal;
    public decimal ValorTotal;
    public bool Estado;
    public int? IdUbicacionStock;
}
