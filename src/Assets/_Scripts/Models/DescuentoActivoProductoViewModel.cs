/*
 * Active percentage discount of one product, kept in a DataManager list.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DescuentoActivoProductoViewModel
{
    public int IdDescuento;
    public int IdProducto;
    public decimal PorcentajeDescuento;
}
