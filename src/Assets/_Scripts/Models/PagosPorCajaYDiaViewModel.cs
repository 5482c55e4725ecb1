using System;
using System.Collections.Generic;

/// <summary>
/// One payment of a register, split by payment method; TotalPagado is stored as given, not summed
/// here.
/// </summary>
[Serializable]
public class PagosPorCajaYDiaViewModel
{
    public DateTime FechaHoraPago;
    public string NumerosComprobante;
    public decimal Efectivo;
    public decimal TarjetaCredito;
    public decimal TarjetaDebito;
    public decimal TransferenciaBancaria;
    public decimal Cheque;
    public decimal CuentaCorriente;
    public decimal TotalPagado;
}
