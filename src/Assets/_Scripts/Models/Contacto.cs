/*
 * Main phone and email, nested in Persona and Empresa.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Contacto
{
    public string telefono_principal;
    public string email;
}
