// Stand-in for the company's server: HTTP on 127.0.0.1 with an in-memory store loaded from datos.json.
// Only the calls that ApiController makes, each doing its work on the store. It is not the real server.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ServidorEmpresa
{
    private readonly HttpListener listener = new HttpListener();
    private readonly JObject datos;

    private class Rechazo : Exception
    {
        public readonly int Codigo;
        public Rechazo(int codigo, string mensaje) : base(mensaje) { Codigo = codigo; }
    }

    public ServidorEmpresa(string url, string archivoDatos)
    {
        datos = JObject.Parse(File.ReadAllText(archivoDatos));
        listener.Prefixes.Add(url.TrimEnd('/') + "/");
    }

    public void Iniciar()
    {
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                try { Atender(listener.GetContext()); }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            }
        }) { IsBackground = true }.Start();
    }

    public void Detener() => listener.Close();

    private void Atender(HttpListenerContext contexto)
    {
        int codigo = 200;
        JToken respuesta;
        try
        {
            string cuerpo = new StreamReader(contexto.Request.InputStream, Encoding.UTF8).ReadToEnd();
            lock (datos)
            {
                respuesta = Responder(contexto.Request.HttpMethod, contexto.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray(),
                    contexto.Request.QueryString, cuerpo == "" ? null : JObject.Parse(cuerpo));
            }
        }
        catch (Rechazo r)
        {
            codigo = r.Codigo;
            respuesta = new JObject { ["mensaje"] = r.Message };
        }
        byte[] bytes = Encoding.UTF8.GetBytes(respuesta.ToString(Formatting.None));
        contexto.Response.StatusCode = codigo;
        contexto.Response.ContentType = "application/json";
        contexto.Response.OutputStream.Write(bytes, 0, bytes.Length);
        contexto.Response.Close();
    }

    private JArray Tabla(string nombre) => (JArray)datos[nombre];

    private static JToken Buscar(JArray tabla, string campo, JToken valor, string noEncontrado) =>
        tabla.FirstOrDefault(f => JToken.DeepEquals(f[campo], valor)) ?? throw new Rechazo(404, noEncontrado);

    private static int Siguiente(JArray tabla, string campo) => tabla.Select(f => (int?)f[campo] ?? 0).DefaultIfEmpty(0).Max() + 1;

    private JToken Responder(string metodo, string[] ruta, System.Collections.Specialized.NameValueCollection consulta, JObject cuerpo)
    {
        switch (metodo + " " + ruta[0] + "/" + ruta.Length)
        {
            case "GET sesion/1":
                return Sesion(int.Parse(consulta["usuario"]), int.Parse(consulta["sucursal"]), int.Parse(consulta["caja"]));
            case "GET documentos/1":
                var tipos = consulta["tipos"].Split(',').Select(int.Parse).ToList();
                return new JArray(Tabla("documentos").Where(d => (int)d["IdSucursal"] == int.Parse(consulta["sucursal"]) && tipos.Contains((int)d["IdTipoDocumento"])));
            case "POST documentos/1":
                return GuardarDocumento(cuerpo);
            case "POST documentos/3":
                var pago = Buscar(Tabla("documentos"), "NumeroDocumento", int.Parse(ruta[1]), "Documento no encontrado.");
                if ((bool?)pago["Anulado"] == true) throw new Rechazo(409, "El pago ya fue anulado.");
                pago["Anulado"] = true;
                pago["MotivoAnulacion"] = cuerpo["motivo"];
                return pago;
            case "GET servicios/1":
                return Tabla("servicios");
            case "GET ordenes/2":
                return Buscar(Tabla("ordenes"), "Id", int.Parse(ruta[1]), "Orden de trabajo no encontrada.");
            case "GET ordenes/3":
                return Buscar(Tabla("ordenes"), "Id", int.Parse(ruta[1]), "Orden de trabajo no encontrada.")["Operadores"];
            case "POST ordenes/1":
                return GuardarOrden(cuerpo);
            case "POST ordenes/4":
                var orden = Buscar(Tabla("ordenes"), "Id", int.Parse(ruta[1]), "Orden de trabajo no encontrada.");
                orden["NumeroDocumento"] = (int)Buscar(Tabla("documentos"), "Id", int.Parse(ruta[3]), "Documento no encontrado.")["Id"];
                return orden;
            case "GET listas/2":
                return Tabla("documentos").Select(d => d["ListaItem"]).Concat(Tabla("ordenes").Select(o => o["Carro"]))
                    .FirstOrDefault(l => (int)l["Id"] == int.Parse(ruta[1])) ?? throw new Rechazo(404, "Lista no encontrada.");
            case "GET personas/2":
                return Buscar(Tabla("personas"), "rut", ruta[1], "Persona no encontrada.");
            case "GET empresas/2":
                return Buscar(Tabla("empresas"), "rut_empresa", ruta[1], "Empresa no encontrada.");
        }
        throw new Rechazo(404, "Ruta no encontrada: " + string.Join("/", ruta));
    }

    private JObject Sesion(int usuario, int sucursal, int caja)
    {
        var sesion = new JObject
        {
            ["Credenciales"] = Buscar(Tabla("usuarios"), "id", usuario, "Usuario no encontrado."),
            ["sucursalActual"] = Buscar(Tabla("sucursales"), "id", sucursal, "Sucursal no encontrada."),
            ["CajaActual"] = Buscar(Tabla("cajas"), "id", caja, "Caja no encontrada."),
        };
        foreach (var catalogo in new[] { "CasaMatriz", "productos", "ubicaciones", "servicios", "colaboradores", "categorias", "tiposServicio", "descuentosProductosParticular", "descuentosServiciosParticular" })
            sesion[catalogo] = datos[catalogo];
        return sesion;
    }

    private int SiguienteIdLista() =>
        Tabla("documentos").Select(d => (int)d["ListaItem"]["Id"]).Concat(Tabla("ordenes").Select(o => (int)o["Carro"]["Id"])).Max() + 1;

    // Lista nueva con versión 1, o la misma lista con la versión siguiente si la del cliente está al día.
    private JObject VersionarLista(JObject nueva, JToken actual)
    {
        if (actual != null && (int?)nueva["Version"] != (int?)actual["Version"])
            throw new Rechazo(409, "El carro fue modificado por otro usuario. Vuelva a cargarlo.");
        nueva["Id"] = actual?["Id"] ?? SiguienteIdLista();
        nueva["Version"] = ((int?)actual?["Version"] ?? 0) + 1;
        return nueva;
    }

    private JToken GuardarDocumento(JObject vm)
    {
        var documentos = Tabla("documentos");
        JToken actual = (int?)vm["Id"] is int id && id > 0 ? Buscar(documentos, "Id", id, "Documento no encontrado.") : null;
        vm["ListaItem"] = VersionarLista((JObject)vm["ListaItem"], actual?["ListaItem"]);
        if (actual == null)
        {
            vm["Id"] = Siguiente(documentos, "Id");
            vm["NumeroDocumento"] = Siguiente(new JArray(documentos.Where(d => (int)d["IdTipoDocumento"] == (int)vm["IdTipoDocumento"])), "NumeroDocumento");
            vm["FechaEmision"] = DateTime.Now;
            vm["IdTipoPago"] = 0;
            documentos.Add(vm);
            return vm;
        }
        ((JObject)actual).Merge(vm, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
        return actual;
    }

    private JToken GuardarOrden(JObject vm)
    {
        var ordenes = Tabla("ordenes");
        JToken actual = (int)vm["Id"] > 0 ? Buscar(ordenes, "Id", (int)vm["Id"], "Orden de trabajo no encontrada.") : null;
        if (actual != null && (int?)vm["VersionOTOriginal"] != (int?)actual["VersionOrdenTrabajo"])
            throw new Rechazo(409, "La OT fue modificada por otro usuario. Vuelva a cargarla.");
        var lista = (JObject)vm["ListaItem"];
        lista["Version"] = vm["VersionOriginal"];
        var orden = new JObject(vm.Properties().Where(p => !new[] { "ListaItem", "OperadoresServicios", "TipoCliente", "VersionOriginal", "VersionOTOriginal" }.Contains(p.Name)))
        {
            ["IdTipoCliente"] = vm["TipoCliente"],
            ["Carro"] = VersionarLista(lista, actual?["Carro"]),
            ["Operadores"] = vm["OperadoresServicios"],
            ["VersionOrdenTrabajo"] = ((int?)actual?["VersionOrdenTrabajo"] ?? 0) + 1,
        };
        orden["IdListaItem"] = orden["Carro"]["Id"];
        RegistrarCliente(vm);
        if (actual == null)
        {
            orden["Id"] = Siguiente(ordenes, "Id");
            orden["NumeroOrden"] = Siguiente(ordenes, "NumeroOrden");
            orden["FechaEntrada"] = vm["FechaEntrada"].Type == JTokenType.Null ? DateTime.Now : vm["FechaEntrada"];
            ordenes.Add(orden);
            return orden;
        }
        orden["NumeroOrden"] = actual["NumeroOrden"];
        orden["NumeroDocumento"] = actual["NumeroDocumento"];
        actual.Replace(orden);
        return orden;
    }

    // El cliente de la OT queda registrado para las consultas por RUT.
    private void RegistrarCliente(JObject vm)
    {
        bool empresa = (int)vm["TipoCliente"] == 1004;
        var tabla = Tabla(empresa ? "empresas" : "personas");
        string campoRut = empresa ? "rut_empresa" : "rut";
        if (tabla.Any(f => (string)f[campoRut] == (string)vm["RutCliente"])) return;
        var direccion = new JObject { ["direccion"] = vm["DireccionCliente"], ["comuna"] = vm["ComunaCliente"], ["ciudad"] = vm["CiudadCliente"] };
        var contacto = new JObject { ["telefono_principal"] = vm["TelefonoCliente"], ["email"] = vm["EmailCliente"] };
        tabla.Add(new JObject { [campoRut] = vm["RutCliente"], [empresa ? "razon_social" : "nombre_completo"] = vm["NombreCliente"], ["direccion"] = direccion, ["contacto"] = contacto });
    }
}
