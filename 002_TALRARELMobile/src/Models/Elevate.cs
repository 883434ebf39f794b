/*
 * Elevate is only a container for nested data classes and has no members of its own. A user
 * profile links to database and role lists. Each role carries its own databases and a Security
 * object made of page and element access lists. Separately, a UserRole ties a role name to a
 * MenuSet, whose MenuItems nest through Children to form a tree. Identifiers are decimals in
 * UserProfile but strings in every other class.
 */
using System.Collections.Generic;

namespace TALRAREL.Mobile.Models
{
    public class Elevate
    {      
        /// <summary>
        /// The profile's VoyagerDatabases and Roles are separate lists, and each Role keeps its own
        /// Databases list as well. Because the lists are not initialized, callers must handle null.
        /// </summary>
        public class UserProfile
        {
            public decimal Id { get; set; }
            public decimal CompanyId { get; set; }
            public string CompanyName { get; set; }
            public string Email { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string FullName { get; set; }
            public string Name { get; set; }
            public bool isAdmin { get; set; }
            public string MobilePhone { get; set; }
            public string ClientPIN { get; set; }
            public string ProfileImage { get; set; }
            public List<VoyagerDatabase> VoyagerDatabases { get; set; }
            public string Culture { get; set; }
            public List<Role> Roles { get; set; }
        }

        /// <summary>
        /// A database entry carrying two independent flags, IsExcluded and IsSelected, so both can
        /// be true at the same time.
        /// </summary>
        public class VoyagerDatabase
        {
            public string Name { get; set; }
            public bool IsExcluded { get; set; }
            public bool IsSelected { get; set; }
        }

        /// <summary>
        /// A role's databases and its Security rules travel together, so access is defined per
        /// role.
        /// </summary>
        public class Role
        {
            public string Name { get; set; }       
            public List<VoyagerDatabase> Databases { get; set; }
            public Security Security { get; set; }
           
        }

        /// <summary>
        /// Page-level rules and element-level rules are kept in two lists; only element rules carry
        /// a ProductName.
        /// </summary>
        public class Security
        {
            public List<PageAccess> page { get; set; }
            public List<ElementAccess> element { get; set; }
        }

        /// <summary>
        /// Access is a string, not an enum. The accessItem entries give finer-grained rules beneath
        /// the page.
        /// </summary>
        public class PageAccess
        {
            public string id { get; set; }
            public string access { get; set; }
            public List<PageAccessItem> accessItem { get; set; }
        }

        public class PageAccessItem
        {
            public string id { get; set; }
            public string access { get; set; }
        }

        public class ElementAccess
        {
            public string id { get; set; }
            public string access { get; set; }
            public string ProductName { get; set; }
        }

        /// <summary>
        /// A named menu with its top-level items plus the home page and logo URLs.
        /// </summary>
        public class MenuSet
        {
            public List<MenuItem> menus { get; set; }
            public string name { get; set; }
            public string homepageurl { get; set; }
            public string logourl { get; set; }
        }

        /// <summary>
        /// The items form a tree through Children, with ParentID kept alongside. Order, IsDefault,
        /// HasPageURL, OpenInNewWin and IsHidden are strings, so callers must parse them. Sorting
        /// on Order directly is textual, which puts "10" before "9".
        /// </summary>
        public class MenuItem
        {
            public string MenuID { get; set; }
            public string MenuItemId { get; set; }
            public string ParentID { get; set; }
            public string Text { get; set; }
            public string Route { get; set; }
            public string Order { get; set; }
            public string IconClass { get; set; }
            public List<MenuItem> Children { get; set; }
            public string OnClick { get; set; }
            public string PageURL { get; set; }
            public string ProductId { get; set; }
            public string Product { get; set; }
            public string IsDefault { get; set; }
            public string HasPageURL { get; set; }
            public string OpenInNewWin { get; set; }
            public string LogoUrl { get; set; }
            public string IsHidden { get; set; }
        }

        /// <summary>
        /// Links a role by Id and RoleName to the menu it shows, with both the MenuName and the
        /// full MenuSet.
        /// </summary>
        public class UserRole
        {
            public string Id { get; set; }
            public string RoleName { get; set; }
            public bool IsExcluded { get; set; }
            public bool IsSelected { get; set; }
            public string MenuName { get; set; }
            public MenuSet Menu { get; set; }
        }

        /// <summary>
        /// A wrapper holding the list of user roles.
        /// </summary>
        public class UserRoleSet
        {
            public List<UserRole> userRoles { get; set; }
        }

        /// <summary>
        /// Carries a single URL string.
        /// </summary>
        public class AuthenticationType
        {
            public string yardioneurl { get; set; }
        }
    }
}
