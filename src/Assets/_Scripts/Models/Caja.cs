/*
 * Cash register id and name; DataManager keeps the session's one in CajaActual.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Caja
{
    public int id;
    public string NombreCaja;
}
