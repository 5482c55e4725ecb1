/*
 * A serializable catalog entry: a numeric id and its name.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ElementoCatalogo
{
    public int id;
    public string nombre;
}
