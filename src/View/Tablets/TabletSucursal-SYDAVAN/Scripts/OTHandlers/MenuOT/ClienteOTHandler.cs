/*
 * Fills, reads, enables and clears the client inputs of a work-order form. Dropdown index 1 stands
 * for TipoEmpresa and any other index for TipoPersona, and SetCliente and GetCliente convert
 * between that index and the type code. LimpiarCliente and the enable and disable methods act on
 * the dropdown and all eight text inputs together.
 */
using TMPro;
using UnityEngine;

// Datos del cliente de la OT: persona (1003) o empresa (1004).
public class ClienteOTHandler : MonoBehaviour
{
    public const int TipoPersona = 1003;
    public const int TipoEmpresa = 1004;

    [SerializeField] private TMP_Dropdown TipoCliente;
    [SerializeField] private TMP_InputField RutCliente;
    [SerializeField] private TMP_InputField NombreCliente;
    [SerializeField] private TMP_InputField TelefonoCliente;
    [SerializeField] private TMP_InputField TelefonoSecundarioCliente;
    [SerializeField] private TMP_InputField DireccionCliente;
    [SerializeField] private TMP_InputField ComunaCliente;
    [SerializeField] private TMP_InputField CiudadCliente;
    [SerializeField] private TMP_InputField EmailCliente;
    public ConsultarCliente consultarCliente;

    /// <summary>
    /// Builds a new array on each access, listing the eight text inputs for the loops below.
    /// </summary>
    public TMP_InputField[] inputFields => new[] { RutCliente, NombreCliente, TelefonoCliente, TelefonoSecundarioCliente, DireccionCliente, ComunaCliente, CiudadCliente, EmailCliente };

    public void SetCliente(int tipo, string rut, string nombre, Direccion direccion, Contacto contacto)
    {
        // Any code other than 1004, including 1003 or an unknown value, selects index 0.
        TipoCliente.value = tipo == TipoEmpresa ? 1 : 0;
        RutCliente.text = rut ?? "";
        NombreCliente.text = nombre ?? "";
        TelefonoCliente.text = contacto?.telefono_principal ?? "";
        // SetCliente receives no secondary phone, so this input is always emptied.
        TelefonoSecundarioCliente.text = "";
        EmailCliente.text = contacto?.email ?? "";
        DireccionCliente.text = direccion?.direccion ?? "";
        ComunaCliente.text = direccion?.comuna ?? "";
        CiudadCliente.text = direccion?.ciudad ?? "";
    }

    public ClienteGenerico GetCliente()
    {
        // A blank or whitespace-only RUT yields null, so callers must handle having no client. No
        // other field is checked, and only the RUT is trimmed; the rest are returned as typed.
        if (RutCliente.text.Trim() == "")
        {
            return null;
        }

        return new ClienteGenerico
        {
            TipoCliente = TipoCliente.value == 1 ? TipoEmpresa : TipoPersona,
            RutCliente = RutCliente.text.Trim(),
            NombreCliente = NombreCliente.text,
            TelefonoCliente = TelefonoCliente.text,
            TelefonoSecundarioCliente = TelefonoSecundarioCliente.text,
            DireccionCliente = DireccionCliente.text,
            ComunaCliente = ComunaCliente.text,
            CiudadCliente = CiudadCliente.text,
            EmailCliente = EmailCliente.text
        };
    }

    public void HabilitarCampos()
    {
        TipoCliente.interactable = true;
        foreach (var input in inputFields) input.interactable = true;
    }

    public void DesabilitarCampos()
    {
        TipoCliente.interactable = false;
        foreach (var input in inputFields) input.interactable = false;
    }

    public void LimpiarCliente()
    {
        // Index 0 is persona. Setting value through the dropdown can fire onValueChanged when it
        // was 1.
        TipoCliente.value = 0;
        foreach (var input in inputFields) input.text = "";
    }
}
