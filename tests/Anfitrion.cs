/*
 * Starts a ServidorEmpresa on a free loopback port, points Application.persistentDataPath at a
 * fresh temporary path, and captures both Console output and Unity log messages. It then builds an
 * Escena against that server. Tests drive the scene through Ejecutar and read back the filtered
 * output. Dispose unhooks the log handler, resets the Motor scene and stops the server. The
 * assembly attribute runs tests one at a time because Console, Application and Motor hold shared
 * static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// La escena del programa, como la arma el inicio, sobre un servidor de la empresa propio de cada prueba.
public sealed class Anfitrion : IDisposable
{
    private readonly StringWriter salida = new StringWriter();
    private readonly ServidorEmpresa servidor;
    public readonly string Url;
    public readonly Escena Escena;
    public readonly string Datos;
    public readonly List<string> Registro = new List<string>();

    public Anfitrion(int sucursal = 18, string datos = null)
    {
        // By default each instance gets its own path from a new GUID; the folder is not created
        // here.
        Datos = datos ?? Path.Combine(Path.GetTempPath(), "taltevan-" + Guid.NewGuid().ToString("N"));
        // Binding to port 0 lets the OS choose a free port; its number is read and the socket
        // released so the server can take that port.
        var libre = new TcpListener(IPAddress.Loopback, 0);
        libre.Start();
        Url = $"http://127.0.0.1:{((IPEndPoint)libre.LocalEndpoint).Port}/";
        libre.Stop();
        servidor = new ServidorEmpresa(Url, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "datos.json"));
        servidor.Iniciar();
        Application.persistentDataPath = Datos;
        Application.logMessageReceived += Registrar;
        Console.SetOut(salida);
        Escena = new Escena(new Ajustes { servidor = Url, usuario = 7, sucursal = sucursal, caja = 1 }, salida);
    }

    private void Registrar(string mensaje, string pila, LogType tipo) => Registro.Add(tipo + ": " + mensaje);

    // Lo que imprimen los comandos, sin los avisos de la pantalla de carga.
    public string Ejecutar(params string[] lineas)
    {
        salida.GetStringBuilder().Clear();
        foreach (var linea in lineas) Escena.Ejecutar(linea);
        // Removes carriage returns, drops lines containing "CargaScreen" and trims trailing
        // newlines, so "A\r\nOffCargaScreen\r\nB\r\n" becomes "A\nB".
        return string.Join("\n", salida.ToString().Replace("\r", "").Split('\n').Where(l => !l.Contains("CargaScreen"))).TrimEnd('\n');
    }

    // El PDF que la impresora de prueba deja en ~/PDF tras el trabajo.
    public static string EsperarPdf(Action imprimir)
    {
        string carpeta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
        var antes = Directory.Exists(carpeta) ? Directory.GetFiles(carpeta).ToList() : new List<string>();
        imprimir();
        // Polls up to 200 times at 100 ms intervals, about 20 seconds in all. On finding a new,
        // non-empty PDF it waits 300 ms more, then returns its path.
        for (int i = 0; i < 200; i++, Thread.Sleep(100))
        {
            var nuevo = Directory.Exists(carpeta) ? Directory.GetFiles(carpeta, "*.pdf").Except(antes).FirstOrDefault() : null;
            if (nuevo != null && new FileInfo(nuevo).Length > 0) { Thread.Sleep(300); return nuevo; }
        }
        throw new TimeoutException("La impresora PDF no dejó archivo.");
    }

    public void Dispose()
    {
        Application.logMessageReceived -= Registrar;
        Motor.Reiniciar();
        servidor.Detener();
    }
}
