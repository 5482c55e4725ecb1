/*
 * A serializable product: id, internal code, description, price and category id.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Producto
{
    public int Id;
    public string CodigoInterno;
    public string DescripcionProducto;
    public decimal Precio;
    public int IdCategoria;
}
