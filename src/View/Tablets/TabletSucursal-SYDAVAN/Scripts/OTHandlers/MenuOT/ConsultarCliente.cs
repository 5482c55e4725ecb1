/*
 * Looks up the order's customer by RUT in two steps. ConsultarPersona or ConsultarEmpresa only
 * asks ApiController for the record. The matching Populate method must run once the reply is in
 * DataManager: it passes the record to ClienteOTH as a person or a company and reports the task
 * done to OTHandler.
 */
using UnityEngine;

// Busca en el servidor al cliente de la OT por su RUT y llena sus datos.
public class ConsultarCliente : MonoBehaviour
{
    public ClienteOTHandler ClienteOTH;
    public OTHandler OTHandler;

    public void ConsultarPersona(string rut)
    {
        ApiController.Instance.ObtenerPersonaPorRut(rut);
    }

    public void ConsultarEmpresa(string rut)
    {
        ApiController.Instance.ObtenerEmpresaPorRut(rut);
    }

    public void PopulatePersona()
    {
        Persona persona = DataManager.Instance.personaConsultada;
        ClienteOTH.SetCliente(ClienteOTHandler.TipoPersona, persona.rut, persona.nombre_completo, persona.direccion, persona.contacto);
        OTHandler.CompletarTarea();
    }

    public void PopulateEmpresa()
    {
        Empresa empresa = DataManager.Instance.empresaConsultada;
        ClienteOTH.SetCliente(ClienteOTHandler.TipoEmpresa, empresa.rut_empresa, empresa.razon_social, empresa.direccion, empresa.contacto);
        OTHandler.CompletarTarea();
    }
}
