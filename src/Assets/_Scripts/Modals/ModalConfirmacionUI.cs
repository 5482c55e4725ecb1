using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ModalConfirmacionUI : MonoBehaviour
{
    [Header("Referencias UI")]
    public TMP_Text mensajeTexto;
    public Button botonAceptar;
    public Button botonCancelar;
    public Toggle check;

    [Header("Evento Modal Confirmación")]
    public GameEventConfirmacionSO eventoConfirmacion;

    private void OnEnable()
    {
        // The toggle is disabled again every time the modal opens.
        check.enabled = false;
        // Suscribir listeners a los botones
        botonAceptar.onClick.AddListener(Aceptar);
        // Listeners are added on enable and removed on disable, so each button fires its handler
        // once however often the modal is reopened.
        botonCancelar.onClick.AddListener(Cancelar);
        
        // Runs on every activation and overwrites the text. A custom message must be set with
        // MostrarMensaje after the modal is enabled.
        MostrarMensaje("¿Estás seguro que deseas continuar?");
    }

    private void OnDisable()
    {
        // Quitar listener para evitar referencias a un objeto desactivado
        botonAceptar.onClick.RemoveListener(Aceptar);
        botonCancelar.onClick.RemoveListener(Cancelar);
    }

    // Un método para ajustar el texto del modal a gusto
    public void MostrarMensaje(string mensaje)
    {
        mensajeTexto.text = mensaje;
    }

    private void Aceptar()
    {
        // With no subscribers the modal just closes.
        eventoConfirmacion.OnConfirm?.Invoke();
        // Deactivating runs OnDisable, which detaches both button listeners.
        this.gameObject.SetActive(false);
    }

    private void Cancelar()
    {
        eventoConfirmacion.OnCancel?.Invoke();
        this.gameObject.SetActive(false);
    }
}
