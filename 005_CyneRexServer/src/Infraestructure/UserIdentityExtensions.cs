/*
 * Reads the menu key from a user's configuration.
 */
using ServiceDefinitions.Server;
using CyneRex.Security.Identity;
using System;
using System.Linq;

namespace CyneRex.Server.Infraestructure
{
    internal static class UserIdentityExtensions
    {
        public static string GetMenuKey(this IUserIdentity user)
        {
            if (user == null)
            {
                throw new ArgumentNullException(nameof(user));
            }

            // Throws ServiceException when the config, the menu list or the first menu is missing,
            // or when its clave_menu is not a non-blank string.
            return user.ConfigFile?.menus?.FirstOrDefault()?.clave_menu is not string menu || string.IsNullOrWhiteSpace(menu) ? throw new ServiceException("Invalid 'clave_menu'.") : menu;
        }
    }
}
