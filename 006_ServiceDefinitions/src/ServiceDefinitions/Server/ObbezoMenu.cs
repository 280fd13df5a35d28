/*
 * One menu entry of ObbezoConfigFile. It holds integer permission flags (the audit one is
 * optional), the menu type, key and label, the field names to send back, and lookup tables as
 * string maps.
 */
using System.Collections.Generic;

namespace ServiceDefinitions.Server
{
    public class ObbezoMenu
    {
        public int b_permiso_consulta_codigo { get; set; }
        public int b_permiso_consulta_lecturas { get; set; }
        public int? b_permiso_admin_auditorias { get; set; }

        public string tipo_menu { get; set; }
        public string clave_menu { get; set; }
        public string label { get; set; }
        public string[] campos_a_enviar_de_vuelta { get; set; }
        public Dictionary<string, string> listado_consulta_lecturas { get; set; }
        public Dictionary<string, string>[] listado_consulta_codigos { get; set; }
    }
}
