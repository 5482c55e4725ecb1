/*
 * Item list with comment, branch and nullable version; Items starts empty.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ListaItem
{
    public int Id;
    public List<Item> Items = new List<Item>();
    public string Comentario;
    public int IdSucursal;
    public int? Version;
}
