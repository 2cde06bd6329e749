/*
 * Contract the controller calls to look up a person by fiscal id and to insert one.
 */
namespace peldeVio.Api.ConsultaIdentidad.Models.Personas
{
    public interface IPersonasRepositorio
    {
        Personas GetPersonaIdFiscal(string IdFiscal);
        Retornos InsertPersonas(Personas item);
    }
}
