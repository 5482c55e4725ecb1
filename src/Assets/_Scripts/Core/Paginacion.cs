/*
 * Tracks a 1-based page over a count of elements. TotalPaginas rounds up, so 25 items at 10 per
 * page give 3 pages. The constructor clamps the page into 1..TotalPaginas, or 1 when empty.
 * ObtenerIndiceFinal is exclusive, so page 3 spans 20 to 25.
 */
using System;

public class Paginacion
{
    public int TotalElementos { get; private set; }
    public int ElementosPorPagina { get; private set; }
    public int PaginaActual { get; private set; }
    public int TotalPaginas => (TotalElementos + ElementosPorPagina - 1) / ElementosPorPagina;

    public Paginacion(int totalElementos, int elementosPorPagina, int paginaActual)
    {
        TotalElementos = totalElementos;
        ElementosPorPagina = elementosPorPagina;
        PaginaActual = Math.Max(1, Math.Min(paginaActual, TotalPaginas));
    }

    public bool EsPrimeraPagina() => PaginaActual <= 1;
    public bool EsUltimaPagina() => PaginaActual >= TotalPaginas;
    public int ObtenerIndiceInicio() => (PaginaActual - 1) * ElementosPorPagina;
    public int ObtenerIndiceFinal() => Math.Min(PaginaActual * ElementosPorPagina, TotalElementos);

    public void SiguientePagina()
    {
        if (!EsUltimaPagina()) PaginaActual++;
    }

    public void PaginaAnterior()
    {
        if (!EsPrimeraPagina()) PaginaActual--;
    }
}
