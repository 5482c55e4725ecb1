/*
 * Serializable amounts collected on one date, split by payment method, with the day's total kept
 * as its own field rather than computed.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class TotalesRecaudadosPorDiaViewModel
{
    public DateTime Fecha;
    public decimal Efectivo;
    public decimal TarjetaCredito;
    public decimal TarjetaDebito;
    public decimal TransferenciaBancaria;
    public decimal Cheque;
    public decimal CuentaCorriente;
    public decimal TotalRecaudado;
}
