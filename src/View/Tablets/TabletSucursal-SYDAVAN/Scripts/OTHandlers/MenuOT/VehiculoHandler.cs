/*
 * Holds a work order's vehicle form. PopulateVehiculoConOT fills the fields from an order, keeps
 * its vehicle id and reports the task done to OTHandler. GetVehiculo reads the fields back into a
 * Vehiculo. LimpiarVehiculo empties the fields and drops the id, so a later GetVehiculo gives a
 * null Id. Enabling, disabling and clearing all go over the same inputFields array.
 */
using TMPro;
using UnityEngine;

// Datos del vehículo de la OT.
public class VehiculoHandler : MonoBehaviour
{
    [SerializeField] private TMP_InputField Patente;
    [SerializeField] private TMP_InputField Kilometraje;
    [SerializeField] private TMP_InputField KilometrajeSalida;
    [SerializeField] private TMP_InputField Marca;
    [SerializeField] private TMP_InputField Modelo;
    [SerializeField] private TMP_InputField Year;
    [SerializeField] private TMP_InputField Version;
    [SerializeField] private TMP_InputField Motor;
    [SerializeField] private TMP_InputField Chassis;
    [SerializeField] private TMP_InputField Color;
    [SerializeField] private TMP_InputField Faceite;
    [SerializeField] private TMP_InputField Faire;
    [SerializeField] private TMP_InputField Fcomb;
    [SerializeField] private TMP_InputField Trasera;
    [SerializeField] private TMP_InputField Delantera;
    [SerializeField] private TMP_InputField ProximoServicio;
    public OTHandler OTHandler;
    /// <summary>
    /// The form has no field for this id; it only carries over from PopulateVehiculoConOT to
    /// GetVehiculo and stays null for a vehicle not loaded from an order.
    /// </summary>
    private int? IdVehiculo;

    /// <summary>
    /// A new array is built on each read, so a field added here is enabled, disabled and cleared
    /// along with the rest.
    /// </summary>
    public TMP_InputField[] inputFields => new[] { Patente, Kilometraje, KilometrajeSalida, Marca, Modelo, Year, Version, Motor, Chassis, Color, Faceite, Faire, Fcomb, Trasera, Delantera, ProximoServicio };

    public void PopulateVehiculoConOT(OrdenDeTrabajo ot)
    {
        IdVehiculo = ot.IdVehiculo;
        Patente.text = ot.PatenteVehiculo ?? "";
        Kilometraje.text = ot.Kilometraje?.ToString() ?? "";
        KilometrajeSalida.text = ot.KilometrajeSalida?.ToString() ?? "";
        Marca.text = ot.Marca ?? "";
        Modelo.text = ot.Modelo ?? "";
        Year.text = ot.Year?.ToString() ?? "";
        Version.text = ot.Version ?? "";
        Motor.text = ot.Motor ?? "";
        Chassis.text = ot.Chassis ?? "";
        Color.text = ot.Color ?? "";
        Faceite.text = ot.Faceite ?? "";
        Faire.text = ot.Faire ?? "";
        Fcomb.text = ot.Fcomb ?? "";
        Trasera.text = ot.Trasera ?? "";
        Delantera.text = ot.Delantera ?? "";
        ProximoServicio.text = ot.ProximoServicio?.ToString() ?? "";
        OTHandler.CompletarTarea();
    }

    public Vehiculo GetVehiculo()
    {
        // A blank plate, even one of spaces only, means no vehicle: null is returned and the other
        // fields are ignored.
        if (Patente.text.Trim() == "")
        {
            return null;
        }

        // The plate is trimmed and uppercased, while the other text fields are kept exactly as
        // typed.
        return new Vehiculo
        {
            Id = IdVehiculo,
            Patente = Patente.text.Trim().ToUpper(),
            Kilometraje = Entero(Kilometraje),
            KilometrajeSalida = Entero(KilometrajeSalida),
            Marca = Marca.text,
            Modelo = Modelo.text,
            Year = Entero(Year),
            Version = Version.text,
            Motor = Motor.text,
            Chassis = Chassis.text,
            Color = Color.text,
            Faceite = Faceite.text,
            Faire = Faire.text,
            Fcomb = Fcomb.text,
            Trasera = Trasera.text,
            Delantera = Delantera.text,
            ProximoServicio = Entero(ProximoServicio)
        };
    }

    private static int? Entero(TMP_InputField input)
    {
        // Blank or non-numeric text gives null, not 0: "12.500" or "abc" give null, and " 42 "
        // gives 42.
        return int.TryParse(input.text.Trim(), out int valor) ? valor : (int?)null;
    }

    public void HabilitarCampos()
    {
        foreach (var input in inputFields) input.interactable = true;
    }

    public void DesabilitarCampos()
    {
        foreach (var input in inputFields) input.interactable = false;
    }

    public void LimpiarVehiculo()
    {
        IdVehiculo = null;
        foreach (var input in inputFields) input.text = "";
    }
}
