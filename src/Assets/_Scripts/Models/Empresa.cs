/*
 * Company: rut, business name and line of business, with address and contact created non-null.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Empresa
{
    public string rut_empresa;
    public string razon_social;
    public string giro;
    public Direccion direccion = new Direccion();
    public Contacto contacto = new Contacto();
}
