namespace Entidades
{
    /// <summary>
    /// Pairs an integer task code with its description text, listed per user.
    /// </summary>
    public class clsRolesTareas
    {
        public int cod_tarea { get; set; }
        public string descripcion { get; set; }
    }
}
