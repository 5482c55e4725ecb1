using System;
using System.Collections.Generic;

/// <summary>
/// Vehicle data with the same fields as the vehicle part of the work order models, where Patente
/// takes the place of PatenteVehiculo. Id is nullable.
/// </summary>
[Serializable]
public class Vehiculo
{
    public int? Id;
    public string Patente;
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
}
