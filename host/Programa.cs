// The start: the server stand-in (unless one already answers on the configured port, as when a
// second host runs), the scene, and the commands read from a file or standard input.
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json;

public static class Programa
{
    public static int Main(string[] args)
    {
        string carpeta = AppDomain.CurrentDomain.BaseDirectory;
        var ajustes = JsonConvert.DeserializeObject<Ajustes>(File.ReadAllText(Path.Combine(carpeta, "ajustes.json")));
        try
        {
            new ServidorEmpresa(ajustes.servidor, Path.Combine(carpeta, "datos.json")).Iniciar();
        }
        catch (Exception ex) when (ex is HttpListenerException || ex is System.Net.Sockets.SocketException)
        {
            Console.Error.WriteLine("Usando el servidor que ya responde en " + ajustes.servidor);
        }
        var escena = new Escena(ajustes, Console.Out);
        TextReader entrada = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
        string linea;
        while ((linea = entrada.ReadLine()) != null)
        {
            escena.Ejecutar(linea);
        }
        return 0;
    }
}
