/*
 * Drives a work-order screen: it starts blank orders, loads queried ones from DataManager, checks
 * the form, saves it through ApiController and builds a quote document from it. OTActual is the
 * view model being assembled, ordenConsultada is the loaded order, and documento is the document.
 * The warning string is shared: each validator refills it and its callers show it through Modal.
 * ValidarFormularioOT fills OTActual and VehiculoActual from the client, vehicle, cart and
 * operator handlers, so the voucher and close validators must run after it. When an order loads,
 * PopulateOTData counts four outstanding requests. The EsperarTareas coroutine waits until
 * CompletarTarea has brought that count back to zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Globalization;
using System.Threading;
using System;
using System.Linq;

// Esta clase se encarga de gestionar el estado de una orden de trabajo
public class OTHandler : MonoBehaviour
{
    // UI Elements
    [SerializeField] private TMP_Text SucursalActual;
    [SerializeField] private TMP_Text PlazaActual;
    [SerializeField] private Campo Comentario_field;
    [SerializeField] private Campo Comentario_Salida_field;
    [SerializeField] private Campo Solicitante_field;
    [SerializeField] private Campo[] Campos;
    [SerializeField] private TMP_Text TituloText;
    [SerializeField] private TMP_Text NumeroText;
    [SerializeField] private TMP_Text FechaText;
    [SerializeField] private TMP_Text Supervisor_Text;
    [Header("Configuración")]
    [SerializeField] private Image imagen;

    /// <summary>
    /// Background colours chosen by ActualizarColor from the current branch id.
    /// </summary>
    [SerializeField] private UnityEngine.Color colorSucursalA = Color.white;
    [SerializeField] private UnityEngine.Color colorSucursalB = Color.white;
    [SerializeField] private UnityEngine.Color colorSucursalC = Color.white;
    [SerializeField] private UnityEngine.Color colorDefault = Color.white;

    public UnityEngine.Color NormalColor;
    public UnityEngine.Color AtentionColor;

    public ServicioOperadorHandler ServicioOperador;
    public VehiculoHandler Vehiculo;
    public CarroOTHandler POS;
    public ClienteOTHandler ClienteOTH;

    // Orden de Trabajo
    private AltaOrdenDeTrabajoViewModel OTActual = new AltaOrdenDeTrabajoViewModel();
    /// <summary>
    /// Loaded order. Its IdEstadoOT is one-based, while the EstadoOT dropdown index is zero-based
    /// (index = IdEstadoOT - 1).
    /// </summary>
    public OrdenDeTrabajo ordenConsultada = new OrdenDeTrabajo();
    private ClienteGenerico ClienteActual = new ClienteGenerico();
    private Vehiculo VehiculoActual = new Vehiculo();
    private AltaOModificacionDocumentoViewModel documento = new AltaOModificacionDocumentoViewModel();

    [Header("Botones")]
    [Space]
    [SerializeField] private GameObject[] Botones;
    [SerializeField] private GameObject BotonGuardarOT;
    [SerializeField] private GameObject BotonEditarOT;
    [SerializeField] private GameObject BotonCrearVoucher;
    [SerializeField] private GameObject BotonImprimirOT;
    [SerializeField] private GameObject BotonNuevaOT;
    [SerializeField] private GameObject ActualizarOT;
    [SerializeField] private GameObject verDocumento;
    [SerializeField] private GameObject BotonAgregarCargoExtraOT;

    [Header("Eventos")]
    [Space]
    public GameEventStringSO Modal;
    /// <summary>
    /// Each validator resets this to a header and appends pieces that end in commas. Callers swap
    /// the last comma for a period before Modal.Raise.
    /// </summary>
    private string warning;
    public TMP_Dropdown EstadoOT;
    public TMP_Dropdown AvisoOT;
    public GameEventSO OffCargaScreen;
    /// <summary>
    /// Totals written by CalcularTotalesCarro and copied into documento.
    /// </summary>
    private decimal IVA;
    private decimal TOTAL;
    private decimal TOTAL_DESCUENTOS;
    private decimal NETO;
    public TabNavigation NavigationTabs;
    public UnityEngine.Events.UnityEvent ModalAdmin;

    [SerializeField] private GameObject BotonSiguienteOT;
    [SerializeField] private GameObject BotonAnteriorOT;
    /// <summary>
    /// Count of outstanding load requests. AgregarTarea raises it, CompletarTarea lowers it, and
    /// NuevaOTE sets it back to zero.
    /// </summary>
    private int tareasPendientes;

    /// <summary>
    /// Branch id 18 gets colorSucursalA, 20 gets colorSucursalB, and every other id gets
    /// colorDefault.
    /// </summary>
    public void ActualizarColor()
    {
        int idSucursalActual = 0;

        idSucursalActual = DataManager.Instance.sucursalActual.id;

        switch (idSucursalActual)
        {
            case 18:
                imagen.color = colorSucursalA; // Sucursal A
                break;
            case 20:
                imagen.color = colorSucursalB; // Sucursal B
                break;
            default:
                imagen.color = colorDefault; // Cualquier otro ID
                break;
        }
    }

    /// <summary>
    /// Runs on every enable, so the branch labels and colour follow any branch change made while
    /// the screen was hidden.
    /// </summary>
    void OnEnable()
    {
        UpdateSucursalText();
        ActualizarColor();
    }

    /// <summary>
    /// Does nothing unless the loaded order has a document number. Otherwise it raises VerDocumento
    /// with that number.
    /// </summary>
    public void VerDocumentoButton()
    {
        if (ordenConsultada.NumeroDocumento != null)
        {
            VerDocumento.Raise(ordenConsultada.NumeroDocumento.Value);
        }
    }

    public void SolicitarAdminParaEditarOTBloqueda()
    {
        ModalAdmin.Invoke();
    }

    public GameEventIntSO VerDocumento;

    public void UpdateSucursalText()
    {
        SucursalActual.text = "SUCURSAL : " + DataManager.Instance.NombreSucursalActual();
        PlazaActual.text = "PLAZA : " + DataManager.Instance.NombrePlazaActual();
    }

    /// <summary>
    /// GetComponent requires TabNavigation on the same GameObject. The listener added here also
    /// fires when code sets EstadoOT.value, such as in NuevaOTE. PopulateOTData avoids that with
    /// SetValueWithoutNotify.
    /// </summary>
    void Awake()
    {
        ApiController.Instance.ObtenerServicios(DataManager.Instance.sucursalActual.id);
        EstadoOT.onValueChanged.AddListener(OnEstadoOTChanged);
        NavigationTabs = GetComponent<TabNavigation>();
        NavigationTabs.AgregarInputField(Solicitante_field.Contenido);
        NavigationTabs.AgregarInputField(Comentario_field.Contenido);
        NavigationTabs.AgregarInputField(Comentario_Salida_field.Contenido);
        NavigationTabs.AgregarInputFields(ClienteOTH.inputFields);
        NavigationTabs.AgregarInputFields(Vehiculo.inputFields);
    }

    private void DeshabilitarBotonesNavegacion(bool state)
    {
        BotonAnteriorOT.SetActive(state);
        BotonSiguienteOT.SetActive(state);
    }

    /// <summary>
    /// Every dropdown change marks the form unsaved. Index 2 maps to state 3 in ConsultarEstadoOT,
    /// and the close flow runs only when the stored order is not already at that index.
    /// </summary>
    public void OnEstadoOTChanged(int value)
    {
        CambiosSinGuardar();
        // Check if the event is triggered because the Dropdown value has been changed
        if (value == 2 && (ordenConsultada.IdEstadoOT - 1 != 2))
        {
            if (!ValidarCambioACerrada())
            {
                // If validation fails, the dropdown goes back to index 1. Assigning .value fires
                // this listener again with 1, which only marks the form unsaved.
                warning = warning.TrimEnd(',') + ".";


                Modal.Raise(warning);
                EstadoOT.value = 1;
                EstadoOT.RefreshShownValue();
                return;
            }
            // On a valid close, the exit date is stamped and services are finalized before the
            // full save.
            OTActual.FechaSalida = DateTime.Now;
            ServicioOperador.FinalizarServicios();
            GuardarOT();
        }
    }
    /// <summary>
    /// The screen always opens on a blank order.
    /// </summary>
    void Start()
    {
        NuevaOTE();
    }

    /// <summary>
    /// PageUp and PageDown move through the order list held in DataManager.
    /// </summary>
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.PageUp))
        {
            CargarOrdenAnterior();
        }

        if (Input.GetKeyDown(KeyCode.PageDown))
        {
            CargarOrdenSiguiente();
        }
    }

    public void SolicitarOTPorIdActual()
    {
        ApiController.Instance.ObtenerOTPorId(ordenConsultada.Id);
    }

    #region CONSUMIR OT
    /// <summary>
    /// A single order requested by id is outside list navigation, so the previous and next buttons
    /// are hidden.
    /// </summary>
    public void SolicitarOTPorId(int id)
    {
        ApiController.Instance.ObtenerOTPorId(id);
        DeshabilitarBotonesNavegacion(false);
    }

    /// <summary>
    /// Clears the form first, so no data from the previous order survives, then fills it from
    /// DataManager's current order.
    /// </summary>
    public void PopulateOT()
    {
        NuevaOTE();

        ordenConsultada = DataManager.Instance.ordenConsultada;

        PopulateOTData();
    }

    /// <summary>
    /// FindIndex returns -1 when the current order is not in the list. The &gt; 0 test then loads
    /// nothing.
    /// </summary>
    public void CargarOrdenAnterior()
    {
        // Obtener la lista de órdenes consultadas del DataManager
        List<OrdenDeTrabajo> ordenesConsultadas = DataManager.Instance.ordenesConsultadas;

        // Encontrar el índice de la orden actual en la lista
        int indiceActual = ordenesConsultadas.FindIndex(o => o.Id == ordenConsultada.Id);

        // Verificar si hay una orden anterior
        if (indiceActual > 0)
        {
            // Obtener el ID de la orden anterior
            int idOrdenAnterior = ordenesConsultadas[indiceActual - 1].Id;

            // Cargar la orden anterior utilizando su ID
            PopulateOTbyId(idOrdenAnterior);
        }
    }

    /// <summary>
    /// With -1 from FindIndex and a list of 3, -1 &lt; 2 holds, so the order at index 0 is loaded.
    /// An empty list gives -1 &lt; -1, which loads nothing.
    /// </summary>
    public void CargarOrdenSiguiente()
    {
        // Obtener la lista de órdenes consultadas del DataManager
        List<OrdenDeTrabajo> ordenesConsultadas = DataManager.Instance.ordenesConsultadas;

        // Encontrar el índice de la orden actual en la lista
        int indiceActual = ordenesConsultadas.FindIndex(o => o.Id == ordenConsultada.Id);

        // Verificar si hay una orden siguiente
        if (indiceActual < ordenesConsultadas.Count - 1)
        {
            // Obtener el ID de la orden siguiente
            int idOrdenSiguiente = ordenesConsultadas[indiceActual + 1].Id;

            // Cargar la orden siguiente utilizando su ID
            PopulateOTbyId(idOrdenSiguiente);
        }
    }

    /// <summary>
    /// Also stores the order as DataManager's current order. The buttons are switched on first, and
    /// ActualizarBotonesNavegacion then hides whichever one has no neighbour.
    /// </summary>
    public void PopulateOTbyId(int id)
    {
        NuevaOTE();
        ordenConsultada = DataManager.Instance.ObtenerOrdenPorId(id);
        DataManager.Instance.ordenConsultada = ordenConsultada;
        PopulateOTData();
        DeshabilitarBotonesNavegacion(true);
        ActualizarBotonesNavegacion();
    }

    /// <summary>
    /// Example: 3 orders with the current order at index 0 hides Anterior and shows Siguiente. At
    /// index 2, Siguiente is hidden.
    /// </summary>
    private void ActualizarBotonesNavegacion()
    {
        List<OrdenDeTrabajo> ordenesConsultadas = DataManager.Instance.ordenesConsultadas;
        int indiceActual = ordenesConsultadas.FindIndex(o => o.Id == ordenConsultada.Id);

        BotonAnteriorOT.SetActive(indiceActual > 0);
        BotonSiguienteOT.SetActive(indiceActual < ordenesConsultadas.Count - 1);
    }

    /// <summary>
    /// Copies the loaded order into the fields and OTActual. It then fires the vehicle, client,
    /// operator and cart requests, counting each one, and sets the dropdowns and edit lock.
    /// </summary>
    private void PopulateOTData()
    {
        BotonImprimirOT.SetActive(false);
        ActualizarOT.SetActive(true);
        // A document number of null or 0 leaves the view-document button as it was. NuevaOTE has
        // already hidden it.
        if (ordenConsultada.NumeroDocumento != null && ordenConsultada.NumeroDocumento != 0)
        {
            verDocumento.SetActive(true);
        }
        OTActual.Id = ordenConsultada.Id;
        OTActual.FechaSalida = ordenConsultada.FechaSalida;
        Comentario_field.SetInput(ordenConsultada.Comentario);
        Comentario_Salida_field.SetInput(ordenConsultada.ComentarioSalida);
        Solicitante_field.SetInput(ordenConsultada.Solicitante);

        NumeroText.text = ordenConsultada.NumeroOrden.ToString();
        TituloText.text = "";

        // Sets the culture for the whole main thread, not just this label, so later
        // culture-dependent formatting is affected too.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
        FechaText.text = ordenConsultada.FechaEntrada.ToString("dd-MM-yyyy");
        OTActual.FechaEntrada = ordenConsultada.FechaEntrada;

        //inicializar Colaborador
        AsignarSupervisor(ordenConsultada.IdSupervisor);

        //inicializar Vehiculo
        Vehiculo.PopulateVehiculoConOT(ordenConsultada);

        // One pending task per asynchronous request, four in all. The waiting coroutine continues
        // only after CompletarTarea has been called four times.
        AgregarTarea();        

        //inicializar cliente
        PopulateCliente(ordenConsultada.IdTipoCliente, ordenConsultada.RutCliente);

        AgregarTarea();        

        ServicioOperador.SolicitarListaDeOperadores(ordenConsultada.Id);

        AgregarTarea();

        POS.SolicitarLista(ordenConsultada.IdListaItem);

        
        AgregarTarea();        

        StartCoroutine(EsperarTareas());
        // The notification state is one-based and mapped to a dropdown index. A null value falls
        // back to index 1.
        if (ordenConsultada.IdEstadoNotificacionOT != null)
        {
            AvisoOT.value = ordenConsultada.IdEstadoNotificacionOT.Value - 1;
            AvisoOT.RefreshShownValue();
        }
        else
        {
            AvisoOT.value = 1;
            AvisoOT.RefreshShownValue();
        }
        // SetValueWithoutNotify keeps OnEstadoOTChanged, and so the close-and-save flow, from
        // running while an order is being shown.
        EstadoOT.SetValueWithoutNotify(ordenConsultada.IdEstadoOT - 1);
        EstadoOT.RefreshShownValue();

        // States 3 and 4 open the order read-only. Every other state is editable.
        if (ordenConsultada.IdEstadoOT == 3 || ordenConsultada.IdEstadoOT == 4)
        {
            DeshabilitarOT();
        }
        else
        {
            HabilitarOT();
        }
    }

    /// <summary>
    /// Shows Guardar and the extra-charge button, hides Editar and the voucher button, and unlocks
    /// the fields on this screen and on the vehicle, client and cart handlers.
    /// </summary>
    public void HabilitarOT()
    {
        EstadoOT.interactable = true;
        AvisoOT.interactable = true;

        BotonEditarOT.SetActive(false);
        BotonCrearVoucher.SetActive(false);
        BotonGuardarOT.SetActive(true);
        HabilitarCampos();
        Vehiculo.HabilitarCampos();
        ClienteOTH.HabilitarCampos();
        POS.HabilitarEdicion();
        BotonAgregarCargoExtraOT.SetActive(true);
    }

    /// <summary>
    /// The mirror of HabilitarOT: it locks the dropdowns and all handler fields and shows Editar
    /// and voucher creation instead of Guardar.
    /// </summary>
    public void DeshabilitarOT()
    {
        EstadoOT.interactable = false;
        AvisoOT.interactable = false;
        BotonAgregarCargoExtraOT.SetActive(false);
        BotonEditarOT.SetActive(true);
        BotonCrearVoucher.SetActive(true);
        BotonGuardarOT.SetActive(false);
        Vehiculo.DesabilitarCampos();
        ClienteOTH.DesabilitarCampos();
        DesabilitarCampos();
        POS.BloquearEdicion();
    }

    private void AgregarTarea()
    {
        tareasPendientes++;
    }

    /// <summary>
    /// Public so that the handlers answering the load requests can release the wait. Each request
    /// must be completed exactly once, or EsperarTareas never continues or continues too early.
    /// </summary>
    public void CompletarTarea()
    {
        tareasPendientes--;
    }

    /// <summary>
    /// Once all loads have finished, it runs a silent validation. On success it stores a print copy
    /// and shows the print button. On failure nothing is shown, and the warning is simply
    /// overwritten by the next validator.
    /// </summary>
    private IEnumerator EsperarTareas()
    {
        yield return new WaitUntil(() => tareasPendientes == 0);

        // Aquí todas las tareas han sido completadas
        if (ValidarFormularioOT())
        {
            GuardarOTParaImpresion();
        }
    }

    /// <summary>
    /// Returns the one-based state of the loaded order, or -1 when there is none.
    /// </summary>
    public int IdEstadoOT()
    {
        if (ordenConsultada != null)
        {
            return ordenConsultada.IdEstadoOT;
        }
        return -1;
    }

    /// <summary>
    /// Shows the collaborator's full name in uppercase and records them as the order's supervisor.
    /// </summary>
    public void AsignarSupervisor(int idColaborador)
    {
        Supervisor_Text.text = DataManager.Instance.ObtenerColaboradorPorId(idColaborador).Persona.nombre_completo.ToUpper();
        OTActual.IdSupervisor = idColaborador;
    }

    /// <summary>
    /// A client type matching neither TipoPersona nor TipoEmpresa triggers no lookup.
    /// </summary>
    public void PopulateCliente(int tipoCliente, string rutCliente)
    {
        if (tipoCliente == ClienteOTHandler.TipoPersona)
        {
            ClienteOTH.consultarCliente.ConsultarPersona(rutCliente);
        }
        else if (tipoCliente == ClienteOTHandler.TipoEmpresa)
        {
            ClienteOTH.consultarCliente.ConsultarEmpresa(rutCliente);
        }
    }
    #endregion

    #region CREAR OT

    /// <summary>
    /// Hides the print button because the stored print copy may no longer match the edited form.
    /// </summary>
    public void CambiosSinGuardar()
    {
        TituloText.text = "CAMBIOS SIN GUARDAR";
        BotonImprimirOT.SetActive(false);
    }

    /// <summary>
    /// Resets the whole screen: buttons, view models, dropdowns, every handler's data and the
    /// pending-task count. The logged-in user becomes the supervisor.
    /// </summary>
    public void NuevaOTE()
    {
        DeshabilitarBotonesNavegacion(false);
        DataManager.Instance.LimpiarItems();
        tareasPendientes = 0;
        DesactivarBotones();
        BotonGuardarOT.SetActive(true);
        BotonNuevaOT.SetActive(true);
        BotonAgregarCargoExtraOT.SetActive(true);
        OTActual = new AltaOrdenDeTrabajoViewModel();
        ordenConsultada = new OrdenDeTrabajo();
        ordenConsultada.IdEstadoOT = 0;
        // Assigning .value fires OnEstadoOTChanged when the index changes. For index 0, that only
        // marks the form unsaved.
        EstadoOT.value = ordenConsultada.IdEstadoOT;
        AvisoOT.value = 0;
        HabilitarCampos();
        Vehiculo.HabilitarCampos();
        ClienteOTH.HabilitarCampos();
        POS.HabilitarEdicion();
        Solicitante_field.LimpiarInput();
        Comentario_field.LimpiarInput();
        Comentario_Salida_field.LimpiarInput();
        ClienteOTH.LimpiarCliente();
        ServicioOperador.LimpiarOperarios();
        ServicioOperador.HabilitarEdicion();
        POS.LimpiarCarro();
        Vehiculo.LimpiarVehiculo();
        AsignarSupervisor(DataManager.Instance.Credenciales.id);
        CambiosSinGuardar();
        NumeroText.text = "";
        FechaText.text = "";
        FechaText.color = AtentionColor;

    }

    /// <summary>
    /// Checks the fields in a fixed order and returns at the first failure, so the warning names
    /// one problem. Each passing step copies its data into OTActual.
    /// </summary>
    public bool ValidarFormularioOT()
    {
        bool ValidacionCorrecta = true;
        warning = "Revisar los siguientes valores : "; // Condenar esta toda la advertencia

        string comentario = Comentario_field.GetInput();
        string comentarioSalida = Comentario_Salida_field.GetInput();
        string solicitante = Solicitante_field.GetInput();

        if (solicitante != "")
        {
            OTActual.Solicitante = solicitante;
        }
        else
        {
            ValidacionCorrecta = false;
            warning += " Debe el ingresar Solicitante y Guardar OT,";
            return ValidacionCorrecta;
        }

        if (comentario != "")
        {
            OTActual.Comentario = comentario; // Guardar este valor
        }
        else
        {
            ValidacionCorrecta = false;
            warning += " Debe el ingresar Comentario o motivo del Ingreso y Guardar OT,";
            return ValidacionCorrecta;
        }

        if (ClienteOTH.GetCliente() != null)
        {
            ClienteActual = ClienteOTH.GetCliente();

            OTActual.RutCliente = ClienteActual.RutCliente;
            OTActual.NombreCliente = ClienteActual.NombreCliente;
            OTActual.TipoCliente = ClienteActual.TipoCliente;
            OTActual.TelefonoCliente = ClienteActual.TelefonoCliente;
            OTActual.DireccionCliente = ClienteActual.DireccionCliente;
            OTActual.ComunaCliente = ClienteActual.ComunaCliente;
            OTActual.CiudadCliente = ClienteActual.CiudadCliente;
            OTActual.EmailCliente = ClienteActual.EmailCliente;
            OTActual.TelefonoSecundarioCliente = ClienteActual.TelefonoSecundarioCliente;
        }
        else
        {
            ValidacionCorrecta = false;
            warning += " Debe ingresar datos del cliente, y Guardar OT,";

            return ValidacionCorrecta;
        }

        if (Vehiculo.GetVehiculo() != null)
        {
            VehiculoActual = Vehiculo.GetVehiculo();
            if (VehiculoActual.Id != null)
            {
                OTActual.IdVehiculo = VehiculoActual.Id;
            }
            else
            {
                OTActual.IdVehiculo = null;
            }

            OTActual.PatenteVehiculo = VehiculoActual.Patente;
            OTActual.Kilometraje = VehiculoActual.Kilometraje;
            OTActual.KilometrajeSalida = VehiculoActual.KilometrajeSalida;
            OTActual.Marca = VehiculoActual.Marca;
            OTActual.Year = VehiculoActual.Year;
            OTActual.Version = VehiculoActual.Version;
            OTActual.Modelo = VehiculoActual.Modelo;
            OTActual.Motor = VehiculoActual.Motor;
            OTActual.Chassis = VehiculoActual.Chassis;
            OTActual.Color = VehiculoActual.Color;
            OTActual.Faceite = VehiculoActual.Faceite;
            OTActual.Faire = VehiculoActual.Faire;
            OTActual.Fcomb = VehiculoActual.Fcomb;
            OTActual.Trasera = VehiculoActual.Trasera;
            OTActual.Delantera = VehiculoActual.Delantera;
            OTActual.ProximoServicio = VehiculoActual.ProximoServicio;
        }
        else
        {
            warning += " Debe ingresar datos del Vehiculo y Guardar OT,";
            ValidacionCorrecta = false;
            return ValidacionCorrecta;
        }

        if (POS.ObtenerListaActual() != null)
        {
            OTActual.ListaItem = POS.ObtenerListaActual();
        }
        else
        {
            warning += " Debe ingresar Productos o Servicios y Guardar OT,";
            ValidacionCorrecta = false;
            return ValidacionCorrecta;
        }

        // A missing operator list is accepted only when the cart holds no services.
        if (ServicioOperador.GetOperarios() != null)
        {
            OTActual.OperadoresServicios = ServicioOperador.GetOperarios();
        }
        else if (POS.ContarServicios() > 0)
        {
            warning += " debe asociar Operadores a servicios y Guardar OT,";
            ValidacionCorrecta = false;
            return ValidacionCorrecta;
        }

        OTActual.TiempoEstimado = ServicioOperador.GetTotalEstimado();
        OTActual.ValorServicios = POS.CalcularTotalServicios();

        // ConsultarEstadoOT also finalizes services when the dropdown is at index 2.
        OTActual.IdEstadoOT = ConsultarEstadoOT();
        // Dropdown index plus one gives the stored notification state, for example index 1 gives
        // 2.
        OTActual.IdEstadoNotificacionOT = AvisoOT.value + 1;
        OTActual.IdSucursal = DataManager.Instance.sucursalActual.id;
        OTActual.ComentarioSalida = comentarioSalida;
        return ValidacionCorrecta;
    }

    /// <summary>
    /// Locks only the Campos array. The dropdowns stay as they are, unlike in HabilitarCampos.
    /// </summary>
    public void DesabilitarCampos()
    {
        foreach (var campo in Campos)
        {
            campo.SetInteractable(false);
        }
    }

    public void HabilitarCampos()
    {
        EstadoOT.interactable = true;
        AvisoOT.interactable = true;

        foreach (var campo in Campos)
        {
            campo.SetInteractable(true);
        }
    }

    /// <summary>
    /// Maps dropdown indexes 0–3 to states 1–4. Any other index returns 1. Index 2 also finalizes
    /// the services as a side effect.
    /// </summary>
    public int ConsultarEstadoOT()
    {
        if (EstadoOT.value == 0)
        {
            return 1;
        }
        else if (EstadoOT.value == 1)
        {
            return 2;
        }
        else if (EstadoOT.value == 2)
        {
            ServicioOperador.FinalizarServicios();
            return 3;
        }
        else if (EstadoOT.value == 3)
        {
            return 4;
        }
        return 1;
    }

    /// <summary>
    /// Reads VehiculoActual as left by the last ValidarFormularioOT. It collects several problems,
    /// except for the operator check, which returns at once.
    /// </summary>
    public bool ValidarOTCerrada()
    {
        bool ValidacionCorrecta = true;
        warning = "Revisar los siguientes valores : ";

        if (VehiculoActual.Kilometraje == 0 || VehiculoActual.Kilometraje == null)
        {
            warning += "Ingrese Kilometraje y luego Guarde OT,";
            ValidacionCorrecta = false;
        }

        if (VehiculoActual.KilometrajeSalida == null)
        {
            warning += " Revise el kilometraje de salida y luego Guarde OT,";
            ValidacionCorrecta = false;
        }
        else if (!(VehiculoActual.KilometrajeSalida >= VehiculoActual.Kilometraje))
        {
            warning += " Revise el kilometraje de salida y luego Guarde OT,";
            ValidacionCorrecta = false;
        }

        if (ServicioOperador.GetOperarios() != null)
        {
            OTActual.OperadoresServicios = ServicioOperador.GetOperarios();
        }
        else if (POS.ContarServicios() > 0)
        {
            warning += " debe ingresar Operadores de servicios, y Guardar OT,";
            ValidacionCorrecta = false;
            return ValidacionCorrecta;
        }

        // Uses = rather than +=, so this message replaces every earlier one whenever the stored
        // order is not in state 3.
        if (ordenConsultada.IdEstadoOT != 3)
        {
            warning = "Debe cambiar el estado de OT a Cerrado y guardar cambios antes generar voucher,";

            ValidacionCorrecta = false;
        }

        return ValidacionCorrecta;
    }

    /// <summary>
    /// Only a stored state of 3 blocks a quote. Every other state passes.
    /// </summary>
    public bool ValidarOTAbierta()
    {
        bool ValidacionCorrecta = true;
        warning = "Revisar los siguientes valores : ";

        if (ordenConsultada.IdEstadoOT == 3)
        {
            warning = "No se puede generar cotizacion sobre OT ya cerrada,";
            ValidacionCorrecta = false;
        }

        return ValidacionCorrecta;

    }

    /// <summary>
    /// Refreshes VehiculoActual from the handler when one is available, and otherwise keeps the
    /// previous one. A missing kilometraje is reported but does not stop the check.
    /// Exit-kilometraje and empty-cart failures return immediately.
    /// </summary>
    public bool ValidarCambioACerrada()
    {
        bool ValidacionCorrecta = true;
        warning = "Revisar los siguientes valores : ";

        if (Vehiculo.GetVehiculo() != null)
        {
            VehiculoActual = Vehiculo.GetVehiculo();
        }

        if (VehiculoActual.Kilometraje == 0 || VehiculoActual.Kilometraje == null)
        {
            warning += " Ingrese Kilometraje y luego Guarde OT,";
            ValidacionCorrecta = false;
        }

        if (VehiculoActual.KilometrajeSalida == null)
        {
            warning += " Revise el kilometraje de salida y luego Guarde OT,";
            ValidacionCorrecta = false;
            return ValidacionCorrecta;
        }
        else if (!(VehiculoActual.KilometrajeSalida >= VehiculoActual.Kilometraje))
        {
            warning += " Revise el kilometraje de salida y luego Guarde OT,";
            ValidacionCorrecta = false;
            return ValidacionCorrecta;
        }
        if (POS.ValidarListaConItems() != null)
        {
            OTActual.ListaItem = POS.ValidarListaConItems();
        }
        else
        {
            warning += " Debe ingresar Productos o Servicios y Guardar OT,";
            ValidacionCorrecta = false;
            return ValidacionCorrecta;
        }

        return ValidacionCorrecta;
    }

    /// <summary>
    /// Builds a new documento on each call. Emitter and seller data are always filled, even when
    /// validation fails. Client, cart, plate and requester problems accumulate in the warning.
    /// </summary>
    public bool ValidarVoucherOT()
    {
        documento = new AltaOModificacionDocumentoViewModel();

        bool ValidacionCorrecta = true;
        warning = "Revisar los siguientes valores : ";

        PopulateEmisorData();
        PopulateVendedor();

        // When the order already has a document number, it becomes the document Id sent to
        // CrearOModificarDocumento.
        if (ordenConsultada.NumeroDocumento != null)
        {
            documento.Id = ordenConsultada.NumeroDocumento.Value;
        }

        if(OTActual.RutCliente != null && OTActual.RutCliente != "") 
        {
            PopulateCliente();
        }
        else
        {
            warning += "Debe ingresar un rut de Cliente y Guardar OT,";
            ValidacionCorrecta = false;
        }

        if(OTActual.ListaItem != null) 
        {
            PopulateCarroData();
        }
        else
        {
            warning += "Debe agregar al menos un item en el carro y Guardar OT,";
            ValidacionCorrecta = false;
        }

        if(VehiculoActual.Patente == "") 
        {
            warning += "Ingrese una Patente y luego Guarde OT,";
            ValidacionCorrecta = false;
        }

        if(OTActual.Solicitante == "") 
        {
            warning += "Ingrese el Solicitante luego Guarde OT,";
            ValidacionCorrecta = false;
        }

        documento.IdTipoDocumento = 13; // Cotizacion
        return ValidacionCorrecta;
    }

    /// <summary>
    /// Recomputes item totals while summing, so documento receives totals that match the current
    /// quantities and discounts.
    /// </summary>
    public void PopulateCarroData()
    {
        documento.ListaItem = OTActual.ListaItem;

        CalcularTotalesCarro(documento.ListaItem.Items);
    }

    public void PopulateCliente()
    {
        documento.IdTipoCliente = OTActual.TipoCliente;
        documento.RutReceptor = OTActual.RutCliente;
        documento.NombreReceptor = OTActual.NombreCliente;
        documento.TelefonoReceptor = OTActual.TelefonoCliente;
        documento.DireccionReceptor = OTActual.DireccionCliente;
        documento.ComunaReceptor = OTActual.ComunaCliente;
        documento.CiudadReceptor = OTActual.CiudadCliente;
        documento.EmailReceptor = OTActual.EmailCliente;
    }

    public void PopulateVendedor()
    {
        documento.IdVendedor = OTActual.IdSupervisor;
        documento.NombreVendedor = DataManager.Instance.ObtenerNombreColaboradorPorId(OTActual.IdSupervisor);
    }

    /// <summary>
    /// Emitter data comes from DataManager.CasaMatriz. GiroEmisor is also filled from razon_social.
    /// </summary>
    public void PopulateEmisorData()
    {
        Empresa emisor = DataManager.Instance.CasaMatriz;

        documento.IdSucursal = DataManager.Instance.sucursalActual.id;
        documento.RutEmisor = emisor.rut_empresa;
        documento.NombreEmisor = emisor.razon_social;
        documento.GiroEmisor = emisor.razon_social;
        documento.DireccionEmisor = emisor.direccion.direccion;
        documento.ComunaEmisor = emisor.direccion.comuna;
        documento.CiudadEmisor = emisor.direccion.ciudad;
        documento.TelefonoEmisor = emisor.contacto.telefono_principal;
        documento.EmailEmisor = emisor.contacto.email;
    }

    /// <summary>
    /// Item values are treated as including 19% tax. Example: a total of 11900 gives NETO 10000.00
    /// and IVA 1900.00. A total of 1000 gives NETO 840.34 and IVA 159.66. Because IVA is the
    /// remainder, NETO + IVA always equals TOTAL, and an empty list leaves everything at zero.
    /// </summary>
    public void CalcularTotalesCarro(List<Item> _listaActual) // CALCULA TOTALES DEL CARRO SEGUN LOS ITEMS QUE LO CONFORMAN 
    {
        decimal _totalDescuentos = 0;
        decimal _total = 0;
        foreach (Item item in _listaActual)
        {
            CalcularValorItem(item);
            _total += item.ValorTotal;
            // .Value is safe here because CalcularValorItem has just set DescuentoTotal.
            _totalDescuentos += item.DescuentoTotal.Value;
        }
        TOTAL_DESCUENTOS = _totalDescuentos;
        TOTAL = _total;


        NETO = Math.Round((_total / 1.19M), 2);

        IVA = TOTAL - NETO;

        documento.Neto = NETO;
        documento.Total = TOTAL;
        documento.Iva = IVA;
        documento.TotalDescuentos = TOTAL_DESCUENTOS;

    }

    /// <summary>
    /// A missing unit discount counts as 0. Example: price 5000, discount 500 and quantity 3 give
    /// DescuentoTotal 1500 and ValorTotal 13500.
    /// </summary>
    public void CalcularValorItem(Item item)
    {
        decimal precioReal = item.PrecioUnitario - item.DescuentoUnitario.GetValueOrDefault();

        item.DescuentoTotal = item.DescuentoUnitario.GetValueOrDefault() * item.Cantidad;

        item.ValorTotal = precioReal * item.Cantidad;
    }

    /// <summary>
    /// After a successful check, the print copy is taken before the version fields are set, so it
    /// carries OTActual's earlier VersionOriginal. Carro?.Version is null when the order has no
    /// cart.
    /// </summary>
    public void GuardarOT()
    {
        if (!ValidarFormularioOT())
        {
            warning = warning.TrimEnd(',') + ".";


            Modal.Raise(warning);
            return;
        }
        GuardarOTParaImpresion();
        OTActual.VersionOriginal = ordenConsultada.Carro?.Version;
        OTActual.VersionOTOriginal = ordenConsultada.VersionOrdenTrabajo;
        ApiController.Instance.CrearOModificarOrdenDeTrabajo(OTActual);
    }

    /// <summary>
    /// Stores a separate copy, so later edits to OTActual do not change what gets printed.
    /// </summary>
    public void GuardarOTParaImpresion()
    {
        DataManager.Instance.OTActual = CopiarOTActual(OTActual);
        BotonImprimirOT.SetActive(true);
    }

    #endregion

    #region CREAR DOCUMENTO

    /// <summary>
    /// Requires DataManager's current document to have an Id. Reading .Value on a null Nullable
    /// throws InvalidOperationException.
    /// </summary>
    public void InscribirDocumentoAOT()
    {
        ApiController.Instance.AsignarDocumentoAOrden(ordenConsultada.Id, DataManager.Instance.documentoConsultado.Id.Value);
    }

    /// <summary>
    /// Runs three validators in order, each of which overwrites the warning. The message shown
    /// comes from the first one that fails. ValidarFormularioOT has to run first because the other
    /// two read the data it fills.
    /// </summary>
    public void GenerarVoucher()
    {
        if (ValidarFormularioOT())
        {
            if (ValidarOTCerrada())
            {
                if (ValidarVoucherOT())
                {
                    Debug.Log("GENERAR DOCUMENTO DE VOUCHER");
                    ApiController.Instance.CrearOModificarDocumento(documento);
                    return;
                }

                warning = warning.TrimEnd(',') + ".";


                Modal.Raise(warning);
                return;
            }
            warning = warning.TrimEnd(',') + ".";


            Modal.Raise(warning);
            return;
        }
        warning = warning.TrimEnd(',') + ".";


        Modal.Raise(warning);
    }

    /// <summary>
    /// Copies fields one by one and rebuilds the item and operator lists with new objects.
    /// IdEstadoNotificacionOT and VersionOTOriginal are not among the copied fields.
    /// </summary>
    public AltaOrdenDeTrabajoViewModel CopiarOTActual(AltaOrdenDeTrabajoViewModel otActual)
    {
        var otActualCopia = new AltaOrdenDeTrabajoViewModel
        {
            Id = otActual.Id,
            NumeroDocumento = otActual.NumeroDocumento,
            RutCliente = otActual.RutCliente,
            NombreCliente = otActual.NombreCliente,
            TipoCliente = otActual.TipoCliente,
            DireccionCliente = otActual.DireccionCliente,
            ComunaCliente = otActual.ComunaCliente,
            CiudadCliente = otActual.CiudadCliente,
            TelefonoCliente = otActual.TelefonoCliente,
            TelefonoSecundarioCliente = otActual.TelefonoSecundarioCliente,
            EmailCliente = otActual.EmailCliente,
            IdVehiculo = otActual.IdVehiculo,
            PatenteVehiculo = otActual.PatenteVehiculo,
            Kilometraje = otActual.Kilometraje,
            Marca = otActual.Marca,
            Modelo = otActual.Modelo,
            Year = otActual.Year,
            Chassis = otActual.Chassis,
            Version = otActual.Version,
            Motor = otActual.Motor,
            Faire = otActual.Faire,
            Faceite = otActual.Faceite,
            Fcomb = otActual.Fcomb,
            Color = otActual.Color,
            Trasera = otActual.Trasera,
            Delantera = otActual.Delantera,
            ProximoServicio = otActual.ProximoServicio,
            KilometrajeSalida = otActual.KilometrajeSalida,
            IdEstadoOT = otActual.IdEstadoOT,
            Comentario = otActual.Comentario,
            ComentarioSalida = otActual.ComentarioSalida,
            FechaEntrada = otActual.FechaEntrada,
            FechaSalida = otActual.FechaSalida,
            IdSupervisor = otActual.IdSupervisor,
            TiempoEstimado = otActual.TiempoEstimado,
            ValorServicios = otActual.ValorServicios,
            IdSucursal = otActual.IdSucursal,
            Solicitante = otActual.Solicitante,
            VersionOriginal = otActual.VersionOriginal
        };

        // If the source has no ListaItem or no Items, the copy still gets a ListaItem, with null
        // Items.
        otActualCopia.ListaItem = new ListaItem
        {
            Items = otActual.ListaItem?.Items?
                .Select(item => new Item
                {
                    Id = item.Id,
                    Codigo = item.Codigo,
                    CodigoInterno = item.CodigoInterno,
                    Descripcion = item.Descripcion,
                    Cantidad = item.Cantidad,
                    PrecioUnitario = item.PrecioUnitario,
                    DescuentoUnitario = item.DescuentoUnitario,
                    DescuentoTotal = item.DescuentoTotal,
                    ValorTotal = item.ValorTotal,
                    Estado = item.Estado,
                    IdTipoItem = item.IdTipoItem,
                    IdUbicacionStock = item.IdUbicacionStock
                })
                .ToList()
        };

        // Has no null guard: Select on a null OperadoresServicios throws ArgumentNullException.
        otActualCopia.OperadoresServicios = otActual.OperadoresServicios
            .Select(op => new OperadorServicio
            {
                IdOperador = op.IdOperador,
                IdServicio = op.IdServicio
            })
            .ToList();

        return otActualCopia;
    }
    #endregion

    /// <summary>
    /// Null entries in Botones are skipped. Every other entry is deactivated.
    /// </summary>
    public void DesactivarBotones()
    {
        foreach (GameObject boton in Botones)
        {
            if (boton != null)
            {
                boton.SetActive(false);
            }
        }
    }
}
