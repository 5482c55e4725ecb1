using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// La escena del programa, como la arma el inicio, sobre un servidor de la empresa propio de cada prueba.
public sealed class Anfitrion : IDisposable
{
    private readonly StringWriter salida = new StringWriter();
    private readonly ServidorEmpresa servidor;
    public readonly Escena Escena;
    public readonly string Datos = Path.Combine(Path.GetTempPath(), "taltevan-" + Guid.NewGuid().ToString("N"));

    public Anfitrion(int sucursal = 18)
    {
        var libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        string url = $"http://127.0.0.1:{((IPEndPoint)libre.LocalEndpoint).Port}/";
        libre.Stop();
        servidor = new ServidorEmpresa(url, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.json"));
        servidor.Iniciar();
        UnityEngine.Application.persistentDataPath = Datos;
        Escena = new Escena(new Ajustes { servidor = url, usuario = 7, sucursal = sucursal, caja = 1 }, salida);
    }

    // Lo que imprimen los comandos.
    public string Ejecutar(params string[] lineas)
    {
        salida.GetStringBuilder().Clear();
        foreach (var linea in lineas) Escena.Ejecutar(linea);
        return salida.ToString().Replace("\r", "");
    }

    public void Dispose()
    {
        UnityEngine.Motor.Reiniciar();
        servidor.Detener();
    }
}
