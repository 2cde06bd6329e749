/// <summary>
/// Result of an insert: Estatus tells whether it succeeded, and Mensaje holds the exception message
/// when it did not.
/// </summary>
public class Retornos
{
    public bool Estatus { get; set; }

    public string Mensaje { get; set; }
}
