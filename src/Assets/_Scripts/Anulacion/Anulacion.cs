/*
 * Collects a reason for cancelling the document in DataManager.documentoConsultado and shows that
 * document's cashier, client and number. SolicitarAnulacion validates the reason and appends it to
 * the document's comments, then invokes ModalAdmin; on failure it raises Modal with a warning
 * instead. AnularPago sends the stored reason to ApiController, so validation has to have run
 * first.
 */
using TMPro;
using UnityEngine;

using UnityEngine.UI;

public class Anulacion : MonoBehaviour
{
    
    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;


    private string motivo = "";
    private string comentariosPrevios;
    private string warning="";

    public UnityEngine.Events.UnityEvent ModalAdmin;
    [SerializeField]
    private TMP_Text NDocumento;
    [SerializeField]
    private TMP_Text Cliente;
    
    [SerializeField]
    private TMP_Text NombreCajero;

    [SerializeField]
    private Campo MotivoAnulacion_field;

    /// <summary>
    /// Clearing comentariosPrevios lets the next validation capture the document's comments afresh.
    /// </summary>
    private void OnEnable() {
        motivo="";
        comentariosPrevios = null;
        MotivoAnulacion_field.LimpiarInput();
        
    }

    public void PopularAnulacion()
    {  
        if (DataManager.Instance.CajaActual!=null && DataManager.Instance.Credenciales!=null && DataManager.Instance.documentoConsultado!=null)
        {
            NombreCajero.text = DataManager.Instance.Credenciales.nombre;
            Cliente.text = DataManager.Instance.documentoConsultado.NombreReceptor;
            NDocumento.text = DataManager.Instance.documentoConsultado.NumeroDocumento.ToString();

        }else{
            Modal.Raise("Debe contar con credenciales para solicitar anulacion.");
        }
        
    }

    public void AnularPago()
    {
        // motivo is still empty here unless ValidarAnulacion has accepted a reason since the last
        // OnEnable.
        ApiController.Instance.AnularPago(DataManager.Instance.documentoConsultado.NumeroDocumento,motivo);
    }

    public void SolicitarAnulacion()
    {
        if (ValidarAnulacion())
        {
                this.ModalAdmin.Invoke();
        }else{
                // ValidarAnulacion rebuilds warning on each call, and any trailing comma is
                // swapped for a closing period.
                warning = warning.TrimEnd(',') + ".";

                Modal.Raise(warning);
        }


    }

    public bool ValidarAnulacion()
    {
        bool Validado = true;
         warning = "Revisar los siguientes valores : ";

            string motivoInput = MotivoAnulacion_field.GetInput();
            if (motivoInput != "")
            {
                motivo = motivoInput;
                // Only the first validation caches the original comments, so revalidating replaces
                // the reason instead of stacking it. With comments "abc", reason "x" gives "abc
                // x"; a later reason "y" gives "abc y".
                comentariosPrevios ??= DataManager.Instance.documentoConsultado.Comentarios;
                DataManager.Instance.documentoConsultado.Comentarios = string.IsNullOrEmpty(comentariosPrevios) ? motivo : comentariosPrevios + " " + motivo;
            }
            else
            {
                Validado = false;
                warning += " Debe ingresar el motivo de la Anulacion";
            }


        return Validado;
    }

}
