/*
 * One cart row: it shows an item's texts and turns its +, - and remove buttons, wired in Awake,
 * into callbacks that the owner sets. + and - fire only while the quantity would stay within 1 to
 * stockDisponible. They send the item's type, code and stock location without changing
 * cantidadItem, so the owner must refresh that count. BloquearEdicion disables all three buttons.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Fila de un item del carro, con sus botones +, - y quitar.
public class FilaItem : MonoBehaviour
{
    public TMP_Text Tipo;
    public TMP_Text CodInterno;
    public TMP_Text Descripcion;
    public TMP_Text PrecioUnitario;
    public TMP_Text cantidad;
    public TMP_Text Valor;
    public TMP_Text Descuento;
    public TMP_Text DescuentoTotal;

    [SerializeField]
    public Image Background;

    [SerializeField] private Button botonIncrementar;
    [SerializeField] private Button botonDecrementar;
    [SerializeField] private Button botonRemover;

    public int cantidadItem;
    public int stockDisponible;
    public Item thisItem;

    public Action<int, int, int?> OnIncrement;
    public Action<int, int, int?> OnDecrement;
    public Action<Item> OnRemoverItem;

    private void Awake()
    {
        botonIncrementar.onClick.AddListener(Incrementar);
        botonDecrementar.onClick.AddListener(Decrementar);
        botonRemover.onClick.AddListener(Remover);
    }

    private void Incrementar()
    {
        // With 3 of 3 in stock, + does nothing.
        if (cantidadItem < stockDisponible)
        {
            OnIncrement?.Invoke(thisItem.IdTipoItem, thisItem.Codigo.Value, thisItem.IdUbicacionStock);
        }
    }

    private void Decrementar()
    {
        // A row never reaches 0 through -; taking it out goes through the remove button.
        if (cantidadItem > 1)
        {
            OnDecrement?.Invoke(thisItem.IdTipoItem, thisItem.Codigo.Value, thisItem.IdUbicacionStock);
        }
    }

    private void Remover()
    {
        OnRemoverItem?.Invoke(thisItem);
    }

    public void BloquearEdicion()
    {
        botonIncrementar.interactable = false;
        botonDecrementar.interactable = false;
        botonRemover.interactable = false;
    }
}
