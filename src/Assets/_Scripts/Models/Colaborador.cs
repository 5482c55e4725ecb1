/*
 * Staff member whose id DataManager looks up; Persona starts non-null.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Colaborador
{
    public int id;
    public Persona Persona = new Persona();
}
