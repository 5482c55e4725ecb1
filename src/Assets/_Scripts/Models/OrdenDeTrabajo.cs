/*
 * A stored work order as listed and consulted. It holds number, state, client rut, vehicle data,
 * and its item list both by id and as Carro.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class OrdenDeTrabajo
{
    public int Id;
    public int NumeroOrden;
    public int? NumeroDocumento;
    public int IdSucursal;
    public int IdEstadoOT;
    public int? IdEstadoNotificacionOT;
    public int IdSupervisor;
    public string Solicitante;
    public string Comentario;
    public string ComentarioSalida;
    /// <summary>
    /// Not nullable, so a new instance holds default(DateTime) until set.
    /// </summary>
    public DateTime FechaEntrada;
    public DateTime? FechaSalida;
    public int IdTipoCliente;
    public string RutCliente;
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
    public int IdListaItem;
    /// <summary>
    /// No initializer, so it stays null unless filled, unlike the ListaItem fields of the other
    /// models.
    /// </summary>
    public ListaItem Carro;
    public int? VersionOrdenTrabajo;
}
