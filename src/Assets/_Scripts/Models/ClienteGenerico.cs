/*
 * Client data with the same field names and types as the client part of
 * AltaOrdenDeTrabajoViewModel.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ClienteGenerico
{
    public int TipoCliente;
    public string RutCliente;
    public string NombreCliente;
    public string TelefonoCliente;
    public string TelefonoSecundarioCliente;
    public string DireccionCliente;
    public string ComunaCliente;
    public string CiudadCliente;
    public string EmailCliente;
}
