using System;
using System.Collections.Generic;

/// <summary>
/// Branch id, name, plaza and address; DataManager reads its name and plaza.
/// </summary>
[Serializable]
public class Sucursal
{
    public int id;
    public string Nombre;
    public string Plaza;
    public Direccion Direccion = new Direccion();
}
