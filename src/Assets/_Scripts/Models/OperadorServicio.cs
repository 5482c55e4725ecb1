/*
 * Links a service to an operator, who may be unset.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class OperadorServicio
{
    public int? IdOperador;
    public int IdServicio;
}
