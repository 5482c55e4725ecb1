using System;
using System.Collections.Generic;

/// <summary>
/// Person: rut and full name, with address and contact created non-null.
/// </summary>
[Serializable]
public class Persona
{
    public string rut;
    public string nombre_completo;
    public Direccion direccion = new Direccion();
    public Contacto contacto = new Contacto();
}
