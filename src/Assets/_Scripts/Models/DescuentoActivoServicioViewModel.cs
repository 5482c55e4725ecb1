/*
 * Active discount of one service; its percentage is in ProcentajeDescuento.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class DescuentoActivoServicioViewModel
{
    public int IdDescuento;
    public int IdServicio;
    public decimal ProcentajeDescuento;
}
