using System;

namespace Kissle {
    /// <summary>
    /// Marks an assembly as holding Kissle components (user interfaces and plugins).
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class KissleAttribute : Attribute {
    }

    /// <summary>
    /// Marks an assembly that Kissle must not scan for components, even if it carries <see cref="KissleAttribute"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class KissleSkipAssemblyAttribute : Attribute {
    }

    /// <summary>
    /// Describes an assembly of Kissle components.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class KissleAssemblyDescriptionAttribute : Attribute {
        /// <summary>
        /// Initializes a new instance of the <see cref="KissleAssemblyDescriptionAttribute"/> class.
        /// </summary>
        /// <param name="name">The name of the assembly.</param>
        /// <param name="author">The author of the assembly.</param>
        /// <param name="description">What the assembly offers.</param>
        public KissleAssemblyDescriptionAttribute(string name, string author, string description) {
            Name = name;
            Author = author;
            Description = description;
        }

        /// <summary>
        /// The name of the assembly.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The author of the assembly.
        /// </summary>
        public string Author { get; private set; }

        /// <summary>
        /// What the assembly offers.
        /// </summary>
        public string Description { get; private set; }
    }

    /// <summary>
    /// Describes a Kissle component (a user interface or a plugin).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class KissleComponentDescriptionAttribute : Attribute {
        /// <summary>
        /// Initializes a new instance of the <see cref="KissleComponentDescriptionAttribute"/> class.
        /// </summary>
        /// <param name="veryShortDescription">The text of the component's tool strip button.</param>
        /// <param name="shortDescription">The name of the component in messages.</param>
        /// <param name="description">The tooltip of the component's tool strip button.</param>
        public KissleComponentDescriptionAttribute(string veryShortDescription, string shortDescription, string description) {
            VeryShortDescription = veryShortDescription;
            ShortDescription = shortDescription;
            Description = description;
        }

        /// <summary>
        /// The text of the component's tool strip button.
        /// </summary>
        public string VeryShortDescription { get; private set; }

        /// <summary>
        /// The name of the component in messages.
        /// </summary>
        public string ShortDescription { get; private set; }

        /// <summary>
        /// The tooltip of the component's tool strip button.
        /// </summary>
        public string Description { get; private set; }
    }

    /// <summary>
    /// The permissions a user may need to use a component.
    /// </summary>
    [Flags]
    public enum KisslePermissions {
        /// <summary>Anyone may use the component.</summary>
        None = 0,
        /// <summary>Rollbackers (and administrators) may use the component.</summary>
        Rollback = 1,
        /// <summary>Administrators may use the component.</summary>
        Admin = 2,
        /// <summary>Users listed on the permissions page may use the component.</summary>
        KissleAdmin = 4
    }

    /// <summary>
    /// Limits an assembly or a class to the users who meet one of the given permissions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public sealed class KisslePermissionAttribute : Attribute {
        /// <summary>
        /// Initializes a new instance of the <see cref="KisslePermissionAttribute"/> class.
        /// </summary>
        /// <param name="permissions">The permissions, any one of which authorizes the user.</param>
        public KisslePermissionAttribute(KisslePermissions permissions) {
            Permissions = permissions;
            PermissionsFormat = "{0}";
        }

        /// <summary>
        /// The permissions, any one of which authorizes the user.
        /// </summary>
        public KisslePermissions Permissions { get; private set; }

        /// <summary>
        /// The wiki page listing the users with <see cref="KisslePermissions.KissleAdmin"/> permission.
        /// </summary>
        public string PermissionsPage { get; set; }

        /// <summary>
        /// The text on the permissions page where the list starts.
        /// </summary>
        public string PermissionsStart { get; set; }

        /// <summary>
        /// The text on the permissions page where the list ends.
        /// </summary>
        public string PermissionsEnd { get; set; }

        /// <summary>
        /// The format of a line of the list, with {0} for the username.
        /// </summary>
        public string PermissionsFormat { get; set; }
    }
}
