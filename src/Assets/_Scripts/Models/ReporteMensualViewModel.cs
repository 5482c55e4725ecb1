using System;
using System.Collections.Generic;

/// <summary>
/// Monthly report: per-day totals, starting as an empty list, and total withdrawals.
/// </summary>
[Serializable]
public class ReporteMensualViewModel
{
    public List<TotalesRecaudadosPorDiaViewModel> ventas = new List<TotalesRecaudadosPorDiaViewModel>();
    public decimal totalRetiros;
}
