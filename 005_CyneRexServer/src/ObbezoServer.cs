/*
 * Wraps one remote service behind the IObbezoServer calls. Each public method checks its inputs
 * and fills a small private request class. It hands that body, a method name such as "logout" or
 * "enviar_datos_time" and, for most calls, the session key to the shared ServerRequestService,
 * then maps the reply onto the app's own types. Login yields the session key that later calls pass
 * along, and most calls also need a menu key, read from the first menu of the config file or from
 * the user's GetMenuKey. Site details can be merged into a cached copy, while punch-style calls
 * send PunchRequest rows filtered of arguments that carry no value.
 */
using SolviTro.Core.Extensions;
using Newtonsoft.Json;
using ServiceDefinitions;
using ServiceDefinitions.Server;
using CyneRex.Security.Identity;
using CyneRex.Server.Infraestructure;
using CyneRex.Server.Transport;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PunchRequestArgument = CyneRex.Server.ServerRequestService.RequestArgument;

namespace CyneRex.Server
{
	/// <summary>
	/// The only field is the request service; the nested private classes give the JSON field names
	/// each remote method reads and returns.
	/// </summary>
	public class ObbezoServer : IObbezoServer
	{
		/// <summary>
		/// Set once in the constructor and never null afterwards, since a missing service is
		/// replaced there.
		/// </summary>
		private readonly ServerRequestService _requestService;

		/// <summary>
		/// Delegates with null, so the other constructor builds a new ServerRequestService with its
		/// defaults.
		/// </summary>
		public ObbezoServer()
			: this(null)
		{
		}

		public ObbezoServer(ServerRequestService requestService)
		{
			_requestService = requestService ?? new ServerRequestService();
		}

		/// <summary>
		/// Throws ArgumentNullException when the user has no AuthMtw, before any URL is built.
		/// </summary>
		public Uri GetAccessListWebPage(IUserIdentity user, string siteId)
		{
			return GetAccessListWebPage(user.AuthMtw ?? throw new ArgumentNullException(nameof(IUserIdentity.AuthMtw)), siteId);
		}

		public Uri GetAccessListWebPage(string authMtw, string siteId)
		{
			// Scheme, host and port come from ServerConfiguration.Current.ServiceUri; the path is
			// "/autologin.zul" followed by authMtw and siteId concatenated as given, e.g. "abc"
			// and "7" give "/autologin.zul" then "abc7".
			var uriBuilder = new UriBuilder(ServerConfiguration.Current.ServiceUri)
			{
				Path = "/autologin.zul" + authMtw + siteId
			};
			return uriBuilder.Uri;
		}

		public Uri GetEmployeeDetailsPage(IUserIdentity user, string workerId)
		{
			return GetEmployeeDetailsPage(user.AuthMtw ?? throw new ArgumentNullException(nameof(IUserIdentity.AuthMtw)), workerId);
		}

		public Uri GetEmployeeDetailsPage(string authMtw, string workerId)
		{
			// Same layout as the access list page, but with the literal "vd" placed between
			// authMtw and workerId, e.g. "abc", "vd", "15".
			var uriBuilder = new UriBuilder(ServerConfiguration.Current.ServiceUri)
			{
				Path = "/autologin.zul" + authMtw + "vd" + workerId
			};
			return uriBuilder.Uri;
		}

		/// <summary>
		/// A blank username or a null password throws before any request, while an empty password
		/// string is still sent; no session key is passed, and the reply is wrapped in
		/// LoginServiceResult.
		/// </summary>
		public async Task<ILoginServiceResult> Login(string username, string password)
		{
			if (username.IsNullOrWhitespace())
				throw new ArgumentNullException(nameof(username));
			if (password is null)
				throw new ArgumentNullException(nameof(password));

			var result = await _requestService.Request<Transport.Login.Response>(
				new Transport.Login.Request(username, password)
			);

			return new LoginServiceResult(result);
		}

		/// <summary>
		/// Its constructor throws ArgumentNullException when the reply has a missing or blank
		/// session key, so Login never returns a result without a SessionID; a blank auth_mtw
		/// becomes null, which the URL-building overloads taking a user then reject.
		/// </summary>
		private class LoginServiceResult : ILoginServiceResult
		{
			internal LoginServiceResult(Transport.Login.Response native)
			{
				SessionID = native.clave_de_sesion.NullIfEmptyOrWhitespace()
					?? throw new ArgumentNullException(nameof(native.clave_de_sesion));
				// Copied from tam unchanged.
				Role = native.tam;
				AuthMtw = native.auth_mtw.NullIfEmptyOrWhitespace();
			}

			public string SessionID { get; set; }
			public int Role { get; set; }
			public string AuthMtw { get; set; }
		}

		/// <summary>
		/// The session is sent twice, inside the body as clave and as the session argument of the
		/// call; the reply is not read.
		/// </summary>
		public async Task Logout(string session)
		{
			if (session.IsNullOrWhitespace())
				throw new ArgumentNullException(nameof(session));

			await _requestService.Request<LogoutServiceRequest>(
				"logout",
				new LogoutServiceRequest { clave = session },
				session
			);
		}

		private class LogoutServiceRequest
		{
			public string clave { get; set; }
		}

		/// <summary>
		/// Sent without a session key, and the reply is not read.
		/// </summary>
		public async Task ForgotPassword(string username)
		{
			if (username.IsNullOrWhitespace())
				throw new ArgumentNullException(nameof(username));

			await _requestService.Request<ForgotPasswordServiceRequest>(
				"recuperar_psw",
				new ForgotPasswordServiceRequest { usu = username }
			);
		}

		private class ForgotPasswordServiceRequest
		{
			public string usu { get; set; }
		}

		/// <summary>
		/// BuildResult turns the transport reply into the config file whose first menu later
		/// supplies the menu key for company lists and punches.
		/// </summary>
		public async Task<ObbezoConfigFile> GetConfigFile(IUserIdentity user)
		{
			if (user is null)
				throw new ArgumentNullException(nameof(user));

			return (
				await _requestService.Request<Transport.GetConfigFile.Response>(
					new Transport.GetConfigFile.Request(user), user.SessionID
				)
			).BuildResult();
		}

		/// <summary>
		/// Reads the session and config file from the user; a null ConfigFile throws
		/// ArgumentNullException.
		/// </summary>
		public Task<KeyValuePair<string, string>[]> GetCompanyList(IUserIdentity user)
			=> GetCompanyList(user.SessionID, user?.ConfigFile ?? throw new ArgumentNullException(nameof(IUserIdentity.ConfigFile)));

		public async Task<KeyValuePair<string, string>[]> GetCompanyList(string session, ObbezoConfigFile configFile)
		{
			if (session.IsNullOrWhitespace())
				throw new ArgumentNullException(nameof(session));
			if (configFile is null)
				throw new ArgumentNullException(nameof(configFile));

			// Only the first menu is used; a null menu list, an empty one or a blank key ends in
			// ServiceException before any request is made.
			var clave_menu = configFile.menus?.FirstOrDefault()?.clave_menu;
			if (clave_menu.IsNullOrWhitespace())
				throw new ServiceException("Invalid 'clave_menu'.");

			var result = await _requestService.Request<GetCompanyListRequest, IEnumerable<CompanyListEntry>>(
				"autocomplete_empresa",
				new GetCompanyListRequest
				{
					clave_de_sesion = session,
					clave_de_menu = clave_menu
				},
				session
			);

			// Entries whose v or desc is blank are skipped; each remaining entry becomes a pair
			// with v as key and desc as value, in the order the server returned them.
			return result
				.Where(e => e.v.IsNotNullOrWhitespace() && e.desc.IsNotNullOrWhitespace())
				.Select(e => KeyValuePair.Create(e.v, e.desc))
				.ToArray();
		}

		private class GetCompanyListRequest
		{
			public string clave_de_sesion { get; set; }
			public string clave_de_menu { get; set; }
			/// <summary>
			/// Defaults to "EmpresasToken" and is serialized with the other fields, so every
			/// company list request carries it.
			/// </summary>
			public string method { get; set; } = "EmpresasToken";
		}

		private class CompanyListEntry
		{
			public string v { get; set; }
			public string desc { get; set; }
		}

		public async Task<CompanyDetails> GetCompanyDetails(IUserIdentity user, string companyId)
		{
			if (user is null)
				throw new ArgumentNullException(nameof(user));
			if (companyId.IsNullOrWhitespace())
				throw new ArgumentException("Invalid companyId.");

			// A reply whose results is null throws InvalidOperationException instead of producing
			// empty details.
			var native = (
				await _requestService.Request<GetCompanyDetailsRequest, GetCompanyDetailsResult>(
					"submit_filters_form_time",
					new GetCompanyDetailsRequest
					{
						clave_de_sesion = user.SessionID,
						clave_de_menu = user.GetMenuKey(),
						empresa_id = companyId
					},
					user.SessionID
				)
			).results ?? throw new System.InvalidOperationException("No result data from service.");

			// Each value is looked up by key in the parsed results: suj feeds UserName,
			// agrupador_id and desc_agrupador form the Agrupador pair, and url is parsed with
			// TryParseUri only when found.
			return new CompanyDetails
			{
				Id = companyId,
				Cod = native.Find<string, string>("cod"),
				Elem = native.Find<string, string>("elem"),
				Ide = native.Find<string, string>("ide"),
				UserName = native.Find<string, string>("suj"),
				Agrupador = KeyValuePair.Create(native.Find<string, string>("agrupador_id"), native.Find<string, string>("desc_agrupador")),
				UserPicture = native.Find<string, string>("url")?.TryParseUri()
			};
		}

		private class GetCompanyDetailsRequest
		{
			public string clave_de_sesion { get; set; }
			public string clave_de_menu { get; set; }
			public string empresa_id { get; set; }
		}

		private class GetCompanyDetailsResult
		{
			public string texto_menu { get; set; }
			public string add_to_lecturas { get; set; }
			/// <summary>
			/// ObbezoKeyValuePairJsonConverter is constructed with "k" and "v" here, unlike the "v"
			/// and "desc" pair used for the site list.
			/// </summary>
			[JsonConverter(typeof(ObbezoKeyValuePairJsonConverter), "k", "v")]
			public object results { get; set; }
		}

		/// <summary>
		/// Fetches the filter metadata for the user's menu; GetSiteList reads the autocomplete
		/// method name from its first field.
		/// </summary>
		internal async Task<Transport.GetFiltersForMenu.Response> GetSiteListServiceMetadata(IUserIdentity user)
		{
			if (user is null)
				throw new ArgumentNullException(nameof(user));

			return await _requestService.Request<Transport.GetFiltersForMenu.Response>(new Transport.GetFiltersForMenu.Request(user), user.SessionID);
		}

		public async Task<KeyValuePair<string, string>[]> GetSiteList(IUserIdentity user, string search = null)
		{
			var response = await GetSiteListServiceMetadata(user);

			// A null response, form or field list, or an empty field list, throws
			// ArgumentNullException with a message, so the internal overload is only reached with
			// a field.
			return await GetSiteList(
				user,
				response?.next_step_form?.Campos?.FirstOrDefault() ?? throw new System.ArgumentNullException("Cannot retrieve Site List - missing details from server."),
				search
			);
		}

		internal async Task<KeyValuePair<string, string>[]> GetSiteList(
			IUserIdentity user,
			Transport.GetFiltersForMenu.Response.Field meta,
			string search = null
		)
		{
			if (user is null)
				throw new ArgumentNullException(nameof(user));
			if (meta is null)
				throw new ArgumentNullException(nameof(meta));
			// The autocomplete method name comes from the server metadata and must be non-blank;
			// search may stay null.
			if (meta.autocomplete_method.IsNullOrWhitespace())
				throw new ArgumentNullException(nameof(meta.autocomplete_method));

			return await _requestService.Request<KeyValuePair<string, string>[]>(
				new CyneRex.Server.Transport.AutoComplete.Request(user, meta.autocomplete_method, search),
				user.SessionID,
				settings =>
				{
					// Added only for this call through the settings callback, so the reply
					// deserializes straight into key and value pairs read from v and desc.
					settings.Converters.Add(new ObbezoKeyValuePairJsonConverter("v", "desc"));
				}
			);
		}

		/// <summary>
		/// The site and a possibly cached copy are passed on; the protected overload decides
		/// whether the copy is reused.
		/// </summary>
		public Task<SiteDetails> GetSiteDetails(IRole0User user, string siteId, SiteDetails currentDetails)
		{
			if (user is null)
				throw new ArgumentNullException(nameof(user));

			return GetSiteDetails(user.SessionID, user.GetMenuKey(), siteId, currentDetails);
		}

		/// <summary>
		/// No site id or cached copy is given here; the public string overload reads the site from
		/// the server's reply.
		/// </summary>
		public Task<SiteDetails> GetSiteDetails(IRole1User user)
		{
			if (user is null)
				throw new ArgumentNullException(nameof(user));

			return GetSiteDetails(user.SessionID, user.GetMenuKey());
		}

		protected async Task<SiteDetails> GetSiteDetails(string session, string menuKey, string siteId, SiteDetails currentDetails)
		{
			if (session.IsNullOrWhitespace())
				throw new ArgumentNullException(nameof(session));
			if (menuKey.IsNullOrWhitespace())
				throw new ServiceException("Invalid 'clave_menu'.");

			// A cached copy is reused only for the same site and while its last full download is
			// at most three hours old; e.g. a copy of site "7" fully downloaded four hours ago, or
			// a copy of another site, is dropped and a full list is requested.
			if (currentDetails != null)
			{
				if (currentDetails.SiteId != siteId || DateTime.UtcNow - currentDetails.FullUpdateTimestamp > TimeSpan.FromHours(3))
					currentDetails = null;
			}

			var result = await _requestService.Request<GetSiteDetailsRequest, RawSiteDetailsResponse>(
				"submit_filters_form",
				new GetSiteDetailsRequest
				{
					clave_de_sesion = session,
					clave_de_menu = menuKey,
					obra_id = siteId,
					@for = currentDetails == null ? "1" : "0"
				},
				session
			);

			var apiResult = new SiteDetails
			{
				SiteId = siteId,
				UTCTimestamp = DateTime.UtcNow,
				FullUpdateTimestamp = currentDetails?.FullUpdateTimestamp ?? DateTime.UtcNow,
				texto_menu = result.texto_menu,
				Groups = result.results?[0]?
					.Select((kvpl) => KeyValuePair.Create(kvpl.Find<string, string>("agrupador_id"), kvpl.Find<string, string>("desc_agrupador")))
					.Where(kv => kv.Key.IsNotNullOrWhitespace() && kv.Value.IsNotNullOrWhitespace())
					.ToDictionary(),
				FacialRecognition = result.rek ?? false,
				TemperatureAccessSettings = new TemperatureAccessSettings(result.temp, result.temp_obligatoria),
				estadosdocs = result.estadosdocs,
				tipodocs = result.tipodocs
			};

			if (currentDetails != null)
			{
				try
				{
					// Users are keyed by cod: rows without a non-blank cod are dropped, and a
					// later row with the same cod replaces an earlier one.
					Dictionary<string, Dictionary<string, string>> currentUserDict = new Dictionary<string, Dictionary<string, string>>();

					currentDetails.Users?.ForEach((u) =>
					{
						var currentUserCode = u.TryGetValue("cod");
						if (currentUserCode.IsNotNullOrWhitespace())
						{
							if (currentUserDict.ContainsKey(currentUserCode))
								currentUserDict[currentUserCode] = u;
							else
								currentUserDict.Add(currentUserCode, u);
						}
					});

					/* Add the new list */
					if ((result.results?.Length ?? 0) >= 2)
					{
						// Rows from the second row set overwrite cached rows with the same cod and
						// add new ones; e.g. cached A and B plus returned B2 and C give A, B2 and
						// C.
						result.results[1]?.ForEach((nu) =>
						{
							var cUserCode = nu.TryGetValue("cod");
							if (cUserCode.IsNotNullOrWhitespace())
							{
								if (currentUserDict.ContainsKey(cUserCode))
									currentUserDict[cUserCode] = nu;
								else
									currentUserDict.Add(cUserCode, nu);
							}
						});
					}

					apiResult.Users = currentUserDict.Values.ToArray();
				}
				catch (Exception)
				{
					throw;
				}
			}
			else
			{
				// Without a usable copy the second row set is taken as received, so no cod
				// filtering or merging happens.
				apiResult.Users = result.results?[1];
			}

			return apiResult;
		}

		/// <summary>
		/// Uses "submit_filters_form_time" with no site id and no for value; the site id is
		/// recovered from the reply instead.
		/// </summary>
		public async Task<SiteDetails> GetSiteDetails(string session, string menuKey)
		{
			if (session.IsNullOrWhitespace())
				throw new ArgumentNullException(nameof(session));
			if (menuKey.IsNullOrWhitespace())
				throw new ServiceException("Invalid 'clave_menu'.");

			// Taken before the request, so UTCTimestamp marks when the download began rather than
			// when it ended.
			var downloadStart = DateTime.UtcNow;

			var result = await _requestService.Request<GetSiteDetailsRequest, RawSiteDetailsResponse>(
				"submit_filters_form_time",
				new GetSiteDetailsRequest
				{
					clave_de_sesion = session,
					clave_de_menu = menuKey
				},
				session
			);

			// Unlike the protected overload, FullUpdateTimestamp, FacialRecognition and the
			// temperature settings are left unset here.
			return new SiteDetails
			{
				SiteId = result.add_to_lecturas
					.Map(add => add?.StartsWith("obra_id:", StringComparison.OrdinalIgnoreCase) == true ? add.Substring(8) : null),
				UTCTimestamp = downloadStart,
				texto_menu = result.texto_menu,
				estadosdocs = result.estadosdocs,
				tipodocs = result.tipodocs,

				Groups = result.results?[0]?
					.Select((kvpl) => new KeyValuePair<string, string>(kvpl.Find<string, string>("agrupador_id"), kvpl.Find<string, string>("desc_agrupador")))
					.Where(kv => kv.Key.IsNotNullOrWhitespace() && kv.Value.IsNotNullOrWhitespace())
					.ToDictionary(),

				Users = result.results?[1]
			};
		}

		private class GetSiteDetailsRequest
		{
			public string clave_de_sesion { get; set; }
			public string clave_de_menu { get; set; }
			/// <summary>
			/// The @ lets the property carry the reserved name for; it stays null when the caller
			/// does not set it.
			/// </summary>
			public string @for { get; set; }
			public string obra_id { get; set; }
			/// <summary>
			/// Always "1" unless a caller overrides it, which none here do.
			/// </summary>
			public string paso { get; set; } = "1";
		}

		private class RawSiteDetailsResponse
		{
			public string texto_menu { get; set; }
			public string add_to_lecturas { get; set; }
			public bool? rek { get; set; }
			public double? temp { get; set; }
			public bool? temp_obligatoria { get; set; }
			[JsonConverter(typeof(ObbezoKeyValuePairJsonConverterV2))]
			public Dictionary<string, string> estadosdocs { get; set; }
			[JsonConverter(typeof(ObbezoKeyValuePairJsonConverterV2))]
			public Dictionary<string, string> tipodocs { get; set; }
			
			[JsonConverter(typeof(ObbezoKeyValuePairJsonConverterV2))]
			public Dictionary<string, string>[][] results { get; set; }
		}

		/// <summary>
		/// Site access reports go to "enviar_datos", while PunchArguments punches go to
		/// "enviar_datos_time".
		/// </summary>
		public Task Punch(SiteAccessReportArguments arguments)
		{
			return _requestService.Request<PunchRequest>(
				"enviar_datos",
				BuildPunchRequest(arguments),
				arguments.Session
			);
		}

		/// <summary>
		/// Builds the same body for the same method name as Punch, but returns the string from
		/// BuildRequest instead of sending it.
		/// </summary>
		public string BuildPunchRequestContent(SiteAccessReportArguments arguments)
		{
			return _requestService.BuildRequest<PunchRequest>(
				"enviar_datos",
				BuildPunchRequest(arguments)
			);
		}

		public Task Punch(PunchArguments arguments)
		{
			return _requestService.Request<PunchRequest>(
				"enviar_datos_time",
				BuildPunchRequest(arguments),
				arguments.Session
			);
		}

		public string BuildPunchRequestContent(PunchArguments arguments)
		{
			return _requestService.BuildRequest<PunchRequest>(
				"enviar_datos_time",
				BuildPunchRequest(arguments)
			);
		}

		/// <summary>
		/// Validates session, config file and company, then assembles a single row of fields for a
		/// time punch.
		/// </summary>
		private PunchRequest BuildPunchRequest(PunchArguments arguments)
		{
			if (arguments is null)
				throw new ArgumentNullException(nameof(arguments));
			if (arguments.Session.IsNullOrWhitespace())
				throw new ArgumentNullException(nameof(PunchArguments.Session));
			if (arguments.ConfigFile is null)
				throw new ArgumentNullException(nameof(PunchArguments.ConfigFile));
			if (arguments.Company is null)
				throw new ArgumentNullException(nameof(PunchArguments.Company));

			// Same rule as GetCompanyList: only the first menu's key is used, and a blank one
			// throws ServiceException.
			var clave_menu = arguments.ConfigFile.menus?.FirstOrDefault()?.clave_menu;
			if (clave_menu.IsNullOrWhitespace())
				throw new ServiceException("Invalid 'clave_menu'.");

			/* clave_de_sesion, clave_de_menu */
			var request = new PunchRequest
			{
				clave_de_sesion = arguments.Session,
				clave_de_menu = clave_menu
			};

			/* elem, cod, fechahora_lectura, direccion_lectura, lat, long, estado */
			var elem = new PunchRequestArgument("elem", arguments.Company.Elem);
			var cod = new PunchRequestArgument("cod", arguments.Company.Cod);
			var fecha = new PunchRequestArgument("fechahora_lectura", arguments.Timestamp.ToObbezoServerFormat());
			// Entering and Punching both report "entrada", Leaving and Relieving report "salida";
			// any other value throws ArgumentException before anything is sent.
			var direccion = new PunchRequestArgument(
				"direccion_lectura",
				arguments.Operation switch
				{
					PunchOperation.Entering /*  1 */ => "entrada",
					PunchOperation.Leaving /*   2 */ => "salida",
					PunchOperation.Punching /*  3 */ => "entrada",
					PunchOperation.Relieving /* 4 */ => "salida",
					_ => throw new ArgumentException("Invalid operation code.")
				}
			);
			// Latitude and longitude are passed only when Location exists and IsValid; otherwise a
			// null double is passed.
			var lat = new PunchRequestArgument("lat", arguments.Location?.IsValid == true ? arguments.Location.Latitude : default(double?));
			var lng = new PunchRequestArgument("long", arguments.Location?.IsValid == true ? arguments.Location.Longitude : default(double?));
			// The codes are 1, 2 and 3 for Entering, Leaving and Punching and 0 for Relieving, the
			// same codes UserLogEntry maps back from the log.
			var estado = new PunchRequestArgument(
				"estado",
				arguments.Operation switch
				{
					 PunchOperation.Entering /*  1 */ => "1",
					 PunchOperation.Leaving /*   2 */ => "2",
					 PunchOperation.Punching /*  3 */ => "3",
					 PunchOperation.Relieving /* 4 */ => "0",
					 _ => throw new ArgumentException("Invalid operation code.")
				}
			);
			// ConfirmationInfo is passed exactly as given.
			var confirmation = new PunchRequestArgument("confaux", arguments.ConfirmationInfo);

			// An argument is kept only when its V or Values is set, and the row is wrapped in an
			// outer array, so the body holds a list of one row.
			request.campos_a_enviar = new[]
			{
				new PunchRequestArgument[]
				{
					elem,
					cod,
					fecha,
					direccion,
					lat,
					lng,
					estado,
					confirmation
				}.Where((kv) => kv.V != null || kv.Values != null).ToArray()
			};

			return request;
		}

		/// <summary>
		/// Builds a site access report from the scanned user's data row, the access decision, the
		/// site and the location.
		/// </summary>
		private PunchRequest BuildPunchRequest(SiteAccessReportArguments arguments)
		{
			if (arguments is null)
				throw new ArgumentNullException(nameof(arguments));
			if (arguments.Access is null)
				throw new ArgumentNullException(nameof(SiteAccessReportArguments.Access));
			if (arguments.Access.UserData is null)
				throw new ArgumentNullException(nameof(arguments.Access.UserData));
			if (arguments.Session.IsNullOrWhitespace())
				throw new ArgumentNullException(nameof(SiteAccessReportArguments.Session));
			if (arguments.ConfigFile is null)
				throw new ArgumentNullException(nameof(SiteAccessReportArguments.ConfigFile));
			if (arguments.SiteDetails is null)
				throw new ArgumentNullException(nameof(SiteAccessReportArguments.SiteDetails));

			var clave_menu = arguments.ConfigFile.menus?.FirstOrDefault()?.clave_menu;
			if (clave_menu.IsNullOrWhitespace())
				throw new ServiceException("Invalid 'clave_menu'.");

			/* clave_de_sesion, clave_de_menu */
			var request = new PunchRequest
			{
				clave_de_sesion = arguments.Session,
				clave_de_menu = clave_menu
			};

			/* elem, cod, ide, t, f_ult_lec */
			/* fechahora_lectura, resultado_lectura_codigo, direccion_lectura */
			/* obra, lat, long, temp */
			request.campos_a_enviar = new[] {
				new[]
				{
					new PunchRequestArgument("elem", arguments.Access.UserData.TryGetValue("elem")),
					new PunchRequestArgument("cod", arguments.Access.UserData.TryGetValue("cod")),
					new PunchRequestArgument("ide", arguments.Access.UserData.TryGetValue("ide")),
					new PunchRequestArgument("t", arguments.Access.UserData.TryGetValue("t") ?? ""),
					new PunchRequestArgument("f_ult_lec", arguments.Access.UserData.TryGetValue("f_ult_lec") ?? ""),
					new PunchRequestArgument("fechahora_lectura", arguments.Timestamp.ToObbezoServerFormat()),
					new PunchRequestArgument("resultado_lectura_codigo", arguments.Access.Granted ? "allow" : "deny"),
					new PunchRequestArgument("direccion_lectura", arguments.Access.IsEntering ? "entrada" : "salida"),
					new PunchRequestArgument("obra", arguments.SiteDetails.SiteId),
					new PunchRequestArgument("lat", arguments.Location?.IsValid == true ? arguments.Location.Latitude : default(double?)),
					new PunchRequestArgument("long", arguments.Location?.IsValid == true ? arguments.Location.Longitude : default(double?)),
					new PunchRequestArgument("temp", arguments.Access.Temperature)
				}.Where((kv) => kv.V != null || kv.Values != null).ToArray()
			};

			return request;
		}

		private class PunchRequest
		{
			public string clave_de_sesion { get; set; }
			public string clave_de_menu { get; set; }
			/// <summary>
			/// Typed as object so the nested arrays of arguments built by each caller can be
			/// assigned.
			/// </summary>
			public object campos_a_enviar { get; set; }
		}

		/// <summary>
		/// Indexing userDetail throws KeyNotFoundException when elem, cod or ide is missing; the
		/// picture is sent as foto.
		/// </summary>
		[Obsolete("Use LogUserAccess(user, arguments) instead")]
		public async Task<LogUserAccessResponse> LogUserAccess(IFacialRecognitionUser user, Dictionary<string, string> userDetail, byte[] userPicture)
		{
			if (user is null)
				throw new ArgumentNullException(nameof(user));
			if (userDetail is null)
				throw new ArgumentNullException(nameof(userDetail));

			var request = new PunchRequest
			{
				clave_de_sesion = user.SessionID,
				clave_de_menu = user.GetMenuKey(),
				campos_a_enviar = new[]
				{
					new[]
					{
						new PunchRequestArgument("elem", userDetail["elem"]),
						new PunchRequestArgument("cod", userDetail["cod"]),
						new PunchRequestArgument("ide", userDetail["ide"]),
						new PunchRequestArgument("foto", userPicture.ToObbezoServerImageData())
					}.Where((kv) => kv.V != null || kv.Values != null).ToArray()
				}
			};

			return await _requestService.Request<PunchRequest, LogUserAccessResponse>(
				"enviar_datos_time",
				request,
				user.SessionID
			);
		}

		/// <summary>
		/// Sends the same fields as the obsolete overload plus hora and confaux; hora is formatted
		/// only when Timestamp is set.
		/// </summary>
		public async Task<LogUserAccessResponse> LogUserAccess(IFacialRecognitionUser user, LogUserAccessRequest arguments)
		{
			if (user is null)
				throw new ArgumentNullException(nameof(user));
			if (arguments is null)
				throw new ArgumentNullException(nameof(arguments));

			// A null UserDetail throws ArgumentException before any field is read.
			var userDetail = arguments.UserDetail ?? throw new ArgumentException($"{nameof(LogUserAccessRequest.UserDetail)} cannot be null.");

			var request = new PunchRequest
			{
				clave_de_sesion = user.SessionID,
				clave_de_menu = user.GetMenuKey(),
				campos_a_enviar = new[]
				{
					new[]
					{
						new PunchRequestArgument("elem", userDetail["elem"]),
						new PunchRequestArgument("cod", userDetail["cod"]),
						new PunchRequestArgument("ide", userDetail["ide"]),
						new PunchRequestArgument("foto", arguments.UserImage.ToObbezoServerImageData()),
						new PunchRequestArgument("hora", arguments.Timestamp?.ToObbezoServerFormat()),
						new PunchRequestArgument("confaux", arguments.ConfirmationInfo)
					}.Where((kv) => kv.V != null || kv.Values != null).ToArray()
				}
			};

			return await _requestService.Request<PunchRequest, LogUserAccessResponse>(
				"enviar_datos_time",
				request,
				user.SessionID
			);
		}

		/// <summary>
		/// The session key goes only as the call argument, not inside the body.
		/// </summary>
		public Task SetUserPicture(IRole2User user, byte[] userPicture)
		{
			var request = new SetUserPictureRequest
			{
				clave_de_menu = user.GetMenuKey(),
				foto = userPicture.ToObbezoServerImageData()
			};

			return _requestService.Request<SetUserPictureRequest>(
				$"submit_photo_time",
				request,
				user.SessionID
			);
		}

		private class SetUserPictureRequest
		{
			public string clave_de_menu { get; set; }
			public string foto { get; set; }
		}

		/// <summary>
		/// The dates are passed on as nullable values, which GetUserLogImpl formats to yyyy-MM-dd.
		/// </summary>
		public Task<IUserLogEntry[]> GetUserLog(IRole2User user, DateTime startDate, DateTime endDate)
		{
			return GetUserLogImpl(user, startDate, endDate);
		}

		/// <summary>
		/// Returns null when the reply lacks estado, when datetime does not parse as "yyyy-MM-dd
		/// HH:mm:ss", and when any exception is raised, including the one for an unexpected estado.
		/// </summary>
		public async Task<ICurrentUserState> GetUserState(IRole2User user)
		{
			try
			{
				var endDate = DateTime.Now /* Deberia ser today, pero por temas de servidor se amplia desde ayer para evitar problemas de registro de fechas dependiendo de la tz en que esta el servidor */;
				// The range reaches back two days, e.g. a call on day 10 asks for day 8 through
				// day 10.
				var startDate = endDate - TimeSpan.FromDays(2);

				var request = new GetUserLogRequest
				{
					clave_de_menu = user.GetMenuKey(),
					desde = startDate.ToString("yyyy-MM-dd"),
					hasta = endDate.ToString("yyyy-MM-dd")
				};

				var userLogEntryResult = await _requestService.Request<GetUserLogRequest, GetUserLogResponse>(
					"get_detail_time",
					request,
					user.SessionID
				);

				// The parsed datetime is read as UTC and kept in UTC.
				if (userLogEntryResult.actual?.estado is int status && DateTime.TryParseExact(userLogEntryResult.actual.datetime, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var datetimeResult))
				{
					return new CurrentUserState
					{
						State = status switch
						{
							1 => UserStateValues.Entered,
							2 => UserStateValues.Left,
							3 => UserStateValues.Entered,
							0 => UserStateValues.Unknown,
							_ => throw new System.InvalidOperationException($"Unexpected working status received from server: '{status}'.")
						},
						Since = datetimeResult,
						Caption = userLogEntryResult.actual.tipo ?? string.Empty,
					};
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Null dates are sent as null desde and hasta values.
		/// </summary>
		private async Task<IUserLogEntry[]> GetUserLogImpl(IRole2User user, DateTime? startDate, DateTime? endDate)
		{
			if (user is null)
				throw new ArgumentNullException(nameof(user));

			var request = new GetUserLogRequest
			{
				clave_de_menu = user.GetMenuKey(),
				desde = startDate?.ToString("yyyy-MM-dd"),
				hasta = endDate?.ToString("yyyy-MM-dd")
			};

			var result = await _requestService.Request<GetUserLogRequest, GetUserLogResponse>(
				"get_detail_time",
				request,
				user.SessionID
			);

			return result.log.Select((entry) => new UserLogEntry(entry)).ToArray();
		}

		private class GetUserLogRequest
		{
			public string clave_de_menu { get; set; }
			public string desde { get; set; }
			public string hasta { get; set; }
		}

		private class GetUserLogResponse
		{
			public NativeUserLogEntry[] log { get; set; }
			public ActualState actual { get; set; }

			public class NativeUserLogEntry
			{
				public string tipo { get; set; }
				public string dia { get; set; }
				public string hora { get; set; }
				public string horaoffset { get; set; }
				public int estado { get; set; }
			}

			public class ActualState
			{
				public string tipo { get; set; }
				public string datetime { get; set; }
				public int? estado { get; set; }
			}
		}

		private class UserLogEntry : IUserLogEntry
		{
			public UserLogEntry(GetUserLogResponse.NativeUserLogEntry entry)
			{
				// Placeholder text replaces missing fields so the entry can still be shown.
				Description = entry.tipo ?? "???";
				Date = entry.dia ?? "??";
				Time = entry.hora ?? "??";
				// An estado outside 0 to 3 leaves Operation null.
				Operation = entry.estado switch
				{
					0 => PunchOperation.Relieving,
					1 => PunchOperation.Entering,
					2 => PunchOperation.Leaving,
					3 => PunchOperation.Punching,
					_ => default(PunchOperation?)
				};
				// horaoffset is tried first in ISO form with an optional fraction and zone;
				// otherwise dia and hora are read together as dd/MM/yyyy HH:mm:ss in UTC and
				// converted to local time, and if both fail Timestamp stays null.
				if (DateTimeOffset.TryParseExact(entry.horaoffset, "yyyy-MM-dd'T'HH:mm:ss.FFFK", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var offsetResult))
				{
					Timestamp = offsetResult;
				}
				else if (DateTimeOffset.TryParseExact($"{Date} {Time}", "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var timestampResult))
				{
					Timestamp = timestampResult.ToLocalTime();
				}
			}

			public string Description { get; }
			public string Date { get; }
			public string Time { get; }
			public DateTimeOffset? Timestamp { get; }
			public PunchOperation? Operation { get; }
		}

		private class CurrentUserState : ICurrentUserState
		{
			public UserStateValues State { get; internal set; }
			public DateTime Since { get; internal set; }
			/// <summary>
			/// Defaults to "???", although GetUserState sets an empty string when tipo is missing.
			/// </summary>
			public string Caption { get; internal set; } = "???";
		}

		/// <summary>
		/// userCode is trimmed, and a blank code throws before the picture is converted.
		/// </summary>
		public async Task RegisterUserPicture(IFacialRecognitionUser user, string userCode, byte[] userPicture)
		{
			if (user is null)
				throw new ArgumentNullException(nameof(user));

			var request = new RegisterUserPictureRequest
			{
				clave_de_sesion = user.SessionID,
				clave_de_menu = user.GetMenuKey(),
				codigo = userCode?.Trim()?.NullIfEmptyOrWhitespace() ?? throw new ArgumentNullException(nameof(userCode)),
				foto = userPicture.ToObbezoServerImageData()
			};

			// The reply is read as a plain object and then discarded.
			await _requestService.Request<RegisterUserPictureRequest, object>("subir_foto_rek", request, user.SessionID);
		}

		private class RegisterUserPictureRequest
		{
			public string clave_de_sesion { get; set; }
			public string clave_de_menu { get; set; }
			public string codigo { get; set; }
			public string foto { get; set; }
		}

		[Obsolete("Use RecognizeUser(user, arguments) instead")]
		public async Task<LogUserAccessResponse> RecognizeUser(IFacialRecognitionUser user, string siteId, byte[] userPicture)
		{
			if (user is null)
				throw new ArgumentNullException(nameof(user));

			var request = new RecognizeUserRequest
			{
				clave_de_sesion = user.SessionID,
				clave_de_menu = user.GetMenuKey(),
				empresa_id = siteId?.Trim()?.NullIfEmptyOrWhitespace() ?? throw new ArgumentNullException(nameof(siteId)),
				foto = userPicture.ToObbezoServerImageData()
			};

			return await _requestService.Request<RecognizeUserRequest, LogUserAccessResponse>("reconocer_rostro", request, user.SessionID);
		}

		public async Task<LogUserAccessResponse> RecognizeUser(IFacialRecognitionUser user, RecognizeUserArguments arguments)
		{
			if (user is null)
				throw new ArgumentNullException(nameof(user));
			if (arguments is null)
				throw new ArgumentNullException(nameof(arguments));

			var request = new RecognizeUserRequest
			{
				clave_de_sesion = user.SessionID,
				clave_de_menu = user.GetMenuKey(),
				empresa_id = arguments.SiteId?.Trim()?.NullIfEmptyOrWhitespace() ?? throw new ArgumentNullException(nameof(arguments.SiteId)),
				foto = arguments.UserImage.ToObbezoServerImageData(),
				hora = arguments.Timestamp?.ToObbezoServerFormat(),
				confaux = arguments.ConfirmationInfo ?? default(int)
			};

			return await _requestService.Request<RecognizeUserRequest, LogUserAccessResponse>("reconocer_rostro", request, user.SessionID);
		}
		private class RecognizeUserRequest
		{
			public string clave_de_sesion { get; set; }
			public string clave_de_menu { get; set; }
			public string empresa_id { get; set; }
			public string foto { get; set; }
			public string hora { get; set; }
			public int? confaux { get; set; }
		}

		/// <summary>
		/// Any failure, including a reply without AutoUpdate, returns an empty dictionary, so a
		/// failed call looks the same as having no settings.
		/// </summary>
		public async Task<Dictionary<string, Dictionary<Platforms, bool>>> GetAutoUpdateSettings()
		{
			try
			{
				var result = await _requestService.Request<object, AutoUpdateSettingsResponse>(
					"autoUpdate"
				);
				return result.AutoUpdate ?? throw new ServiceException("Unable to parse server response.");
			}
			catch (Exception)
			{
				return new Dictionary<string, Dictionary<Platforms, bool>>();
			}
		}

		private class AutoUpdateSettingsResponse
		{
			/// <summary>
			/// The inner dictionary holds one flag per Platforms value under each string key.
			/// </summary>
			public Dictionary<string, Dictionary<Platforms, bool>> AutoUpdate { get; set; }
		}
	}
}
