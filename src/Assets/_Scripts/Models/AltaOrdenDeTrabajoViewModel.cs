/*
 * Payload for a work order. It holds state, supervisor, client fields matching ClienteGenerico,
 * vehicle fields matching Vehiculo, estimated time, service value, items and the operator for each
 * service.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AltaOrdenDeTrabajoViewModel
{
    public int Id;
    public int? NumeroDocumento;
    public int IdSucursal;
    /// <summary>
    /// A plain int here, but nullable in OrdenDeTrabajo.
    /// </summary>
    public int IdEstadoOT;
    public int IdEstadoNotificacionOT;
    public int IdSupervisor;
    public string Solicitante;
    public string Comentario;
    public string ComentarioSalida;
    /// <summary>
    /// Entry and exit dates are nullable here, while OrdenDeTrabajo requires FechaEntrada.
    /// </summary>
    public DateTime? FechaEntrada;
    public DateTime? FechaSalida;
    public int TipoCliente;
    public string RutCliente;
    public string NombreCliente;
    public string TelefonoCliente;
    public string TelefonoSecundarioCliente;
    public string DireccionCliente;
    public string ComunaCliente;
    public string CiudadCliente;
    public string EmailCliente;
    public int? IdVehiculo;
    public string PatenteVehiculo;
    public int? Kilometraje;
    public int? KilometrajeSalida;
    public string Marca;
    public string Modelo;
    public int? Year;
    public string Version;
    public string Motor;
    public string Chassis;
    public string Color;
    public string Faceite;
    public string Faire;
    public string Fcomb;
    public string Trasera;
    public string Delantera;
    public int? ProximoServicio;
    public int TiempoEstimado;
    public decimal ValorServicios;
    /// <summary>
    /// The items and the operator list both start empty, not null.
    /// </summary>
    public ListaItem ListaItem = new ListaItem();
    public List<OperadorServicio> OperadoresServicios = new List<OperadorServicio>();
    public int? VersionOriginal;
    public int? VersionOTOriginal;
}
