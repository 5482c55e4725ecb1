using System;
using UnityEngine;

// Canal del modal de confirmación: quien lo abre fija lo que hacen Aceptar y Cancelar.
public class GameEventConfirmacionSO : ScriptableObject
{
    public Action OnConfirm;
    public Action OnCancel;
}
