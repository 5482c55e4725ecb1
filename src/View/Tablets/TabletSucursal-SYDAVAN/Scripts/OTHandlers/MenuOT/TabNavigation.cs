/*
 * On each Tab press, moves focus to the next registered input and wraps from the last to the
 * first; when no input has focus, FindIndex gives -1, so the first one is selected.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

// Con Tab el foco pasa al siguiente input del formulario.
public class TabNavigation : MonoBehaviour
{
    private readonly List<TMP_InputField> inputs = new List<TMP_InputField>();

    public void AgregarInputField(TMP_InputField input)
    {
        inputs.Add(input);
    }

    public void AgregarInputFields(IEnumerable<TMP_InputField> nuevos)
    {
        inputs.AddRange(nuevos);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Tab) && inputs.Count > 0)
        {
            int actual = inputs.FindIndex(i => i.isFocused);
            inputs[(actual + 1) % inputs.Count].Select();
        }
    }
}
