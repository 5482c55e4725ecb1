/*
 * A serializable sold-items line: type, optional category, quantity and total value.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ItemVendidoViewModel
{
    public int TipoItem;
    public int? Categoria;
    public int Cantidad;
    public decimal ValorTotal;
}
