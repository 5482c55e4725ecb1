using System.IO;
using UnityEngine;

public class LoggerPersistente : MonoBehaviour
{
    private string rutaArchivo;
    /// <summary>
    /// Static so every instance shares one lock. logMessageReceivedThreaded can fire from worker
    /// threads, and appends to the same file must not interleave.
    /// </summary>
    private static readonly object bloqueo = new object();
    
    private void Awake()
    {
        // Guardar log en el almacenamiento persistente del dispositivo
        rutaArchivo = Path.Combine(Application.persistentDataPath, "crash_log.txt");
        
        // Capturar logs de error y excepciones
        Application.logMessageReceivedThreaded += RegistrarLog; // Incluye logs de un subproceso
        EscribirLog("== INICIO DE SESIÓN - " + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " ==");
    }
    
    private void RegistrarLog(string logString, string stackTrace, LogType tipo)
    {
        // Only errors, exceptions and asserts are persisted; Log and Warning messages are ignored.
        if (tipo == LogType.Exception || tipo == LogType.Error || tipo == LogType.Assert)
        {
            EscribirLog($"{tipo}: {logString}\n{stackTrace}");
        }
    }

    private void EscribirLog(string mensaje)
    {
        try
        {
            lock (bloqueo)
            {
                File.AppendAllText(rutaArchivo, mensaje + "\n\n");
            }
        }
        catch (System.Exception e)
        {
            // A warning does not pass the filter in RegistrarLog, so a failed write cannot trigger
            // another write.
            Debug.LogWarning("Error al escribir log persistente: " + e.Message);
        }
    }

    private void OnDestroy()
    {
        // Desvincula los eventos para mantener la limpieza del código
        Application.logMessageReceivedThreaded -= RegistrarLog;
    }
}
