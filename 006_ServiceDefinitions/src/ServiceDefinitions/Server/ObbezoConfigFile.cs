/*
 * Per-user server configuration: menus, plus photo, facial-recognition and optional audit-admin
 * flags.
 */
namespace ServiceDefinitions.Server
{
    public class ObbezoConfigFile
	{
        public ObbezoMenu[] menus { get; set; }

        public bool PhotoRequired { get; set; }
        public bool FacialRecognition { get; set; }
        public bool? AuditAdmin { get; set; }
	}
}
