using System;
using System.Collections.Generic;

/// <summary>
/// Catalog service with price, estimated time and a type id that DataManager resolves to a name.
/// </summary>
[Serializable]
public class Servicio
{
    public int Id;
    public string Nombre;
    public string Descripcion;
    public decimal Precio;
    public int TiempoEstimado;
    public int IdTipoServicio;
}
