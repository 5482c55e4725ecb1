using Xunit;

public class PosTests
{
    [Fact]
    public void CargoExtraMuestraTotalNetoEIvaYSuFila()
    {
        using var h = new Anfitrion();
        string salida = h.Ejecutar("PosHandler.AgregarItemExtraNoRegistrado 11900 Lavado", "PosHandler.TotalText", "PosHandler.NetoText", "PosHandler.IVAText", "PosHandler.ItemsTransform");
        Assert.Equal("11.900\n10.000\n1.900\nE |  | Lavado | 11.900 | 1 | 11.900 | 0 | 0\n", salida);
    }
}
