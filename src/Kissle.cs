using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.Linq;
using System.Security.Permissions;

namespace Kissle {
    /// <summary>
    /// Contains utility methods and information.
    /// </summary>
    static class Kissle {
        /// <summary>
        /// The API new IAPI UI interfaces should use to make edits.
        /// </summary>
        public static IAPI api;

        /// <summary>
        /// Information about the loaded user interfaces.
        /// </summary>
        public static List<KissleComponentInfo> UIs;

        /// <summary>
        /// Information about the loaded user plugins.
        /// </summary>
        public static List<KissleComponentInfo> Plugins;

        /// <summary>
        /// The username with which user actions are done.
        /// </summary>
        public static string username;

        /// <summary>
        /// Checks the user permissions to make sure the current user has enough permission to access the target source.
        /// </summary>
        /// <exception cref="System.Security.SecurityException">Thrown when the target source requires higher permissions than the current user possesses.</exception>
        public static void CheckUserPermissions(ICustomAttributeProvider source) {
            // A source without a permission attribute, or whose attribute asks for None, is always
            // authorized.
            bool authorized = true;
            if (source.IsDefined(typeof(KisslePermissionAttribute), false)) {
                string message = "You are not authorized to use the " + source.ToString() + " component.\nTo be able to use this component, one or more of the following must be true:";
                // Only the first permission attribute is read.
                object[] attr = source.GetCustomAttributes(typeof(KisslePermissionAttribute), false);
                KisslePermissionAttribute perm = attr[0] as KisslePermissionAttribute;
                if (perm.Permissions != KisslePermissions.None) {
                    authorized = false;
                    // Administrators also meet a rollback requirement.
                    if ((perm.Permissions & KisslePermissions.Rollback) == KisslePermissions.Rollback) {
                        if (api.IsUserAdmin || api.IsUserRollback) authorized = true;
                        message += "\nYou have rollback permissions, ";
                    }
                    if ((perm.Permissions & KisslePermissions.Admin) == KisslePermissions.Admin) {
                        if (!authorized && api.IsUserAdmin) authorized = true;
                        message += "\nYou have administrator permissions, ";
                    }
                    // The permissions page is fetched only when no earlier requirement has already
                    // authorized the user.
                    if ((perm.Permissions & KisslePermissions.KissleAdmin) == KisslePermissions.KissleAdmin) {
                        if (!authorized) {
                            string pageText = api.GetPage(perm.PermissionsPage).CurrentRevision.Text;
                            try {
                                // When a marker is missing, IndexOf returns -1 and the call
                                // throws. The exception is swallowed, so the text keeps whatever
                                // trimming was already done.
                                if (!string.IsNullOrEmpty(perm.PermissionsStart)) pageText = pageText.Substring(pageText.IndexOf(perm.PermissionsStart));
                                if (!string.IsNullOrEmpty(perm.PermissionsEnd)) pageText = pageText.Remove(pageText.IndexOf(perm.PermissionsEnd));
                            } catch (Exception) {
                            }
                            string[] admins = pageText.Split('\n');
                            // Each line must equal the formatted name exactly. For example, a
                            // format of "* {0}" requires the line "* " followed by the username.
                            string usernameWithFormat = string.Format(perm.PermissionsFormat, username);
                            if (admins.Contains(usernameWithFormat)) authorized = true;
                        }
                        message += "\nYour name is listed on [[" + perm.PermissionsPage + "]].";
                    }
                    // This removes the ", " left after the last listed condition.
                    message = message.Trim(' ', ',');
                }
                // The message lists every condition the attribute names, even those the user does
                // not meet.
                if (!authorized) throw new KissleSecurityException(message);
            }
        }

        /// <summary>
        /// Retrieves the interface description from the assembly, if it contains one.
        /// </summary>
        /// <param name="assembly">The assembly from which to retrieve the description.</param>
        /// <returns>A <see cref="KissleAssemblyDescriptionAttribute"/> containing the description, or <c>null</c> if the assembly does not contain a description.</returns>
        public static KissleAssemblyDescriptionAttribute GetDescription(Assembly assembly) {
            // This returns null when the assembly carries no description attribute.
            return Attribute.GetCustomAttribute(assembly, typeof(KissleAssemblyDescriptionAttribute)) as KissleAssemblyDescriptionAttribute;
        }

        /// <summary>
        /// Retrieves the component's description from its class, if it has one.
        /// </summary>
        /// <param name="component">The component to retrieve the description from.</param>
        /// <returns>A <see cref="KissleComponentDescriptionAttribute"/> containing the description, or <c>null</c> if the component's class does not have a description.</returns>
        public static KissleComponentDescriptionAttribute GetDescription(object component) {
            // The description is read from the runtime type of the component, not from the
            // declared type.
            return Attribute.GetCustomAttribute(component.GetType(), typeof(KissleComponentDescriptionAttribute)) as KissleComponentDescriptionAttribute;
        }

        /// <summary>
        /// Information about Kissle itself.
        /// </summary>
        public static KissleComponentInfo Application = new KissleComponentInfo(Assembly.GetExecutingAssembly());
    }

    /// <summary>
    /// An exception that is raised when the user attempts to access something in Kissle they aren't authorized to access.
    /// </summary>
    public sealed class KissleSecurityException : System.Security.SecurityException {
        /// <summary>
        /// Initializes a new instance of the <see cref="KissleSecurityException"/> class.
        /// </summary>
        public KissleSecurityException() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KissleSecurityException"/> class. 
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public KissleSecurityException(string message) : base(message) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KissleSecurityException"/> class. 
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public KissleSecurityException(string message, Exception inner) : base(message, inner) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KissleSecurityException"/> class. 
        /// </summary>
        /// <param name="info">Represents the SerializationInfo of the exception.</param>
        /// <param name="context">Represents the context information of the exception.</param>
        private KissleSecurityException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {
        }
    }
}
