// Fila de la lista de cotizaciones: una FilaDocumento sin el texto de Tipo.
public class FilaVoucher : FilaDocumento
{
}
