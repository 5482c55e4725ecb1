using System;

// Un producto con su stock en una ubicación.
[Serializable]
public class ProductoResultado : Producto
{
    public int IdUbicacionStock;
    /// <summary>
    /// Stock counts only this IdUbicacionStock, so one product can appear once per location.
    /// </summary>
    public int Stock;
}
