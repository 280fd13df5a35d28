/*
 * Server reply to an access-log or recognition call.
 */
namespace ServiceDefinitions.Server
{
    public class LogUserAccessResponse
    {
        public uint direccion_lectura { get; set; }
        public string cod { get; set; }
        public int? pedir_confirmacion { get; set; }

        /// <summary>
        /// True only when pedir_confirmacion is set and positive; null, 0 or negative all give
        /// false.
        /// </summary>
        public bool ConfirmationRequested => pedir_confirmacion.HasValue && pedir_confirmacion.Value > 0;
    }
}
