using TMPro;
using UnityEngine;

// Un campo del formulario: su etiqueta y el input donde se escribe.
public class Campo : MonoBehaviour
{
    public TMP_Text Etiqueta;
    public TMP_InputField Contenido;

    public void SetInput(string valor)
    {
        Contenido.text = valor ?? "";
    }

    public string GetInput()
    {
        return Contenido.text.Trim();
    }

    public void LimpiarInput()
    {
        Contenido.text = "";
    }

    public void SetInteractable(bool estado)
    {
        Contenido.interactable = estado;
    }
}
