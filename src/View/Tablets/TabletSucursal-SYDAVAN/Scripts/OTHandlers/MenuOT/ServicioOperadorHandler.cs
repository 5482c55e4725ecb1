/*
 * Keeps the operator assignments for the order's services, one entry per unit of a service in the
 * cart, and shows them as text. PopulateOperadores loads the list that SolicitarListaDeOperadores
 * asked the API for. AsignarOperador rebuilds a service's entries from the cart quantity. While
 * the component is enabled, three int events add one entry, drop one entry or drop all entries of
 * a service.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

// Operadores (colaboradores) asignados a los servicios de la OT: uno por cada unidad de servicio.
public class ServicioOperadorHandler : MonoBehaviour
{
    [SerializeField] private TMP_Text OperadoresText;
    public OTHandler OTHandler;
    public GameEventStringSO Modal;
    public GameEventIntSO AgregarServicioOperario;
    public GameEventIntSO RemoverServicioOperario;
    public GameEventIntSO QuitarTodosOperarioServicio;

    /// <summary>
    /// A service with quantity 3 has three entries, and AsignarOperador gives all three the same
    /// operator.
    /// </summary>
    private List<OperadorServicio> operarios = new List<OperadorServicio>();
    /// <summary>
    /// Only AsignarOperador checks this flag; the event handlers still change the list after
    /// FinalizarServicios.
    /// </summary>
    private bool finalizado;

    private void OnEnable()
    {
        AgregarServicioOperario.RegistrarListener(AgregarOperarioServicio);
        RemoverServicioOperario.RegistrarListener(RemoverOperarioServicio);
        QuitarTodosOperarioServicio.RegistrarListener(QuitarOperariosServicio);
    }

    private void OnDisable()
    {
        AgregarServicioOperario.DesregistrarListener(AgregarOperarioServicio);
        RemoverServicioOperario.DesregistrarListener(RemoverOperarioServicio);
        QuitarTodosOperarioServicio.DesregistrarListener(QuitarOperariosServicio);
    }

    public void SolicitarListaDeOperadores(int idOT)
    {
        ApiController.Instance.ObtenerOperadoresPorOT(idOT);
    }

    public void PopulateOperadores()
    {
        operarios = new List<OperadorServicio>(DataManager.Instance.operadoresConsultados);
        ActualizarTexto();
        OTHandler.CompletarTarea();
    }

    // Asigna el operador a cada unidad del servicio que está en el carro.
    public void AsignarOperador(int idServicio, int idOperador)
    {
        if (finalizado)
        {
            Modal.Raise("Los servicios de la OT ya fueron finalizados.");
            return;
        }

        // Only cart rows of item type 2 with this code count, and rows of the same service add up:
        // rows of 2 and 1 give 3 units.
        int unidades = OTHandler.POS.ListaActual.Where(i => i.IdTipoItem == 2 && i.Codigo == idServicio).Sum(i => i.Cantidad);
        if (unidades == 0)
        {
            Modal.Raise("El servicio no está en el carro.");
            return;
        }

        // Old entries are replaced rather than added to, so reassigning a service never doubles
        // its entries.
        operarios.RemoveAll(o => o.IdServicio == idServicio);
        for (int i = 0; i < unidades; i++)
        {
            operarios.Add(new OperadorServicio { IdServicio = idServicio, IdOperador = idOperador });
        }
        OTHandler.CambiosSinGuardar();
        ActualizarTexto();
    }

    private void AgregarOperarioServicio(int idServicio)
    {
        // The new unit copies the operator of the service's first entry. A service with no entries
        // gets nothing, so a unit added before any assignment stays unassigned.
        var asignado = operarios.FirstOrDefault(o => o.IdServicio == idServicio);
        if (asignado != null)
        {
            operarios.Add(new OperadorServicio { IdServicio = idServicio, IdOperador = asignado.IdOperador });
        }
        ActualizarTexto();
    }

    private void RemoverOperarioServicio(int idServicio)
    {
        int indice = operarios.FindLastIndex(o => o.IdServicio == idServicio);
        if (indice >= 0)
        {
            operarios.RemoveAt(indice);
        }
        ActualizarTexto();
    }

    private void QuitarOperariosServicio(int idServicio)
    {
        operarios.RemoveAll(o => o.IdServicio == idServicio);
        ActualizarTexto();
    }

    public List<OperadorServicio> GetOperarios()
    {
        // An empty list is returned as null, so callers must check for null.
        return operarios.Count > 0 ? operarios : null;
    }

    public int GetTotalEstimado()
    {
        // Counts the estimate once per entry: a service estimated at 30 with two entries adds 60,
        // and an unknown service adds 0.
        return operarios.Sum(o => DataManager.Instance.ObtenerServicioPorId(o.IdServicio)?.TiempoEstimado ?? 0);
    }

    public void FinalizarServicios()
    {
        finalizado = true;
    }

    public void HabilitarEdicion()
    {
        finalizado = false;
    }

    public void LimpiarOperarios()
    {
        operarios = new List<OperadorServicio>();
        ActualizarTexto();
    }

    private void ActualizarTexto()
    {
        // Falls back to the service id and "Sin operador"; a null operator id is looked up as 0.
        OperadoresText.text = string.Join("\n", operarios.Select(o =>
            (DataManager.Instance.ObtenerServicioPorId(o.IdServicio)?.Nombre ?? o.IdServicio.ToString()) + " : " +
            (DataManager.Instance.ObtenerNombreColaboradorPorId(o.IdOperador ?? 0) ?? "Sin operador")));
    }
}
