/*
 * Street, commune and city, nested in Persona, Empresa and Sucursal.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Direccion
{
    public string direccion;
    public string comuna;
    public string ciudad;
}
