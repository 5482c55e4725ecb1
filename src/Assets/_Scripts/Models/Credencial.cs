/*
 * A serializable pair: a numeric id and a display name.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Credencial
{
    public int id;
    public string nombre;
}
